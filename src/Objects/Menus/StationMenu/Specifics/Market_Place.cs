/*
 * Runs a station market menu of six item categories. Activating a category loads that category's
 * items, opens a list with a detail panel and a credits line, and hides this menu until the list
 * exits. Choosing an item the player can afford swaps the list for a yes/no confirmation that
 * attempts the purchase; otherwise a beep plays. mMenu is set while the list is open, and Draw
 * then renders only the control prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
    public class Market_Place : ButtonMenu
    {
        #region Declarations & Properties
        private List_Display mMenu;
        /// <summary>
        /// Reinterprets the inherited owner as a StationMenu; an owner of another type reads as
        /// null.
        /// </summary>
        private new StationMenu ComponentOwner
        {
            get { return base.ComponentOwner as StationMenu; }
            set { base.ComponentOwner = value; }
        }
        #endregion

        public Market_Place(Vector2 position, StationMenu root)
            : base(GetBounds(position), root) 
        {
            mMenu = null;

            // Category labels double as lookup keys in GetItemArray, so renaming one here requires
            // the matching case there.
            string[,] elements = new string[2, 3] { { "Engines", "Shields", "Armours" }, { "Mass Drivers", "Lasers", "Plasma Cannons" } };

            // The six labels are laid out as a 2 by 3 grid inside the bounds computed from the
            // position.
            CreateDisplay(elements, FontManager.GetFont("Arial_Title").Small, position, TextAlignment.TopRight, base.Bounds);
        }

        #region Overrides
        protected override void Initialise()
        {
            base.Initialise();

            // Words and colours are built as parallel lists, one colour per word, so both must
            // stay the same length.
            List<string> n = new List<string>();
            List<Color> c = new List<Color>();

            n.Add("Press");
            c.Add(Color.White);
            n.Add("Enter"); //Key
            c.Add(Color.Green);
            n.AddRange(new string[] { "or", "A-Button", "To Buy" });
            c.AddRange(new Color[] { Color.White, Color.Green, Color.White });
            string[][] new_names = new string[][] { n.ToArray() };

            Color[][] new_colours = new Color[][] { c.ToArray() };
            SetControls(new_names, new_colours);

            // B or Escape closes this menu.
            AddEvent(Buttons.B, Keys.Escape, null, delegate { this.Destroy(); });
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // While the item list is open only the control prompt is drawn, not the category
            // buttons.
            if (mMenu != null) RenderControls(renderer);
            else base.Draw(renderer);
        }

        protected override void ActivateButton(DrawableObject button)
        {
            //get the item data
            ItemData[,] items = ConvertTo2DArray(GetItemArray((button as TextObject).RenderComponent.RenderText));

            //create the list on screen
            Rectangle b = Bounds;
            // The list takes the left two-thirds of the bounds, e.g. a width of 1200 gives
            // round(400) × 2 = 800.
            b.Width = (int)Math.Round(b.Width / 3f) * 2;

            List_Display display = new List_Display(ComponentOwner, items, b, TextAlignment.TopRight, FontManager.GetFont("Arial_Standard").Big);
            // Closing the list puts this menu back into the owner, detaches it from the list,
            // re-enables it and clears mMenu so Draw shows the buttons again.
            display.Exiting += new EventHandler((a, e) =>
            {
                this.ComponentOwner.AddGameObject(this);
                display.DetachComponent(this);
                this.Enabled = true;
                mMenu = null;

                // Sounds throughout this menu play only for the master player.
                if (ComponentOwner.Player.IsMasterPlayer()) SoundManager.PlaySoundEffect("beep");
            });

            //get rest of bounds
            b.X += b.Width;
            //calculate top bound
            float top;
            // The detail panel sits right of the list and is a third of the title-safe width.
            var view = Configuration.DefaultViewport;
            b.Width = (int)Math.Round(view.TitleSafeArea.Width / 3f);
            // Y starts at int.MaxValue so the first text top found replaces it, leaving the
            // panel's top at the highest text top.
            b.Y = int.MaxValue;
            foreach (TextObject t in display.ForEachComponent<TextObject>())
            {
                foreach (RenderObject o in t.ForEachComponent<RenderObject>())
                {
                    // Top edge is position minus scaled centre, e.g. Y 200 with centre 10 and
                    // scale 1.5 gives 185.
                    top = o.Owner.Position.Y - o.Centre.Y * o.Scale.Y;

                    if (top < b.Top) b.Y = (int)Math.Round(top);
                }
            }
            //height
            b.Height = b.Height - (b.Bottom - Configuration.DefaultViewport.TitleSafeArea.Bottom - GetControlsBounds().Height);

            //create 'Item view'
            Data_Display menu = new Data_Display(b, ComponentOwner);
            // The panel starts on the first item, so a category with no items would fail here.
            menu.ItemFocus = items[0, 0];

            //attach player credit text
            TextObject credits = new TextObject("Credits: " + ComponentOwner.Player.Player.Credits.ToString("###,###,##0c"), GetControlsFont(), 1f, new Vector2(Position.X, menu.Bounds.Bottom + GetControlsBounds().Height), ComponentOwner);
            // Credits are drawn below the panel, centred on this menu's X, and refresh each time
            // focus moves.
            credits.RenderComponent.SetAlignment(TextAlignment.BottomCentre);
            display.AttachComponent(credits);

            //stop spawn of messy data box, show original menu again
            display.AddEvent(Buttons.B, Keys.Escape, null, delegate { display.Destroy(); });
            display.OnChangeFocus += new ButtonMenu.FocusChanged((sender, new_focus) =>
                {
                    // The focus point indexes the same 2D item array the list was built from.
                    menu.ItemFocus = items[new_focus.X, new_focus.Y];
                    credits.RenderComponent.SetText("Credits: " + ComponentOwner.Player.Player.Credits.ToString("###,###,##0c"));
                });

            //activate nice shiny confirmation box
            display.OnButtonActivated += new ButtonMenu.ButtonActivated((sender, activated) =>
                {
                    // The chosen item is found by matching the button text to item names; the
                    // first match wins.
                    ItemData item = null;
                    foreach (ItemData candidate in (sender as List_Display).ForEachItem())
                    {
                        if ((activated as TextObject).RenderComponent.RenderText == candidate.Name)
                        {
                            item = candidate;
                            break;
                        }
                    }
                    // The purchase is offered only when credits cover the cost; otherwise a beep
                    // plays below.
                    if (ComponentOwner.Player.Player.Credits >= item.Cost)
                    {
                        // The first handler buys a clone of the item and clicks on success; the
                        // second only beeps.
                        EventHandler[] events = new EventHandler[2]{
                        delegate
                            {
                                if (ComponentOwner.Player.Player.BuyItem(item.Clone())
                                    && ComponentOwner.Player.IsMasterPlayer()) SoundManager.PlaySoundEffect("click");
                            },
                        delegate
                            {
                                if(ComponentOwner.Player.IsMasterPlayer()) SoundManager.PlaySoundEffect("beep");
                            }
                        };

                        YesNoMenu confirmation = new YesNoMenu(Bounds, ComponentOwner, "Purchase for " + item.Cost.ToString("###,###,##0") + "c ?", events);
                        // When the confirmation closes, the list is restored in its place.
                        confirmation.Exiting += new EventHandler((a, e) =>
                        {
                            ComponentOwner.RemoveGameObject(confirmation);
                            ComponentOwner.AddGameObject(display);
                        });
                        // The list is removed while the confirmation is shown so only one of them
                        // is active.
                        ComponentOwner.RemoveGameObject(display);
                        ComponentOwner.AddGameObject(confirmation);

                        return;
                    }
                    if(ComponentOwner.Player.IsMasterPlayer()) SoundManager.PlaySoundEffect("beep");
                });

            //make sound
            if (ComponentOwner.Player.IsMasterPlayer()) SoundManager.PlaySoundEffect("click");

            //disable top-level menu
            display.AttachComponent(menu);
            // Attaching this menu to the list before removing it from the owner keeps it reachable
            // until the list's Exiting handler restores it.
            display.AttachComponent(this);
            ComponentOwner.AddGameObject(display);
            ComponentOwner.RemoveGameObject(this);

            Enabled = false;
            // Setting mMenu switches Draw to prompt-only mode.
            mMenu = display;
        }
        #endregion

        /// <summary>
        /// Maps a category label to its item data type; a label with no case passes null to
        /// DataManager.GetItems.
        /// </summary>
        private ItemData[] GetItemArray(string name)
        {
            Type data = null;

            switch (name)
            {
                case "Engines":
                    data = typeof(EngineData);
                    break;
                case "Shields":
                    data = typeof(ShieldData);
                    break;
                case "Armours":
                    data = typeof(ArmourData);
                    break;
                case "Mass Drivers":
                    data = typeof(MassDriverData);
                    break;
                case "Plasma Cannons":
                    data = typeof(PlasmaCannonData);
                    break;
                case "Lasers":
                    data = typeof(LaserData);
                    break;
            }

            return DataManager.GetItems(data);
        }

        /// <summary>
        /// Moves the title-safe rectangle's corner to the rounded position and keeps its size, e.g.
        /// position (100.6, 50.2) gives X 101 and Y 50.
        /// </summary>
        private static Rectangle GetBounds(Vector2 position)
        {
            Rectangle r = Configuration.DefaultViewport.TitleSafeArea;
            r.X = (int)Math.Round(position.X);
            r.Y = (int)Math.Round(position.Y);
            r.Width = r.Width - (r.X - r.X); //absolutely pointless
            r.Height = r.Height - (r.Y - r.Y);  //ditto
            return r;
        }
    }
}
