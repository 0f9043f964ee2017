/*
 * Shows a grid of strings or item names as a focusable button menu. Each constructor copies its
 * input into a two-dimensional string array and passes it to CreateDisplay, placed at the top-left
 * corner of the bounds. A one-dimensional input becomes a grid whose first dimension has length 1,
 * so entry i sits at [0, i]. Only the ItemData constructors keep a matching item grid, which
 * GetItem and ForEachItem read by the same indices as the names.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using static SpaceSalvagerBeta.Objects.RenderObjects.Text;
using SpaceSalvagerBeta.Utilities;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.Data;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
    public class List_Display : ButtonMenu
    {
        /// <summary>
        /// Uses the same indices as the displayed names. Only the ItemData constructors assign it;
        /// the string constructors leave it unassigned, so the item accessors need a display built
        /// from items.
        /// </summary>
        private ItemData[,] mItems;

        public List_Display( RootMenu root, string[] items, Rectangle bounds, SpriteFont font )
            : base( bounds, root )
        {
            // A flat list of n strings becomes a 1 × n grid. For example, three strings land at
            // [0,0], [0,1] and [0,2].
            string[,] newitems = new string[1, items.Length];

            for ( int index = 0; index < items.Length; index++ )
            {
                newitems[0, index] = items[index];
            }//for

            this.CreateDisplay( newitems, font, new Vector2( (float)bounds.X, (float)bounds.Y ), ALIGN_TOPLEFT, bounds );
        }//constructor

        public List_Display( RootMenu root, string[,] items, Rectangle bounds, TextAlignment alignment, SpriteFont font )
            : base( bounds, root )
        {
            // The input is copied element by element, so later changes to the caller's array do
            // not reach the display.
            string[,] newitems = new string[items.GetLength( 0 ), items.GetLength( 1 )];

            for ( int cIndex = 0; cIndex < items.GetLength( 0 ); cIndex++ )
            {
                for ( int dIndex = 0; dIndex < items.GetLength( 1 ); dIndex++ )
                {
                    newitems[cIndex, dIndex] = items[cIndex, dIndex];
                }// for
            }// for

            this.CreateDisplay( newitems, font, new Vector2( (float)bounds.X, (float)bounds.Y ), alignment, bounds );
        }//constructor

        public List_Display( RootMenu root, ItemData[] items, Rectangle bounds, SpriteFont font )
            : base( bounds, root )
        {
            // Items and names share the 1 × n layout, so the name at [0, i] belongs to the item at
            // [0, i].
            mItems = new ItemData[1, items.Length];

            string[,] names = new string[1, items.Length];

            for ( int i = 0; i < items.Length; i++ )
            {
                mItems[0, i] = items[i];

                // A null slot is kept in the item grid and gets a null name, so the slot stays in
                // place instead of closing up.
                if ( items[i] != null )
                {
                    names[0, i] = items[i].Name;
                }
            }

            this.CreateDisplay( names, font, new Vector2( (float)bounds.X, (float)bounds.Y ), ALIGN_TOPLEFT, bounds );
        }
        //constructor

        public List_Display( RootMenu root, ItemData[,] items, Rectangle bounds, TextAlignment alignment, SpriteFont font )
            : base( bounds, root )
        {
            // The item grid and the name grid are built with the input's dimensions. Each non-null
            // item supplies the name shown in the same cell, and a null item leaves that cell's
            // name null.
            mItems = new ItemData[items.GetLength( 0 ), items.GetLength( 1 )];

            string[,] names = new string[items.GetLength( 0 ), items.GetLength( 1 )];

            for ( int cIndex = 0; cIndex < items.GetLength( 0 ); cIndex++ )
            {
                for ( int dIndex = 0; dIndex < items.GetLength( 1 ); dIndex++ )
                {
                    mItems[cIndex, dIndex] = items[cIndex, dIndex];

                    if ( items[cIndex, dIndex] != null )
                    {
                        names[cIndex, dIndex] = items[cIndex, dIndex].Name;
                    }
                }// for
            }// for

            this.CreateDisplay( names, font, new Vector2( (float)bounds.X, (float)bounds.Y ), alignment, bounds );
        }//constructor

        protected override void Initialise()
        {
            base.Initialise();

            this.Dynamic = true;
        }

        public IEnumerable<ItemData> ForEachItem()
        {
            // Walks the first dimension in the outer loop, so a 1 × n list comes out in index
            // order. Null slots are yielded too.
            for ( int i = mItems.GetLowerBound( 0 ); i <= mItems.GetUpperBound( 0 ); i++ )
            {
                for ( int j = mItems.GetLowerBound( 1 ); j <= mItems.GetUpperBound( 1 ); j++ )
                {
                    yield return mItems[i, j];
                }
            }
        }

        public ItemData GetItem( int x, int y )
        {
            return mItems[x, y];
        }

        public ItemData GetItem()
        {
            // The focus X indexes the first dimension and the focus Y the second, matching how the
            // constructors lay out the grids.
            return GetItem( GetFocus().X, GetFocus().Y );
        }
    }
}
