/*
 * Tracks input from four gamepads, the keyboard and the mouse, keeping each frame's state beside
 * the previous frame's so callers can ask whether an input is held and whether it changed this
 * frame. Load allocates the per-player arrays and the Nuclex InputManager and must run before
 * Update or the gamepad queries. Update, called once per frame, first copies current states into
 * previous ones, then polls gamepads through the InputManager and the keyboard and mouse through
 * XNA, and counts down vibration timers. The Exclusive queries compare the two snapshots to find
 * press or release edges.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Nuclex.Input;
using Nuclex.Input.Devices;

namespace SpaceSalvagerBeta.Managers
{
    public static class GamePadManager
    {
        /// <summary>
        /// Selects which MouseState button field the mouse queries read; a value outside these five
        /// matches no case and yields false.
        /// </summary>
        public enum MouseButton
        {
            Left = 0,
            Middle = 1,
            Right = 2,
            XButton1 = 3,
            XButton2 = 4
        }
        /// <summary>
        /// Pad state with default sticks, triggers, buttons and d-pad, meaning no input;
        /// IsGamePadBlank compares each player's rebuilt state against it.
        /// </summary>
        private static GamePadState mBlankGamepad;

        public static GamePadState BlankGamepad
        {
            get { return GamePadManager.mBlankGamepad; }
        }

        private const int MaxPlayers = 4;
        /// <summary>
        /// Stick axis threshold for the thumbstick edge queries: an axis counts as pushed only
        /// beyond 0.5 in either direction.
        /// </summary>
        private const float DeadZone = .5f;
        /// <summary>
        /// Upper limit, in seconds, on a single vibration request.
        /// </summary>
        private const float MaxVibrateTime = 1;
        private static KeyboardState mKeyboardState;
        private static KeyboardState mPrevKeyboardState;
        private static MouseState mMouseState;
        private static MouseState mPrevMouseState;
        private static InputManager mInputManager;

        public static KeyboardState KeyboardState
        {
            get { return GamePadManager.mKeyboardState; }
            // A state assigned here becomes the previous state at the next Update and is then
            // replaced by a fresh poll, so it affects edge checks for one frame only.
            set { GamePadManager.mKeyboardState = value; }
        }
        public static KeyboardState PrevKeyboardState
        {
            get { return GamePadManager.mPrevKeyboardState; }
        }
        public static MouseState MouseState
        {
            get { return GamePadManager.mMouseState; }
        }
        public static MouseState PrevMouseState
        {
            get { return GamePadManager.mPrevMouseState; }
        }

        /// <summary>
        /// Current state per pad, indexed by the int value of PlayerIndex, with four entries; the
        /// property returns the array itself, so callers can alter the stored states.
        /// </summary>
        private static GamePadState[] mPlayer;
       
        public static GamePadState[] Player
        {
            get { return GamePadManager.mPlayer; }
        }

        /// <summary>
        /// Previous frame's state per pad, the baseline for the Exclusive button and stick queries.
        /// </summary>
        private static GamePadState[] mPrevPlayer;

        public static GamePadState[] PrevPlayer
        {
            get { return GamePadManager.mPrevPlayer; }
        }

        /// <summary>
        /// Seconds of vibration remaining per pad. Zero or less means no timed vibration is
        /// running, which is what lets VibrateController accept a new request.
        /// </summary>
        private static float[] mVibrationAlarms;
        

        
        public static float[] VibrationAlarms
        {
            get { return GamePadManager.mVibrationAlarms; }
        }

        /// <summary>
        /// This is exactly what it sounds like. Load structs.
        /// </summary>
        public static void Load()
        {
            mPrevPlayer = new GamePadState[MaxPlayers];
            mPlayer = new GamePadState[MaxPlayers];
            mVibrationAlarms = new float[MaxPlayers];
            mBlankGamepad = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());
            mInputManager = new InputManager();
        }
        /// <summary>
        /// This is where we track vibration time limits, and restricting them.
        /// </summary>
        /// <param name="gameTime"></param>
        public static void Update(GameTime gameTime)
        {
            // Elapsed seconds of this frame, used only for the vibration countdown.
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Must come before any polling: it saves last frame's states as previous, so after
            // this Update the Exclusive queries see the change between the two frames.
            ArchiveControls();

            //Update the input manager. This is where everything is calculated.
            mInputManager.Update();

            // Polls all four slots every frame, updating each Nuclex pad before its state is read
            // so the read reflects this frame.
            for (int i = 0; i < mPlayer.Length; i++)
            {
                //Get a game pad.
                IGamePad pad = mInputManager.GetGamePad((PlayerIndex)i);
                pad.Update();

                //Get the actual data and assign it.
                mPlayer[i] = mInputManager.GetGamePad((PlayerIndex)i).GetState();
            }
           
            // Each running timer loses the frame time, and the motors are switched off on the
            // frame it reaches zero or below. For example, a 0.8 second request at 1/60 second per
            // frame stops after about 48 frames. Timers already at zero are skipped, so the stop
            // call is made once.
            for (int i = 0; i < mVibrationAlarms.Length; i++)
            {
                if (mVibrationAlarms[i] > 0)
                {
                    mVibrationAlarms[i] -= time;

                    if (mVibrationAlarms[i] <= 0)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
                }

               
            }
            // Keyboard and mouse are read from XNA rather than the InputManager, after
            // ArchiveControls, so the previous snapshot holds last frame's values.
            mKeyboardState = Keyboard.GetState();
            mMouseState = Mouse.GetState();
        }
        /// <summary>
        /// Public, but calling it between Updates makes previous equal current, so every Exclusive
        /// query returns false until the next poll.
        /// </summary>
        public static void ArchiveControls()
        {
            for (int i = 0; i < mPlayer.Length; i++)
            {
                mPrevPlayer[i] = mPlayer[i];
            }
            mPrevKeyboardState = mKeyboardState;
            mPrevMouseState = mMouseState;
        }
        /// <summary>
        /// True only on the first frame a button is held: down now and up in the previous snapshot.
        /// Holding it on later frames gives false.
        /// </summary>
        public static bool IsButtonDownExclusive(Buttons button, PlayerIndex playerIndex)
        {
            
            if (mPlayer[(int)playerIndex].IsButtonDown(button) && mPrevPlayer[(int)playerIndex].IsButtonUp(button))
            {
                return true;
            }
          

            return false;
        }
       
        /// <summary>
        /// True if any listed button had its press edge this frame; an empty array gives false.
        /// </summary>
        public static bool IsButtonDownExclusive(Buttons[] button, PlayerIndex playerIndex)
        {
            foreach (Buttons b in button)
            {
                if (IsButtonDownExclusive(b, playerIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Level check with no edge: true while any listed button is held, false for an empty
        /// array.
        /// </summary>
        public static bool IsButtonDown(Buttons[] button, PlayerIndex playerIndex)
        {
            foreach (Buttons b in button)
            {
                if (Player[(int)playerIndex].IsButtonDown(b))
                {
                    return true;
                }

            }
            return false;
        }

        public static bool IsButtonDown(Buttons button, PlayerIndex playerIndex)
        {

            return IsButtonDown(new Buttons[] { button }, playerIndex);
        }
        /// <summary>
        /// Checks if a button was released since the last update cycle.
        /// </summary>
        /// <param name="button">Button to be queried.</param>
        /// <param name="playerIndex">Current player.</param>
        /// <returns></returns>
        public static bool IsButtonUpExclusive(Buttons button, PlayerIndex playerIndex)
        {
            if ( mPlayer[(int)playerIndex].IsButtonUp(button) && mPrevPlayer[(int)playerIndex].IsButtonDown(button))
            {
                return true;
            }
            

            return false;
        }
        /// <summary>
        /// True if any listed button was released this frame; an empty array gives false.
        /// </summary>
        public static bool IsButtonUpExclusive(Buttons[] button, PlayerIndex playerIndex)
        {
            foreach (Buttons b in button)
            {
                if (IsButtonUpExclusive(b, playerIndex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True on the frame the chosen stick's Y axis drops below -0.5 after being at or above it;
        /// left picks the left stick, otherwise the right. For example, previous -0.3 and current
        /// -0.7 give true. A following frame at -0.8 gives false because the previous value, -0.7,
        /// is already past the threshold.
        /// </summary>
        public static bool IsThumbStickDownDownExclusive(bool left, PlayerIndex playerIndex)
        {
            if (left)
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Left.Y < -DeadZone)
                {
                   
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Left.Y >= -DeadZone)
                    {

                        return true;
                    }
                }
            }
            else
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Right.Y < -DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Right.Y >= -DeadZone)
                    {

                        return true;
                    }
                }

            }

            return false;
        }
        /// <summary>
        /// Mirror of the downward check: true on the frame Y rises above 0.5 from at or below it.
        /// </summary>
        public static bool IsThumbStickUpDownExclusive(bool left, PlayerIndex playerIndex)
        {
            if (left)
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Left.Y > DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Left.Y <= DeadZone)
                    {

                        return true;
                    }
                }
            }
            else
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Right.Y > DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Right.Y <= DeadZone)
                    {

                        return true;
                    }
                }

            }

            return false;
        }
        /// <summary>
        /// Here left still selects the stick, not the direction: true on the frame X falls below
        /// -0.5 from at or above it.
        /// </summary>
        public static bool IsThumbStickLeftExclusive(bool left, PlayerIndex playerIndex)
        {
            if (left)
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Left.X < -DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Left.X >= -DeadZone)
                    {

                        return true;
                    }
                }
            }
            else
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Right.X < -DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Right.X >= -DeadZone)
                    {

                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// True on the frame the chosen stick's X rises above 0.5 from at or below it; left again
        /// selects the stick.
        /// </summary>
        public static bool IsThumbStickRightExclusive(bool left, PlayerIndex playerIndex)
        {
            if (left)
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Left.X > DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Left.X <=DeadZone )
                    {

                        return true;
                    }
                }
            }
            else
            {
                if (mPlayer[(int)playerIndex].ThumbSticks.Right.X >DeadZone)
                {
                    if (mPrevPlayer[(int)playerIndex].ThumbSticks.Right.X <= DeadZone)
                    {

                        return true;
                    }
                }

            }

            return false;
        }

       
        /// <summary>
        /// True when the player's pad shows no stick, trigger, button or d-pad input. The
        /// comparison is exact, so any nonzero stick or trigger value in the stored state makes the
        /// pad count as active.
        /// </summary>
        public static bool IsGamePadBlank(PlayerIndex playerIndex)
        {
           GamePadState state = mPlayer[(int)playerIndex];
           // Rebuilds the state from sticks, triggers, buttons and d-pad only, so fields outside
           // those four take no part in the comparison with the blank pad, built the same way.
           state = new GamePadState(state.ThumbSticks, state.Triggers, state.Buttons, state.DPad);
           if (state == mBlankGamepad)
            {
                return true;
                       
            }
           return false;
        
        }
        
        /// <summary>
        /// Starts vibration only when the pad's timer has run out, so a request made while one is
        /// running is ignored rather than extended or replaced. The duration is clamped to 0 to 1
        /// second: a 2.5 second request runs for 1 second before Update stops it.
        /// </summary>
        public static void VibrateController(PlayerIndex index, TimeSpan time, float left, float right)
        {
            if (mVibrationAlarms[(int)index] <= 0)
            {
                mVibrationAlarms[(int)index] = MathHelper.Clamp((float)time.TotalSeconds, 0, MaxVibrateTime);
                GamePad.SetVibration(index, left, right);

            }

        }

        /// <summary>
        /// True only on the frame the key goes down, compared against the keyboard state saved by
        /// ArchiveControls.
        /// </summary>
        public static bool IsKeyDownExclusive(Keys key)
        {
            if (mKeyboardState.IsKeyDown(key) && mPrevKeyboardState.IsKeyUp(key))
            {
                return true;
            }
            return false;
        }

        public static bool IsKeyDown(Keys key)
        {
            return (mKeyboardState.IsKeyDown(key));
        }

        /// <summary>
        /// True only on the frame the key is let go.
        /// </summary>
        public static bool IsKeyUpExclusive(Keys key)
        {
            if (mKeyboardState.IsKeyUp(key) && mPrevKeyboardState.IsKeyDown(key))
            {
                return true;
            }
            return false;
        }
        public static bool IsKeyUp(Keys key)
        {
            return mKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// Press edge for the chosen mouse button: pressed now and released in the previous
        /// snapshot.
        /// </summary>
        public static bool IsMouseDownExclusive(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    {
                        if (mMouseState.LeftButton == ButtonState.Pressed && mPrevMouseState.LeftButton == ButtonState.Released)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.Middle:
                    {
                        if (mMouseState.MiddleButton == ButtonState.Pressed && mPrevMouseState.MiddleButton == ButtonState.Released)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.Right:
                    {
                        if (mMouseState.RightButton == ButtonState.Pressed && mPrevMouseState.RightButton == ButtonState.Released)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.XButton1:
                    {
                        if (mMouseState.XButton1 == ButtonState.Pressed && mPrevMouseState.XButton1 == ButtonState.Released)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.XButton2:
                    {
                        if (mMouseState.XButton2 == ButtonState.Pressed && mPrevMouseState.XButton2 == ButtonState.Released)
                        {
                            return true;
                        }
                        break;
                    }

            }
            return false;
        }

        public static bool IsExclusiveKeyboardBlank()
        {
            // False only on the frame a key is pressed on a keyboard that was blank the frame
            // before.
            if (mKeyboardState.GetPressedKeys().Length <= 0 || mPrevKeyboardState.GetPressedKeys().Length > 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Level check: true while the chosen mouse button is pressed, whatever the previous frame
        /// held.
        /// </summary>
        public static bool IsMouseButtonDown(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    {
                        if (mMouseState.LeftButton == ButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.Middle:
                    {
                        if (mMouseState.MiddleButton == ButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.Right:
                    {
                        if (mMouseState.RightButton == ButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.XButton1:
                    {
                        if (mMouseState.XButton1 == ButtonState.Pressed )
                        {
                            return true;
                        }
                        break;
                    }
                case MouseButton.XButton2:
                    {
                        if (mMouseState.XButton2 == ButtonState.Pressed)
                        {
                            return true;
                        }
                        break;
                    }

            }
            return false;
        }

        /// <summary>
        /// Maps the mouse pixel position from the window's size onto another rectangle's size,
        /// using only widths and heights, not X or Y. For example, window 1280x720, target 640x360
        /// and mouse (300, 200) give ratios 0.234375 and about 0.278, scaled to (150, 100).
        /// Math.Round rounds halves to even, so 10.5 becomes 10.
        /// </summary>
        public static Point GetRelativeMousePosition(Rectangle window_bounds, Rectangle relative_bounds)
        {
            Vector2 relativePos = new Vector2(mMouseState.X, mMouseState.Y) / new Vector2(window_bounds.Width, window_bounds.Height);
            relativePos = relativePos * new Vector2(relative_bounds.Width, relative_bounds.Height);

            return new Point((int)Math.Round(relativePos.X), (int)Math.Round(relativePos.Y));
        }

        /// <summary>
        /// Turns the motors off on all four pads whatever their timers hold; the timers themselves
        /// keep their values.
        /// </summary>
        public static void Dispose()
        {
          
            for (int i = 0; i < MaxPlayers;i++)
            {
              GamePad.SetVibration((PlayerIndex)i, 0, 0);
            }
        }
    }
}
