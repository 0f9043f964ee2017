using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
    /// <summary>
    /// A list of items in the left two thirds of its area, with the data of the focused item in
    /// the right third.
    /// </summary>
    public class Item_Display : List_Display
    {
        public Item_Display(ItemData[] items, Rectangle bounds, RootMenu owner)
            : base(owner, items, GetListBounds(bounds), FontManager.GetFont("Arial_Standard").Big)
        {
            Rectangle data = bounds;
            data.Width = bounds.Width - Bounds.Width;
            data.X = Bounds.Right;

            Data_Display display = new Data_Display(data, owner);
            AttachComponent(display);

            // An empty list leaves the panel blank.
            if (GetActiveButton() != null)
                display.ItemFocus = GetItem();

            OnChangeFocus += delegate(ButtonMenu sender, Point new_focus)
            {
                display.ItemFocus = GetItem(new_focus.X, new_focus.Y);
            };
        }

        private static Rectangle GetListBounds(Rectangle bounds)
        {
            bounds.Width = (int)Math.Round(bounds.Width / 3f) * 2;
            return bounds;
        }
    }
}
