using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

using System;
using System.Collections.Generic;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
    /// <summary>
    /// Menu panel that maps gamepad buttons, keys and mouse buttons to actions and draws control
    /// hints at the bottom right of the title-safe area.
    /// </summary>
    public class SubMenu : DrawableObject
    {
        #region DECLARATIONS & PROPERTIES

        #region Events

        /// <summary>
        /// Several handlers may share one input; AddEvent combines them into a multicast delegate.
        /// </summary>
        public delegate void ButtonPressed();

        /// <summary>
        /// The events that occur when either the Gamepad Buttons or the Keyboard Keys have been pressed
        /// </summary>
        private Dictionary<Buttons, ButtonPressed> mGamePadInputEvents;
        private Dictionary<Keys, ButtonPressed> mKeyboardInputEvents;
        private Dictionary<GamePadManager.MouseButton, ButtonPressed> mMouseInputEvents;

        #endregion Events

        /// <summary>
        /// The EventHandler for the SubMenu
        /// </summary>
        private EventHandler mExiting;
        public EventHandler Exiting
        {
            get { return mExiting; }
            set { mExiting = value; }
        }

        private bool mVisible;
        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }
       
        /// <summary>
        /// The 2D arrays that control what is shown on the bottom right corner handling the rendering of the tips that change dependant on the state the player is in
        /// </summary>
        private string[][] mControls;
      
        /// <summary>
        /// The 2D arrays that control what colour the above controls will be(if any)
        /// </summary>
        private Color[][] mColours;

        /// <summary>
        /// The rectangle that defines the bounds of the submenu
        /// </summary>
        private Rectangle mBounds;
        public Rectangle Bounds
        {
            get { return mBounds; }
        }

        #endregion 

        #region ComponentOwner

        public RootMenu ComponentOwner
        {
            get
            {
                // Returns null if the owner is not a RootMenu; Update then fails on
                // ComponentOwner.Player.
                return base.ComponentOwner as RootMenu;
            }
            set
            {
                base.ComponentOwner = value;
            }
        }

        #endregion

        #region SubMenu CONSTRUCTORS

        /// <summary>
        /// An overload of a multi-argument constructor that allows the user to define the submenu's bounds and owner
        /// </summary>
        /// <param name="bounds">The DEFINED bounds of the submenu</param>
        /// <param name="owner">The DEFINED owner of the submenu</param>
        public SubMenu(Rectangle bounds, RootMenu owner) : base(new Vector2(bounds.X, bounds.Y), owner) 
        {
            mBounds = bounds;
        }
        
        #endregion

        #region SubMenu METHODS     

        /// <summary>
        /// This override that updates all the instance variables required for an instance of a submenu class(what allows any non-body menu's dynamic behaviour to happen)
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            // Initialise sets empty tables so Update, Draw and GetControlsBounds work before
            // SetControls or AddEvent are called.
            mVisible = true;

            mControls = new string[0][];
            mColours = new Color[0][];

            TickMax = 0.0f;

            mGamePadInputEvents = new Dictionary<Buttons, ButtonPressed>();
            mKeyboardInputEvents = new Dictionary<Keys, ButtonPressed>();
            mMouseInputEvents = new Dictionary<GamePadManager.MouseButton, ButtonPressed>();
        }

        /// <summary>
        /// This method is a sub-class that allows for handling of updating any user input in the submenu's INPUTEVENT dictionaries
        /// </summary>
        /// <param name="delta"></param>
        protected override void Update(float delta)
        {   
            base.Update(delta);
            
            // Handlers run inside the dictionary loop, so a handler that adds an event to this
            // submenu changes the collection and throws.
            foreach (Buttons button in mGamePadInputEvents.Keys)
                if (GamePadManager.IsButtonDownExclusive(button, ComponentOwner.Player.PlayerIndex))
                    mGamePadInputEvents[button]();

            foreach (Keys key in mKeyboardInputEvents.Keys)
                if (GamePadManager.IsKeyDownExclusive(key))
                    mKeyboardInputEvents[key]();

            foreach (GamePadManager.MouseButton button in mMouseInputEvents.Keys)
                if (GamePadManager.IsMouseDownExclusive(button))
                    mMouseInputEvents[button]();
        }

        /// <summary>
        /// This method implements the draw logic required for all instances of submenu classes, including the default drawing controls and drag-n-drop related logic
        /// It implements all the neccessary code to comply with any classes that are concrete implementations of the submenu class
        /// </summary>
        /// <param name="renderer"></param>
        protected override void Draw(SpriteBatch renderer)
        {
            if (mVisible)
            {
                base.Draw(renderer);
                RenderControls(renderer);
            }
        }

        /// <summary>
        /// This method implements any on-destroy related updates the submenu will need, it needs to handle internally on destory.
        /// The updates that will be handled are:
        ///  - Invoke the submenu's EventHandler(if the add events have successfully been assigned by something that's using the submenu)
        ///  - Archive the controls of the player, and effectively de-attach the player object from the game
        /// </summary>
        protected override void OnDestroy()
        {   
            base.OnDestroy();
            
            // Exiting is raised before the controls are archived.
            if(mExiting != null)
                mExiting(this, null);
            
            GamePadManager.ArchiveControls();
        }

        /// <summary>
        /// This method returns the default Consolas font that is used for the control tips in submenus
        /// </summary>
        /// <returns></returns>
        protected static SpriteFont GetControlsFont()
        {
            return FontManager.GetFont("Consolas").Big;
        }

        /// <summary>
        /// This method calculates the combined rectangle of all the controls tips that the submenu currently has(with respect to what text values they have, 
        /// as well as the font those text values get drawn with)
        /// </summary>
        /// <returns></returns>
        protected Rectangle GetControlsBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            Vector2 dimensions = Vector2.Zero;

            // Each line's phrases are joined with single spaces and the trailing space removed;
            // width is the widest line, height the sum of all line heights.
            foreach (string[] line in mControls)
            {
                string text = string.Empty;
                foreach (string phrase in line)
                    text += phrase + " ";

                // Guards the empty-line case, where there is no trailing space to remove.
                if (text.Length > 0)
                    text = text.Remove(text.Length - 1);

                if (GetControlsFont().MeasureString(text).X > dimensions.X)
                    dimensions.X = GetControlsFont().MeasureString(text).X;
                dimensions.Y += GetControlsFont().MeasureString(text).Y;
            }

            bounds.Width = (int)Math.Round(dimensions.X);
            bounds.Height = (int)Math.Round(dimensions.Y);
            return bounds;
        }

        /// <summary>
        /// This method allows for the user of this method to define what input events the submenu will have for updating on how the player interacts with submenu objects that inherit from it
        /// </summary>
        /// <param name="button">If defined, the button that will cause the event to occur</param>
        /// <param name="key">If defined, the key that will cause the event to occur</param>
        /// <param name="mouse">If defined, the mouse button that will cause the input event</param>
        /// <param name="input_event">The actual input event that will occur when the above are pressed</param>
        public void AddEvent(Buttons? button, Keys? key, GamePadManager.MouseButton? mouse, ButtonPressed input_event)
        {
            #region Define Button Event

            if (button != null)
            {
                // A second action on the same input is chained onto the existing handler rather
                // than replacing it.
                if (mGamePadInputEvents.ContainsKey((Buttons)button))
                    mGamePadInputEvents[(Buttons)button] += input_event;

                else
                    mGamePadInputEvents.Add((Buttons)button, input_event);
            }

            #endregion

            #region Define Key Event

            if (key != null)
            {
                if (mKeyboardInputEvents.ContainsKey((Keys)key))
                    mKeyboardInputEvents[(Keys)key] += input_event;

                else
                    mKeyboardInputEvents.Add((Keys)key, input_event);
            }
            #endregion

            #region Define Mouse Event

            if (mouse != null)
            {
                if (mMouseInputEvents.ContainsKey((GamePadManager.MouseButton)mouse))
                    mMouseInputEvents[(GamePadManager.MouseButton)mouse] += input_event;

                else
                    mMouseInputEvents.Add((GamePadManager.MouseButton)mouse, input_event);
            }

            #endregion
        }

        /// <summary>
        /// This method allows for the user of this method to define the control tips for the submenu, as well as any colour related tips
        /// </summary>
        /// <param name="words">A 2D array of the control words</param>
        /// <param name="colours">A 2D array of the possible colours the control tips should have</param>
        public void SetControls(string[][] words, Color[][] colours)
        {
            // Rows are copied, so later changes to the caller's arrays don't change the hints;
            // mColours needs at least as many rows as mControls or RenderControls throws.
            mControls = new string[words.Length][];
            for (int i = 0; i < mControls.Length; i++)
            {
                mControls[i] = new string[words[i].Length];
                words[i].CopyTo(mControls[i], 0);
            }

            mColours = new Color[colours.Length][];
            for (int i = 0; i < mColours.Length; i++)
            {
                mColours[i] = new Color[colours[i].Length];
                colours[i].CopyTo(mColours[i], 0);
            }

        }

        /// <summary>
        /// This method implements the render logic to handle the rendering of all the different help tips the player is able to see in the bottom right corner of the game
        /// </summary>
        /// <param name="renderer"></param>
        protected void RenderControls(SpriteBatch renderer)
        {
            SpriteFont font = GetControlsFont();

            // Lines stack upward from the bottom right corner, first line lowest, each
            // right-aligned to that corner.
            Vector2 position = new Vector2(Configuration.DefaultViewport.TitleSafeArea.Right, Configuration.DefaultViewport.TitleSafeArea.Bottom);
            for (int line = 0; line < mControls.Length; line++)
            {
                float height = 0;

                float length = 0;
                foreach (string text in mControls[line])
                {
                    Vector2 dimensions = font.MeasureString(text);

                    if (dimensions.Y > height)
                        height = dimensions.Y;

                    // Each phrase counts its own width plus one space, so a line of 3 phrases is
                    // right-shifted by three space widths.
                    length += dimensions.X + font.MeasureString(" ").X;
                }

                // Moves up by this line's tallest phrase before drawing, so lines never overlap
                // whatever their heights.
                position.Y -= height;
                DrawManager.DrawColouredWords(renderer, mControls[line], mColours[line], font, position - new Vector2(length, 0));
            }
        }

        #endregion
    }
}
