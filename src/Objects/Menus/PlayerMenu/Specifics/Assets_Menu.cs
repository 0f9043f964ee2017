/*
 * A player menu that lists the categories of items the player holds, then opens either an item
 * list for the chosen category or a resources summary. The constructor labels only the categories
 * that have at least one item and lays them out in a two-row grid. ActivateButton maps the label
 * back to a data type, builds the sub menu, and removes itself from ComponentOwner until that sub
 * menu's Exiting event re-adds it. When the player has no active ship, item lists allow selling or
 * trashing the selected item through a confirmation dialog, after which a rebuilt list replaces
 * the old one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TextAlignment = SpaceSalvagerBeta.Objects.RenderObjects.Text.TextAlignment;

namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
    public class Assets_Menu : ButtonMenu
    {
        /// <summary>
        /// Fraction of an item's Cost paid on sale: a cost of 1000 sells for 250.
        /// </summary>
        private const float SellPercentage = 0.25f;

        public Assets_Menu(Rectangle bounds, RootMenu owner) : base(bounds, owner)
        {
            List<string> list = new List<string>();

            // Each category appears only if GetItems finds at least one match. Its label must
            // equal a case in ActivateButton for the right type to be chosen.
            if (this.GetItemCount(typeof(EngineData)) > 0) { list.Add("Engines"); }
            if (this.GetItemCount(typeof(ShieldData)) > 0) { list.Add("Shields"); }
            if (this.GetItemCount(typeof(ArmourData)) > 0) { list.Add("Armours"); }
            if (this.GetItemCount(typeof(MassDriverData)) > 0) { list.Add("Mass Drivers"); }
            if (this.GetItemCount(typeof(LaserData)) > 0) { list.Add("Lasers"); }
            if (this.GetItemCount(typeof(PlasmaCannonData)) > 0) { list.Add("Plasma Cannons"); }
            // Ships are counted straight from the ship list, not through the item scan.
            if (ComponentOwner.Player.Player.GetShips().Length > 0) { list.Add("Ships"); }

            // Always added, and its label falls through to the default case in ActivateButton,
            // which opens the resources display.
            list.Add("Miscellaneous");

            if (list.Count > 0)
            {
                // There are ceil(n / 2) slots in each of the two rows: 5 labels give 3 columns and
                // 6 cells.
                string[,] text = new string[2, (int)Math.Ceiling(list.Count * 0.5f)];
                // The padding entry fills the last cell when the count is odd. With 5 labels the
                // list becomes 6 and every entry is read; with 4 labels the padding is never read.
                list.Add(String.Empty);

                int counter = 0;

                for (int i = 0; i < text.GetLength(1); i++)
                {
                    // Labels alternate between the rows: even positions go to index 0 and odd
                    // positions to index 1.
                    text[0, i] = list[counter++];
                    text[1, i] = list[counter++];
                }

                this.CreateDisplay(text, FontManager.GetFont("Arial_Title").Small, this.Position, TextAlignment.Centre, bounds);
            }
            else
            {
                string[,] text = new string[1, 1];

                text[0, 0] = "No Assets";

                CreateDisplay(text, FontManager.GetFont("Arial_Title").Big, Position, TextAlignment.Centre, Bounds);
            }
        }

        #region Initialisation

        protected override void Initialise()
        {
            base.Initialise();

            // Back or Escape closes this menu outright.
            this.AddEvent(Buttons.B, Keys.Escape, null, (() =>
            {
                this.Destroy();
            }));
        }

        #endregion

        #region Menu Display Creators

        protected override void ActivateButton(DrawableObject button)
        {
            base.ActivateButton(button);

            Type itemType = null;

            SubMenu resultMenu = null;
            string name = null;

            // The button's displayed text is the key. Any label not listed below leaves itemType
            // null.
            if ((name = (button.RenderComponent as Text).RenderText) != null)
            {
                switch (name)
                {
                    case "Engines":
                        itemType = typeof(EngineData);
                        break;
                    case "Shields":
                        itemType = typeof(ShieldData);
                        break;
                    case "Armours":
                        itemType = typeof(ArmourData);
                        break;
                    case "Mass Drivers":
                        itemType = typeof(MassDriverData);
                        break;
                    case "Lasers":
                        itemType = typeof(LaserData);
                        break;
                    case "Plasma Cannons":
                        itemType = typeof(PlasmaCannonData);
                        break;
                    case "Ships":
                        itemType = typeof(ActiveShipData);
                        break;
                    default:
                        break;
                }
            }

            if (itemType != null)
            {
                resultMenu = this.CreateItemDisplay(itemType);
            }
            else
            {
                resultMenu = this.CreateMiscellaneousDisplay();
            }

            // Subscribe before swapping so that closing the sub menu brings this menu back;
            // removal keeps only one of the two on screen.
            resultMenu.Exiting += ((a, b) => { ComponentOwner.AddGameObject(this); });
            ComponentOwner.RemoveGameObject(this);
            ComponentOwner.AddGameObject(resultMenu);
        }

        /// <summary>
        /// Builds the full matching array just to read its length.
        /// </summary>
        private int GetItemCount(Type type)
        {
            return GetItems(type).Length;
        }

        private ItemData[] GetItems(Type type)
        {
            // When the helper matches the requested type against ActiveShipData, the ship list is
            // returned instead of scanning items.
            if (Tools.CheckTypeIsSubClassOf(type, typeof(ActiveShipData)))
            {
                return ComponentOwner.Player.Player.GetShips();
            }

            List<ItemData> list = new List<ItemData>();

            foreach (var item in ComponentOwner.Player.Player.ForEachItem())
            {
                // Keeps each item whose runtime type passes the helper against the requested type,
                // in the enumeration order.
                if (Tools.CheckTypeIsSubClassOf(type, item.GetType()))
                {
                    list.Add(item);
                }
            }

            return list.ToArray();
        }

        private Item_Display CreateItemDisplay(Type type)
        {
            // The list shows a snapshot of the items at the time it is built, which is why it is
            // rebuilt after a sale.
            Item_Display display = new Item_Display(GetItems(type), Bounds, ComponentOwner);

            // The beep plays only when Destroy reports success, and only for the master player.
            display.AddEvent(Buttons.B, Keys.Escape, null, () => { if (display.Destroy() && ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); } });

            display.AddEvent(Buttons.B, Keys.Escape, null, () => { if (display.Destroy() && ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); } });

            // Selling and trashing are offered only while the player has no active ship.
            if (ComponentOwner.Player.GetPlayerShip() == null)
            {
                List<string> buttonMapStrings = new List<string>();
                List<Color> buttonColors = new List<Color>();

                // Strings and colours are parallel lists: each button name is blue and the joining
                // words are white, matched by index.
                buttonMapStrings.AddRange(new string[] { "Right-Click", "or" });
                buttonColors.AddRange(new Color[] { Color.CornflowerBlue, Color.White });

                buttonMapStrings.AddRange(new string[] { "X-Button", "to Change" });
                buttonColors.AddRange(new Color[] { Color.CornflowerBlue, Color.White });

                display.SetControls(new string[][] { buttonMapStrings.ToArray() }, new Color[][] { buttonColors.ToArray() });

                // X or a right-click opens a confirmation dialog for the currently selected item
                // and hides the list.
                display.AddEvent(Buttons.X, null, Managers.GamePadManager.MouseButton.Right, () =>
                {
                    var item = display.GetItem();

                    // A positive worth gives a sale prompt, for example "Sell for 1,250c ?"; a
                    // worth of zero asks to trash instead. The format always shows at least one
                    // digit.
                    YesNoMenu confirm = new YesNoMenu(Bounds, ComponentOwner, GetWorth(item) > 0 ? "Sell for " + GetWorth(item).ToString("###,###,##0") + "c ?" : "Trash item?", new EventHandler((a, b) =>
                    {
                        // Ships and other items are removed from separate collections.
                        if (item is ActiveShipData)
                        {
                            ComponentOwner.Player.Player.RemoveShip(item as ActiveShipData);
                        }
                        else
                        {
                            ComponentOwner.Player.Player.RemoveItem(item);
                        }

                        int worth = GetWorth(item);

                        // Only a positive worth adds credits and plays the credits sound; a
                        // zero-worth item is simply discarded with the destruction sound.
                        if (worth > 0)
                        {
                            ComponentOwner.Player.Player.Credits += worth;
                            if (ComponentOwner.Player.IsMasterPlayer())
                            {
                                SoundManager.PlaySoundEffect("credits_change");
                            }
                        }
                        else
                        {
                            if (ComponentOwner.Player.IsMasterPlayer())
                            {
                                SoundManager.PlaySoundEffect("destruction_small");
                            }
                        }
                    }), new EventHandler((a, b) =>
                    {
                        // Declining only gives audio feedback; the list is rebuilt on exit all the
                        // same.
                        if (ComponentOwner.Player.IsMasterPlayer())
                        {
                            SoundManager.PlaySoundEffect("beep");
                        }
                    }));

                    confirm.AddEvent(Buttons.B, Keys.Escape, null, () => { if (ComponentOwner.Player.IsMasterPlayer()) { SoundManager.PlaySoundEffect("beep"); } });
                    // Whatever the answer, a fresh list is built on exit so a sold item no longer
                    // appears; leaving it brings this menu back, as leaving the first list does.
                    confirm.Exiting += ((a, b) =>
                    {
                        // The recursive call attaches the same selling controls to the new list.
                        Item_Display rebuilt = this.CreateItemDisplay(type);
                        rebuilt.Exiting += ((c, d) => { ComponentOwner.AddGameObject(this); });
                        ComponentOwner.AddGameObject(rebuilt);
                    });

                    ComponentOwner.RemoveGameObject(display);
                    ComponentOwner.AddGameObject(confirm);
                });
            }

            return display;
        }

        private int GetWorth(ItemData item)
        {
            // Math.Round rounds midpoints to even: a cost of 10 gives 2.5, which rounds to 2, and
            // a cost of 14 gives 3.5, which rounds to 4.
            return (int)Math.Round(item.Cost * SellPercentage);
        }

        private SubMenu CreateMiscellaneousDisplay()
        {
            int linespacing = FontManager.GetFont("Arial_Standard").Big.LineSpacing;

            // Insets 5.5 line spacings on each side and trims one line spacing of height: bounds
            // 1000 wide with a spacing of 20 give a left edge 110 further in and a width of 780.
            Rectangle r = new Rectangle(Bounds.Left + (int)Math.Round(linespacing * 5.5f), Bounds.Top, Bounds.Width - linespacing * 11, Bounds.Height - linespacing);

            // Parallel arrays paired by index. The Credits entry draws a "C" glyph rather than its
            // thumbnail.
            string[] thumbs = { "MetalThumb", "MetalThumb", "MetalThumb", "Blank", "MechThumb", "ElectronicsThumb" };
            string[] names = { "Iron", "Aluminium", "Tungsten", "Credits", "Machinery", "Electricals" };

            // Six entries in two columns of three, with half a line spacing allowed per entry: a
            // height of 600 and a spacing of 20 give (600 − 60) / 3 = 180.
            float iconSize = (r.Height - thumbs.Length * linespacing * 0.5f) / (thumbs.Length * 0.5f);

            SubMenu menu = new SubMenu(r, this.ComponentOwner);
            menu.AddEvent(Buttons.B, Keys.Escape, null, () => {
                if (menu.Destroy() && ComponentOwner.Player.IsMasterPlayer())
                {
                    SoundManager.PlaySoundEffect("beep");
                }
            });
            // All icons and texts are attached to this object and placed by Offset relative to it.
            DrawableObject parent = new DrawableObject(new Vector2(menu.Bounds.Left, menu.Bounds.Height) * 0.5f, ComponentOwner);
            menu.AttachComponent(parent);

            // offset is the vertical centre of the current row and width the horizontal shift of
            // the current column. With a top of 0, a height of 600 and an icon of 180, the first
            // row starts at −210.
            float offset = r.Top + (-r.Height + iconSize) * 0.5f, width = 0f;

            for (int i = 0; i < thumbs.Length; i++)
            {
                string amount = String.Empty;

                if (names[i] == "Credits")
                {
                    amount = ComponentOwner.Player.Player.Credits.ToString("###,###,##0") + "c";

                    var credits_icon = new Text(FontManager.GetFont("Arial_Title").Big, "C", parent, 1f);
                    credits_icon.SetAlignment(TextAlignment.Centre);
                    credits_icon.Offset = new Vector2(iconSize + width, offset);
                    // Uniform scale that makes the glyph's height match the icon size.
                    credits_icon.Scale = new Vector2(iconSize) / new Vector2(credits_icon.GetBounds().Height);
                    parent.AttachComponent(credits_icon);
                }
                else
                {
                    // Each resource amount is read by its display name.
                    amount = ComponentOwner.Player.Player.GetResource(names[i]).ToString("###,###,##0") + " m³";

                    var icon = new Sprite(thumbs[i], parent, 1f);
                    icon.Offset = new Vector2(iconSize + width, offset);
                    // Scales each axis separately so the sprite fills an iconSize square.
                    icon.Scale = new Vector2(iconSize) / new Vector2(icon.Source.Width, icon.Source.Height);
                    parent.AttachComponent(icon);
                }

                var parent_text = new Text(FontManager.GetFont("Arial_Standard").Big, names[i], parent, 1f);
                parent_text.SetAlignment(TextAlignment.Left | TextAlignment.Middle);
                parent.AttachComponent(parent_text);

                var bottom_text = new Text(FontManager.GetFont("Arial_Title").Small, amount, parent, 1f);
                bottom_text.SetAlignment(TextAlignment.Left | TextAlignment.Middle);
                parent.AttachComponent(bottom_text);

                // Half the combined height of the name and the amount, so the pair centres on the
                // row.
                float height = parent_text.GetBounds().Height + bottom_text.GetBounds().Height;

                height *= 0.5f;
                // The text starts one and a half icon widths plus a line spacing to the right of
                // the column start.
                parent_text.Offset = new Vector2(iconSize * 1.5f + width + linespacing, offset - height);
                bottom_text.Offset = new Vector2(parent_text.Offset.X, parent_text.Offset.Y + parent_text.GetBounds().Height);

                // thumbs.Length / 2 is 3, so after the third entry the loop moves to the right
                // half and restarts near the top, one line spacing lower.
                if (i + 1 == thumbs.Length / 2)
                {
                    offset = r.Top + (-r.Height + iconSize) * 0.5f + linespacing;
                    width += r.Width * 0.5f;
                }
                else
                {
                    // The next row sits one icon plus one line spacing further down: 180 + 20 =
                    // 200.
                    offset += iconSize + linespacing;
                }
            }

            return menu;
        }

        #endregion
    }
}
