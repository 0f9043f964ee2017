using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

using System;
using System.Linq;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
    /// <summary>
    /// Sub-menu holding a grid of focusable buttons indexed [x, y], x across and y down. Empty
    /// cells are skipped. The focus moves with the arrow keys, the d-pad, the left stick or by
    /// pointing the mouse at a button; Enter, pad A or a left click on a button activates it.
    /// </summary>
    public class ButtonMenu : SubMenu
    {
        #region DECLARATIONS & PROPERTIES

        #region Events

        public delegate void FocusChanged(ButtonMenu sender, Point new_focus);
        public delegate void ButtonActivated(ButtonMenu sender, DrawableObject activated);

        /// <summary>
        /// Raised by ChangeFocus after the focus has moved, with the new cell.
        /// </summary>
        public event FocusChanged OnChangeFocus;

        /// <summary>
        /// Raised by ActivateButton, so an override that skips the base call raises nothing.
        /// </summary>
        public event ButtonActivated OnButtonActivated;

        #endregion

        /// <summary>
        /// The alignment of plain lists: each text starts at the left of its box.
        /// </summary>
        protected const Text.TextAlignment ALIGN_TOPLEFT = Text.TextAlignment.Left | Text.TextAlignment.Top;

        /// <summary>
        /// The grid of buttons; null until CreateDisplay or SetDisplay is called.
        /// </summary>
        private DrawableObject[,] mDisplay;

        /// <summary>
        /// The area the grid lives in, given to CreateDisplay; a dynamic grid scrolls inside it.
        /// </summary>
        private Rectangle mDisplayBounds;

        private Point mFocus;

        /// <summary>
        /// The button last coloured as focused, so it can be set back when the focus moves.
        /// </summary>
        private DrawableObject mHighlighted;

        /// <summary>
        /// The sub-menu opened by SwitchMenus, while it is open.
        /// </summary>
        private SubMenu mOpenMenu;

        private Color mActiveColour;
        private Color mInactiveColour;

        /// <summary>
        /// A dynamic grid scrolls up and down to keep the focused button inside the display area
        /// and hides the buttons above or below it, so long lists fit their area.
        /// </summary>
        private bool mDynamic;
        public bool Dynamic
        {
            get { return mDynamic; }
            set { mDynamic = value; }
        }

        #endregion

        #region ButtonMenu CONSTRUCTORS

        public ButtonMenu(Rectangle bounds, RootMenu owner)
            : base(bounds, owner)
        {
            mDisplayBounds = bounds;
        }

        #endregion

        #region ButtonMenu METHODS

        protected override void Initialise()
        {
            base.Initialise();

            mActiveColour = Color.White;
            mInactiveColour = Color.Gray;
            mFocus = Point.Zero;

            AddEvent(Buttons.DPadUp, Keys.Up, null, () => MoveFocus(0, -1));
            AddEvent(Buttons.DPadDown, Keys.Down, null, () => MoveFocus(0, 1));
            AddEvent(Buttons.DPadLeft, Keys.Left, null, () => MoveFocus(-1, 0));
            AddEvent(Buttons.DPadRight, Keys.Right, null, () => MoveFocus(1, 0));

            AddEvent(Buttons.A, Keys.Enter, null, delegate()
            {
                if (GetActiveButton() != null)
                    ActivateButton(GetActiveButton());
            });

            // A click activates only the button under the mouse, so a click elsewhere on the
            // screen leaves the focused button alone.
            AddEvent(null, null, GamePadManager.MouseButton.Left, delegate()
            {
                Point cell;
                if (FindButton(GetMousePosition(), out cell))
                {
                    if (mDisplay[cell.X, cell.Y] != GetActiveButton())
                        ChangeFocus(ref cell);

                    ActivateButton(mDisplay[cell.X, cell.Y]);
                }
            });
        }

        /// <summary>
        /// The mouse takes the focus only when it moves, so a resting mouse does not fight the keys.
        /// The bound events run after the focus has followed the mouse and the stick.
        /// </summary>
        protected override void Update(float delta)
        {
            if (mDisplay != null)
            {
                Point cell;
                if ((GamePadManager.MouseState.X != GamePadManager.PrevMouseState.X || GamePadManager.MouseState.Y != GamePadManager.PrevMouseState.Y)
                    && FindButton(GetMousePosition(), out cell) && mDisplay[cell.X, cell.Y] != GetActiveButton())
                    ChangeFocus(ref cell);

                PlayerIndex index = ComponentOwner.Player.PlayerIndex;

                if (GamePadManager.IsThumbStickUpDownExclusive(true, index))
                    MoveFocus(0, -1);
                else if (GamePadManager.IsThumbStickDownDownExclusive(true, index))
                    MoveFocus(0, 1);
                else if (GamePadManager.IsThumbStickLeftExclusive(true, index))
                    MoveFocus(-1, 0);
                else if (GamePadManager.IsThumbStickRightExclusive(true, index))
                    MoveFocus(1, 0);
            }

            base.Update(delta);
        }

        /// <summary>
        /// Builds a TextObject button on a half-transparent box for every non-empty string; null
        /// or empty strings leave an empty cell. Columns are as wide as their widest text and rows
        /// as tall as the tallest, starting at position; the alignment places each text in its box
        /// (left, right or centred) and is kept on the text. Calling it again replaces the grid.
        /// </summary>
        protected void CreateDisplay(string[,] items, SpriteFont font, Vector2 position, Text.TextAlignment alignment, Rectangle bounds)
        {
            int border = (int)Math.Round(font.LineSpacing * 0.25f);

            float[] widths = new float[items.GetLength(0)];
            float height = 0f;

            foreach (string item in items)
                if (!string.IsNullOrEmpty(item) && font.MeasureString(item).Y > height)
                    height = font.MeasureString(item).Y;

            for (int x = 0; x < items.GetLength(0); x++)
                for (int y = 0; y < items.GetLength(1); y++)
                    if (!string.IsNullOrEmpty(items[x, y]) && font.MeasureString(items[x, y]).X > widths[x])
                        widths[x] = font.MeasureString(items[x, y]).X;

            DrawableObject[,] display = new DrawableObject[items.GetLength(0), items.GetLength(1)];
            Vector2 corner = position;

            for (int x = 0; x < items.GetLength(0); x++)
            {
                Vector2 box = new Vector2(widths[x], height) + new Vector2(border * 2);

                for (int y = 0; y < items.GetLength(1); y++)
                {
                    if (string.IsNullOrEmpty(items[x, y]))
                        continue;

                    Vector2 topleft = corner + new Vector2(0, (box.Y + border) * y);
                    Vector2 size = font.MeasureString(items[x, y]);

                    TextObject button = new TextObject(items[x, y], font, 1f, Vector2.Zero, ComponentOwner);
                    button.RenderComponent.SetAlignment(alignment);
                    button.RenderComponent.SetColour(mInactiveColour);

                    // The text is centred in its box unless the alignment asks for a side; as in
                    // Text, Right wins over Left.
                    Vector2 textPosition = topleft + (box - size) * 0.5f;
                    if ((alignment & Text.TextAlignment.Right) != 0)
                        textPosition.X = topleft.X + box.X - border - size.X;
                    else if ((alignment & Text.TextAlignment.Left) != 0)
                        textPosition.X = topleft.X + border;

                    // Position is the text's origin, its top-left corner plus the alignment centre.
                    button.Position = textPosition + button.RenderComponent.Centre;

                    Sprite back = new Sprite("Blank", button, 0.9f);
                    back.Scale = box / new Vector2(back.Source.Width, back.Source.Height);
                    back.Offset = topleft + box * 0.5f - button.Position;
                    back.SetColour(DrawManager.SpaceColour);
                    back.Fade = 0.5f;
                    button.AttachComponent(back);

                    display[x, y] = button;
                }

                corner.X += box.X + border;
            }

            mDisplayBounds = bounds;
            SetDisplay(display);
        }

        /// <summary>
        /// Replaces the grid: buttons no longer in it are detached, new ones attached. The focus
        /// stays on its cell if that cell holds a button, otherwise it goes to the first button.
        /// </summary>
        protected void SetDisplay(DrawableObject[,] display)
        {
            if (mDisplay != null)
                foreach (DrawableObject button in mDisplay)
                    if (button != null && !display.Cast<DrawableObject>().Contains(button))
                        DetachComponent(button);

            mDisplay = display;

            foreach (DrawableObject button in display)
                if (button != null && !ContainsComponent(button))
                    AttachComponent(button);

            Point focus = mFocus;

            // Scanning backwards leaves the first button in reading order, row by row.
            if (GetActiveButton() == null)
                for (int y = display.GetLength(1) - 1; y >= 0; y--)
                    for (int x = display.GetLength(0) - 1; x >= 0; x--)
                        if (display[x, y] != null)
                            focus = new Point(x, y);

            if (focus.X < display.GetLength(0) && focus.Y < display.GetLength(1) && display[focus.X, focus.Y] != null)
                ChangeFocus(ref focus);
        }

        public DrawableObject[,] GetDisplay()
        {
            return mDisplay;
        }

        public Point GetFocus()
        {
            return mFocus;
        }

        /// <summary>
        /// Returns the focused button, or null when there is no grid or the focused cell is empty.
        /// </summary>
        public DrawableObject GetActiveButton()
        {
            if (mDisplay == null || mFocus.X >= mDisplay.GetLength(0) || mFocus.Y >= mDisplay.GetLength(1))
                return null;

            return mDisplay[mFocus.X, mFocus.Y];
        }

        /// <summary>
        /// Moves the focus to new_focus, greys the button that had it and whitens the new one, then
        /// raises OnChangeFocus. An override calls this first; new_focus is by ref so it may be
        /// adjusted.
        /// </summary>
        protected virtual void ChangeFocus(ref Point new_focus)
        {
            if (mHighlighted != null && mHighlighted.RenderComponent != null)
                mHighlighted.RenderComponent.SetColour(mInactiveColour);

            mFocus = new_focus;
            mHighlighted = GetActiveButton();

            if (mHighlighted != null && mHighlighted.RenderComponent != null)
                mHighlighted.RenderComponent.SetColour(mActiveColour);

            if (mDynamic)
                Scroll();

            if (OnChangeFocus != null)
                OnChangeFocus(this, mFocus);
        }

        /// <summary>
        /// Raises OnButtonActivated; an override handles the button and calls this.
        /// </summary>
        protected virtual void ActivateButton(DrawableObject button)
        {
            if (OnButtonActivated != null)
                OnButtonActivated(this, button);
        }

        /// <summary>
        /// Moves the focus one button left and activates it, like the previous tab.
        /// </summary>
        public void GoLeft()
        {
            if (MoveFocus(-1, 0))
                ActivateButton(GetActiveButton());
        }

        /// <summary>
        /// Moves the focus one button right and activates it, like the next tab.
        /// </summary>
        public void GoRight()
        {
            if (MoveFocus(1, 0))
                ActivateButton(GetActiveButton());
        }

        /// <summary>
        /// Closes the sub-menu opened before, if still open, and opens menu on the same root. This
        /// menu is disabled until menu exits, which is how StationMenu.IsInMenu knows a sub-menu is
        /// open. Opening clicks, closing beeps.
        /// </summary>
        protected void SwitchMenus(SubMenu menu)
        {
            SubMenu previous = mOpenMenu;
            mOpenMenu = menu;

            if (previous != null)
                previous.Destroy();

            menu.Exiting += delegate(object sender, EventArgs args)
            {
                // A menu closed by the switch to another one leaves this menu disabled.
                if (mOpenMenu == menu)
                {
                    mOpenMenu = null;
                    Enabled = true;

                    if (ComponentOwner.Player.IsMasterPlayer())
                        SoundManager.PlaySoundEffect("beep");
                }
            };

            Enabled = false;
            ComponentOwner.AddGameObject(menu);

            if (ComponentOwner.Player.IsMasterPlayer())
                SoundManager.PlaySoundEffect("click");
        }

        /// <summary>
        /// Puts a flat list in one column, [1, n], the shape of the vertical lists.
        /// </summary>
        public static ItemData[,] ConvertTo2DArray(ItemData[] items)
        {
            ItemData[,] grid = new ItemData[1, items.Length];

            for (int i = 0; i < items.Length; i++)
                grid[0, i] = items[i];

            return grid;
        }

        /// <summary>
        /// Finds the nearest button in the direction (dx, dy), skipping empty cells and the cells
        /// of the focused button itself; a step sideways counts twice a step along. Returns whether
        /// the focus moved.
        /// </summary>
        private bool MoveFocus(int dx, int dy)
        {
            if (mDisplay == null)
                return false;

            DrawableObject current = GetActiveButton();
            Point best = mFocus;
            int bestScore = int.MaxValue;

            for (int x = 0; x < mDisplay.GetLength(0); x++)
            {
                for (int y = 0; y < mDisplay.GetLength(1); y++)
                {
                    if (mDisplay[x, y] == null || mDisplay[x, y] == current)
                        continue;

                    int along = (x - mFocus.X) * dx + (y - mFocus.Y) * dy;
                    int across = Math.Abs((x - mFocus.X) * dy) + Math.Abs((y - mFocus.Y) * dx);

                    if (along > 0 && along + across * 2 < bestScore)
                    {
                        bestScore = along + across * 2;
                        best = new Point(x, y);
                    }
                }
            }

            if (bestScore == int.MaxValue)
                return false;

            ChangeFocus(ref best);
            return true;
        }

        /// <summary>
        /// Shifts every button up or down so the focused one lies inside the display area, then
        /// shows only the buttons whose top and bottom lie inside it.
        /// </summary>
        private void Scroll()
        {
            if (mHighlighted == null)
                return;

            Rectangle focus = GetButtonBounds(mHighlighted);
            Vector2 shift = Vector2.Zero;

            if (focus.Bottom > mDisplayBounds.Bottom) shift.Y = mDisplayBounds.Bottom - focus.Bottom;
            if (focus.Top < mDisplayBounds.Top) shift.Y = mDisplayBounds.Top - focus.Top;

            foreach (DrawableObject button in mDisplay.Cast<DrawableObject>().Distinct())
            {
                if (button == null)
                    continue;

                button.Position += shift;

                Rectangle bounds = GetButtonBounds(button);
                bool visible = bounds.Top >= mDisplayBounds.Top && bounds.Bottom <= mDisplayBounds.Bottom;
                foreach (RenderObject r in button.ForEachComponent<RenderObject>())
                    r.Visible = visible;
            }
        }

        /// <summary>
        /// Finds the visible button under a point: inside its collision circle if it has one,
        /// otherwise inside its drawn bounds.
        /// </summary>
        private bool FindButton(Vector2 position, out Point cell)
        {
            cell = Point.Zero;

            if (mDisplay == null)
                return false;

            for (int x = 0; x < mDisplay.GetLength(0); x++)
            {
                for (int y = 0; y < mDisplay.GetLength(1); y++)
                {
                    DrawableObject button = mDisplay[x, y];

                    if (button == null || (button.RenderComponent != null && !button.RenderComponent.Visible))
                        continue;

                    if (button.CollisionComponent != null ? button.CollisionComponent.ContainsPosition(position) : GetButtonBounds(button).Contains(position))
                    {
                        cell = new Point(x, y);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The union of the screen rectangles of a button's render parts, each rebuilt from its
        /// owner's position, offset and scaled centre.
        /// </summary>
        private static Rectangle GetButtonBounds(DrawableObject button)
        {
            Rectangle bounds = Rectangle.Empty;
            bool first = true;

            foreach (RenderObject r in button.ForEachComponent<RenderObject>())
            {
                Rectangle part = r.GetBounds();
                part.X = (int)Math.Round(button.Position.X + r.Offset.X - r.Centre.X * r.Scale.X);
                part.Y = (int)Math.Round(button.Position.Y + r.Offset.Y - r.Centre.Y * r.Scale.Y);

                bounds = first ? part : Rectangle.Union(bounds, part);
                first = false;
            }

            return bounds;
        }

        /// <summary>
        /// The mouse in menu coordinates; menus are drawn at the default viewport's size.
        /// </summary>
        private static Vector2 GetMousePosition()
        {
            Point mouse = GamePadManager.GetRelativeMousePosition(
                new Rectangle(0, 0, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferWidth, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferHeight),
                Configuration.DefaultViewport.Bounds);

            return new Vector2(mouse.X, mouse.Y);
        }

        #endregion
    }
}
