/*
 * Builds the station's navigation bar: one column of five text buttons laid over the title-safe
 * area. Activating a button builds the matching sub-menu and passes it to SwitchMenus. The left
 * and right shoulder buttons, or mouse buttons XButton1 and XButton2, are bound to GoLeft and
 * GoRight. Activation first measures the lowest bottom edge of the bar's text, so each sub-menu
 * sits below it. The hangar path builds a list of repair and launch actions tied to a Hangar_Bay
 * component; each repair asks for confirmation in a yes/no dialog that briefly takes the list's
 * place in the owning StationMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
    public class Navigation_Bar : ButtonMenu
    {
        #region Fields

        /// <summary>
        /// Credits charged per missing point of armour health. The total is rounded to whole
        /// credits, so 12.5 missing points cost 25.
        /// </summary>
        private const int ArmourCostPerUnit = 2;
        /// <summary>
        /// Credits charged per missing hull point, so 10 missing points cost 50.
        /// </summary>
        private const int HullCostPerUnit = 5;

        #endregion

        #region Properties

        /// <summary>
        /// Narrows the inherited owner to StationMenu. The getter yields null if the owner is any
        /// other type, and the Player, Game and Add/RemoveGameObject calls below depend on it being
        /// a StationMenu.
        /// </summary>
        private StationMenu ComponentOwner
        {
            get { return base.ComponentOwner as StationMenu; }
            set { base.ComponentOwner = value; }
        }

        #endregion

        #region Constructor(s)

        public Navigation_Bar(Vector2 position, StationMenu root)
            : base(GetBounds(position), root)
        {
            // List order sets the button order from top to bottom. Each label is also the key
            // matched in ActivateButton, so renaming an entry means changing its switch case too.
            List<String> strings = new List<string>(); strings.Add("Hub"); strings.Add("Hangar Bay"); strings.Add("Market Place"); strings.Add("Job Board"); strings.Add("Manufacturing");
            string[,] menu = new String[strings.Count, 1];
            // Length of a 2-D array counts every element. With one column it equals the row count
            // (5 × 1 = 5); a second column would push the index past the list.
            for (int i = 0; i < menu.Length; i++)
            {
                menu[i, 0] = strings[i];
            }

            // The position passed in only places the text, because GetBounds ignores it when
            // setting the menu bounds.
            CreateDisplay(menu, FontManager.GetFont("Arial_Standard").Big, position, TextAlignment.Left, Configuration.DefaultViewport.TitleSafeArea);
        }

        #endregion

        #region Initialisation

        protected override void Initialise()
        {
            base.Initialise();

            // The keyboard slot is null, so no key moves the bar.
            AddEvent(Buttons.LeftShoulder, null, GamePadManager.MouseButton.XButton1, GoLeft);
            AddEvent(Buttons.RightShoulder, null, GamePadManager.MouseButton.XButton2, GoRight);
        }

        #endregion

        #region Control

        /// <summary>
        /// Finds the free region below the bar, then switches on the activated button's text to
        /// build a sub-menu. Text that matches no case does nothing.
        /// </summary>
        protected override void ActivateButton(DrawableObject button)
        {
            DrawableObject[,] buttons = this.GetDisplay();
            // Starts at the left edge of the title-safe area with Y at 0. The loop below raises Y
            // to the lowest text bottom.
            Vector2 pos = new Vector2(Configuration.DefaultViewport.TitleSafeArea.Left, 0);
            TextObject tb;
            foreach (DrawableObject rb in buttons)
            {
                tb = (TextObject)rb;

                Rectangle bounds;
                foreach (RenderObjects.RenderObject rc in tb.ForEachComponent<RenderObjects.RenderObject>())
                {
                    bounds = rc.GetBounds();
                    // Rebuilds the left edge from the owner's position, the offset, and the origin
                    // scaled by Scale. For example, owner X 100, offset 10, centre 20 and scale
                    // 0.5 give 100.
                    bounds.X = (int)Math.Round(rc.Owner.Position.X + rc.Offset.X - rc.Centre.X * rc.Scale.X);
                    bounds.Y = (int)Math.Round(rc.Owner.Position.Y + rc.Offset.Y - rc.Centre.Y * rc.Scale.Y);

                    if (bounds.Bottom > pos.Y) { pos.Y = bounds.Bottom; }
                }
            }

            // Shifts the measured point by the bar's own position.
            pos += this.Position;

            Rectangle subboundary = Configuration.DefaultViewport.TitleSafeArea;
            subboundary.X = (int)Math.Round(pos.X);
            // Leaves one line of the big font as a gap below the lowest text.
            subboundary.Y = (int)Math.Round(pos.Y) + FontManager.GetFont("Arial_Standard").Big.LineSpacing;
            // Stretches the region down to the bottom of the title-safe area and keeps the full
            // title-safe width.
            subboundary.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - subboundary.Top;

            switch (((TextObject)button).RenderComponent.RenderText)
            {
                case "Hub":         SwitchMenus(new Hub(subboundary, ComponentOwner)); break;
                case "Hangar Bay":
                    {
                        ActiveShipData[] ships = ComponentOwner.Player.Player.GetShips();
                        // With more than one ship, a selection list comes first. B or Escape
                        // destroys it; A, Enter or a left click removes it and opens the hangar
                        // for the chosen ship.
                        if (ships.Length > 1)
                        {
                            Item_Display ship_selection = new Item_Display(ships, subboundary, ComponentOwner);
                            ship_selection.AddEvent(Buttons.B, Keys.Escape, null, () => ship_selection.Destroy());
                            ship_selection.AddEvent(Buttons.A, Keys.Enter, GamePadManager.MouseButton.Left, delegate {
                                ComponentOwner.RemoveGameObject(ship_selection);
                                // The hangar is placed at pos, without the line-spacing gap that
                                // subboundary adds.
                                SwitchMenus(CreateHangarBay(pos, (ActiveShipData)ship_selection.GetItem()));
                            });

                            SwitchMenus(ship_selection);
                        }
                        else
                        {
                            // With a single ship the selection step is skipped.
                            SwitchMenus(CreateHangarBay(pos, ships[0])); //bypass choosing ship menu
                        }
                    } break;
                case "Market Place": SwitchMenus(new Market_Place(new Vector2(subboundary.Left, subboundary.Top), ComponentOwner)); break;
                case "Manufacturing":
                    {
                        // Lists every template ship from DataManager.Ships. Activating one swaps
                        // the list for a Manufacturing screen at the list's position, and exiting
                        // that screen puts the list back.
                        Item_Display ship_display = new Item_Display(DataManager.Ships, subboundary, ComponentOwner);
                            ship_display.SetControls
                            (
                                new string[][] { new string[] { "Press", "Enter", "or", "A-Button", "to Select" } },
                                new Color[][] { new Color[] { Color.White, Color.Green, Color.White, Color.Green, Color.White } }
                            );
                            ship_display.AddEvent(Buttons.B, Keys.Escape, null, delegate { ship_display.Destroy(); });
                            ship_display.OnButtonActivated += delegate(ButtonMenu sender, DrawableObject args)
                            {
                                Manufacturing manufacturing = new Manufacturing(sender.Position, (TemplateShipData)ship_display.GetItem(), ComponentOwner);
                                manufacturing.Exiting += delegate(object a, EventArgs b) {
                                    if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); }
                                };
                                if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("click"); }
                                // Exiting handlers run in the order they were added: the beep
                                // first, then the swap back to the ship list.
                                manufacturing.Exiting += delegate(object a, EventArgs b) { ComponentOwner.RemoveGameObject(manufacturing); ComponentOwner.AddGameObject(sender); };

                                // The list is removed before the Manufacturing screen is added, so
                                // only one of the two is in the owner at a time.
                                ComponentOwner.RemoveGameObject(sender);
                                ComponentOwner.AddGameObject(manufacturing);
                            };

                            SwitchMenus(ship_display);
                    } break;
                case "Job Board": SwitchMenus(new Mission_Menu(subboundary, ComponentOwner, ComponentOwner.Game.MissionManager.GetMissions())); break;
            }
        }

        public override float GetDepth() { return 1.1f; }

        #endregion

        #region Subroutines

        #region Navigation Bar Methods

        /// <summary>
        /// Builds a narrow left column one eighth of the title-safe width; 1280 pixels gives 160. A
        /// square Hangar_Bay panel, as tall as the column, sits just to its right. The returned
        /// list carries hangar_bay as an attached component, and its activation handler runs
        /// repairs or launches.
        /// </summary>
        private SubMenu CreateHangarBay(Vector2 position, ActiveShipData ship)
        {
            Rectangle bounds = Configuration.DefaultViewport.TitleSafeArea;
            bounds.X = (int)Math.Round(position.X);
            bounds.Y = (int)Math.Round(position.Y);
            bounds.Width = (int)Math.Round(bounds.Width * 0.125f);
            bounds.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - bounds.Top;

            List<string> items = new List<string>(); items.AddRange(new string[] { "Fix Armour", "Fix Hull", "Launch" });
            List_Display hangar = new List_Display(ComponentOwner, items.ToArray(), bounds, FontManager.GetFont("Arial_Standard").Big);
            Hangar_Bay hangar_bay = new Hangar_Bay(new Vector2(position.X + bounds.Width, position.Y), hangar, new Point(bounds.Height, bounds.Height), ship);
            hangar.AttachComponent(hangar_bay);
            hangar.OnButtonActivated += delegate(ButtonMenu a, DrawableObject b)
            {
                int amount;
                // Reads the list's active button rather than the handler's argument.
                switch (((TextObject)hangar.GetActiveButton()).RenderComponent.RenderText)
                {
                    case "Fix Armour":
                        {
                            ArmourData armour = GetShipEquipment<ArmourData>(ship);
                            // If no armour is found or it is already at full health, the only
                            // response is a beep.
                            if (armour != null && armour.CurrentHealth < armour.GetHealth(ComponentOwner.Player.Player))
                            {
                                // The price is computed here and captured by the confirm handler.
                                // For example, a maximum of 100 and a current value of 60 cost 2 ×
                                // 40 = 80 credits.
                                amount = (int)Math.Round(ArmourCostPerUnit * (armour.GetHealth(ComponentOwner.Player.Player) - armour.CurrentHealth));
                                // The dialog spans the full title-safe width from the column's
                                // left edge. Its first handler pays and repairs, and its second
                                // only beeps.
                                YesNoMenu ynm = new YesNoMenu(new Rectangle(bounds.X, bounds.Y, Configuration.DefaultViewport.TitleSafeArea.Width, bounds.Height), ComponentOwner, "Fix for " + amount.ToString("###,###,##0") + "c ?", new EventHandler[2]
                                {
                                    delegate(object sender, EventArgs args)
                                    {
                                        // A price that rounds to 0 or exceeds the player's credits
                                        // gets a beep and changes nothing.
                                        if (amount > 0 && ComponentOwner.Player.Player.Credits >= amount)
                                        {
                                            ComponentOwner.Player.Player.Credits -= amount;
                                            // Restores armour to the maximum reported for this
                                            // player, not just by the amount paid for.
                                            armour.CurrentHealth = armour.GetHealth(ComponentOwner.Player.Player);
                                            SoundManager.GetSoundEffect("construction").Play(SoundManager.EffectsVolume, 0f, 0f);
                                            SoundManager.GetSoundEffect("credits_change").Play(SoundManager.EffectsVolume, 0f, 0f);
                                        }
                                        else
                                        {
                                            SoundManager.GetSoundEffect("beep").Play(SoundManager.EffectsVolume, 0f, 0f);
                                        }
                                    },
                                    delegate(object sender, EventArgs args) { if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); } }
                                });
                                // The list is hidden while the dialog is shown, and the dialog's
                                // Exiting handler adds it back.
                                ComponentOwner.RemoveGameObject(hangar);
                                ynm.Exiting += delegate(object sender, EventArgs args) { ComponentOwner.AddGameObject(hangar); };
                                ComponentOwner.AddGameObject(ynm);
                            }
                            else
                            {
                                if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); }
                            }
                            break;
                        }
                    case "Fix Hull":
                        {
                            // Same flow as armour, but priced per hull point. Hull 200 with 150
                            // current costs 5 × 50 = 250 credits.
                            if (ship.CurrentHull < ship.Hull)
                            {
                                amount = (int)Math.Round(HullCostPerUnit * (ship.Hull - ship.CurrentHull));
                                YesNoMenu ynm = new YesNoMenu(new Rectangle(bounds.X, bounds.Y, Configuration.DefaultViewport.TitleSafeArea.Width, bounds.Height), ComponentOwner, "Fix for " + amount.ToString("###,###,##0") + "c ?", new EventHandler[2]
                                {
                                    delegate(object sender, EventArgs args)
                                    {
                                        if (amount > 0 && ComponentOwner.Player.Player.Credits >= amount)
                                        {
                                            ComponentOwner.Player.Player.Credits -= amount;
                                            ship.CurrentHull = ship.Hull;
                                            SoundManager.GetSoundEffect("construction").Play(SoundManager.EffectsVolume, 0f, 0f);
                                            SoundManager.GetSoundEffect("credits_change").Play(SoundManager.EffectsVolume, 0f, 0f);
                                        }
                                        else
                                        {
                                            SoundManager.GetSoundEffect("beep").Play(SoundManager.EffectsVolume, 0f, 0f);
                                        }
                                    },
                                    delegate(object sender, EventArgs args) { if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); } }
                                });
                                ComponentOwner.RemoveGameObject(hangar);
                                ynm.Exiting += delegate(object sender, EventArgs args) { ComponentOwner.AddGameObject(hangar); };
                                ComponentOwner.AddGameObject(ynm);
                            }
                            else
                            {
                                if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); }
                            }
                            break;
                        }
                    case "Launch":
                        {
                            // Launching is handed entirely to the Hangar_Bay component attached
                            // above.
                            hangar_bay.LaunchSelectedShip();
                            break;
                        }
                }
            };
            return hangar;
        }

        /// <summary>
        /// Returns the first equipment item of type T, in the order ForEachEquipment yields them.
        /// If none matches it returns default(T), which is null for reference types such as
        /// ArmourData.
        /// </summary>
        private static T GetShipEquipment<T>(ActiveShipData ship)
        {
            foreach (object o in ship.ForEachEquipment())
            {
                if (o is T)
                    return (T)o;
            }

            return default(T);
        }

        /// <summary>
        /// Ignores the position, so the bar's bounds always cover the whole title-safe area.
        /// </summary>
        private static Rectangle GetBounds(Vector2 position)
        {
            return Configuration.DefaultViewport.TitleSafeArea;
        }

        #endregion

        #endregion
    }
}
