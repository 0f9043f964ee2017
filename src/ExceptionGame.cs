/*
 * Shows a crash screen as a separate game after an unhandled exception. The screen starts with a
 * short apology and instructions; Y switches to the word-wrapped exception text, up and down
 * scroll it, and Back or Escape closes the game. The constructor keeps the raw message,
 * LoadContent wraps it once the font is available, Update reads four gamepads and the keyboard and
 * then keeps the scroll position in range, and Draw paints the current text on the space
 * background colour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta
{
    public class ExceptionGame : Game
    {
        /// <summary>
        /// Keyboard state from the previous pass of the input loop, used to catch key presses
        /// rather than held keys.
        /// </summary>
        private KeyboardState mKeyboard;
        private GraphicsDeviceManager mGraphicsDeviceManager;
        private SpriteBatch mSpriteBatch;
        private SpriteFont mFont;
        private string mErrorMessage;
        private string mPlayerMessage;
        private string mDisplayMessage;
        /// <summary>
        /// Previous state for each of the four pads, indexed by PlayerIndex, used to detect a fresh
        /// button press.
        /// </summary>
        private GamePadState[] mGamePad = new GamePadState[4];
        /// <summary>
        /// Top-left corner where the text is drawn; only its Y changes when scrolling.
        /// </summary>
        private Vector2 mPosition;

        public ExceptionGame(string message)
        {
            mGraphicsDeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            mErrorMessage = message;
            mPlayerMessage = "Due to an unhandled exception this game has crashed.\n" +
                "We apologise for any inconvenience this may cause.\n\n" +
                "Press Y to see the exception.\n" +
                "Press Back or Escape to exit.";
            mDisplayMessage = mPlayerMessage;
        }

        protected override void Initialize()
        {
            base.Initialize();

            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            // The back buffer is resized after base initialisation. The text position is then read
            // from the title safe area of the resized viewport.
            mGraphicsDeviceManager.PreferredBackBufferWidth = 1280;
            mGraphicsDeviceManager.PreferredBackBufferHeight = 720;
            mGraphicsDeviceManager.ApplyChanges();

            mPosition = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left, GraphicsDevice.Viewport.TitleSafeArea.Top);
        }

        protected override void LoadContent()
        {
            base.LoadContent();

            // The font has to be loaded before wrapping, because line widths are measured with it.
            mFont = Content.Load<SpriteFont>("Fonts//Arial_Standard_big");

            //Word wrap the error message. Nasty code, but it'll do for nao
            string[] words = mErrorMessage.Split(' ');
            string buffer = string.Empty;
            mErrorMessage = string.Empty;
            // Words are added to a buffer until the measured width would pass the title safe
            // width; the buffer is then flushed as a new line. Each flush adds a leading newline,
            // so the wrapped text starts with an empty line. A single word wider than the area
            // still gets a line to itself.
            foreach (string word in words)
            {
                // The buffer starts empty, so the first measured text begins with a space.
                Vector2 size = mFont.MeasureString(buffer + ' ' + word);
                if (size.X > GraphicsDevice.Viewport.TitleSafeArea.Width)
                {
                    mErrorMessage += '\n' + buffer;
                    buffer = word;
                }
                else
                {
                    buffer += ' ' + word;
                }
            }
            if (buffer.Length > 0)
            {
                mErrorMessage += '\n' + buffer;
                buffer = string.Empty;
            }
            // These lines are added after wrapping, so they are not wrapped.
            mErrorMessage += '\n' + "Press Back on Controller 1 to exit";
            mErrorMessage += '\n' + "Please take a picture and e-mail to:\n" +
                "crash-reports@studio.example";
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < 4; i++)
            {
                GamePadState gamepadState = GamePad.GetState((PlayerIndex)i);
                // The keyboard is read once for each pad pass and saved at the end of that pass.
                // Its press tests can only succeed on the first pass, so a key press is handled
                // once, not four times.
                KeyboardState keyboardState = Keyboard.GetState();

                // A press counts only when the button or key is down now and was up in the saved
                // state, so holding Back or Escape does nothing extra after the first frame.
                if ((gamepadState.IsButtonDown(Buttons.Back) && mGamePad[i].IsButtonUp(Buttons.Back)) ||
                    (keyboardState.IsKeyDown(Keys.Escape) && mKeyboard.IsKeyUp(Keys.Escape)))
                {
                    this.Exit();
                }
                else if ((gamepadState.IsButtonDown(Buttons.Y) && mGamePad[i].IsButtonUp(Buttons.Y)) ||
                    (keyboardState.IsKeyDown(Keys.Y) && mKeyboard.IsKeyUp(Keys.Y)))
                {
                    // Toggles between the two messages and scrolls back to the top, because the
                    // two texts differ in height.
                    mDisplayMessage = mDisplayMessage == mErrorMessage ? mPlayerMessage : mErrorMessage;
                    mPosition = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.Left, GraphicsDevice.Viewport.TitleSafeArea.Top);
                }
                else if (gamepadState.IsButtonDown(Buttons.DPadUp) ||
                    (i == 0 && keyboardState.IsKeyDown(Keys.Up)))
                {
                    // Scrolls at 10 units per second. Pads scroll on any index, but the arrow keys
                    // only act on the first pass.
                    mPosition.Y -= 10.0f * delta;
                }
                else if (gamepadState.IsButtonDown(Buttons.DPadDown) ||
                    (i == 0 && keyboardState.IsKeyDown(Keys.Down)))
                {
                    mPosition.Y += 10.0f * delta;
                }

                mGamePad[i] = gamepadState;
                mKeyboard = keyboardState;
            }

            // The position is then kept in range. If the text's bottom is above the safe bottom,
            // the text is moved down to meet it; if its top is then below the safe top, it snaps
            // to the top. Text shorter than the safe area therefore ends pinned to the top.
            Rectangle bounds = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle stringBounds = new Rectangle((int)Math.Floor(mPosition.X), (int)Math.Floor(mPosition.Y), (int)Math.Ceiling(mFont.MeasureString(mDisplayMessage).X), (int)Math.Ceiling(mFont.MeasureString(mDisplayMessage).Y));
            if (stringBounds.Bottom < bounds.Bottom)
            {
                mPosition.Y = bounds.Bottom - stringBounds.Height;
                stringBounds.Y = (int)Math.Floor(mPosition.Y);
            }
            if (stringBounds.Top > bounds.Top)
            {
                mPosition.Y = bounds.Top;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            //Clear the background
            GraphicsDevice.Clear(DrawManager.SpaceColour);

            mSpriteBatch.Begin();
            mSpriteBatch.DrawString(mFont, mDisplayMessage, mPosition, DrawManager.SpaceSalvagerRed);
            mSpriteBatch.End();

        }
    }
}
