/*
 * Runs the session flow as a three-state machine around the static managers. Each Update first
 * ticks the configuration, gamepad and sound managers, then, in Running or Ended, polls for a join
 * that calls AddNewPlayer, which registers a LocalPlayer as its own game component and switches to
 * Running. RemovePlayer reverses this, returns the controller index to mEmptySlots and enters
 * Ended once nobody is left, where a fading join prompt is updated and drawn. Viewports are
 * recomputed from the player count after each join and after each removal that leaves players
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Managers;

using SpaceSalvagerBeta.Objects.Menus;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Utilities;


namespace SpaceSalvagerBeta.Components.Services
{
    public class MyServices : SalvagerComponent
    {
        /*
         * Service that serves as the root container for Player instances, as well as a handler for player addition/removal;
         * Holding this goes in a reverse order from normal games: instead of constructing on load of the Player component, it kicks off the loading procedure and SPAWNS new Player components
         */
        public enum State { Loading = 1, Running = 2, Ended = 4 };
        /// <summary>
        /// With a limit of one, the count check in CheckForNewPlayers passes only while no player
        /// exists.
        /// </summary>
        public static int MaxPlayers { get { return 1; } }
        /// <summary>
        /// Keyboard and mouse joins take index Four, the slot a fourth gamepad would use, and
        /// CheckForNewPlayers removes it from mEmptySlots.
        /// </summary>
        public static PlayerIndex KeyboardIndex { get { return PlayerIndex.Four; } }

        private Color mClearColour;
        private State mState;

        private List<PlayerIndex> mEmptySlots;
        private List<LocalPlayer> mPlayers;

        private TextObject mPressStart;
        private SpriteBatch mSpriteBatch;

        public Color ClearColour { get { return mClearColour; } set { mClearColour = value; } }
        public List<LocalPlayer> Players { get { return mPlayers; } }
        public State ServicesState { get { return mState; } set { mState = value; } }
        public new SalvagerGame Game { get { return base.Game; } }

        public MyServices(SalvagerGame game)
            : base(game)
        {
            mSpriteBatch = new SpriteBatch(game.GraphicsDevice);
            // Within this class nothing leaves Loading, since join polling is skipped there;
            // another caller must set ServicesState.
            mState = State.Loading;
            mClearColour = DrawManager.SpaceColour;
            mPlayers = new List<LocalPlayer>();
            mEmptySlots = new List<PlayerIndex>();

            //Loads empty controller slots.
            for (int i = 0; i < 4; i++)
                mEmptySlots.Add((PlayerIndex)i);
        }

        protected override void LoadContent()
        {
            //Loads the drawing objects for the player select screen.
            string text = "Press Any Key or Button";
            mPressStart = new TextObject(text, FontManager.GetFont("Arial_Title").Big, 1f, new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height) * 0.5f, null);
            mPressStart.RenderComponent.SetAlignment(SpaceSalvagerBeta.Objects.RenderObjects.Text.TextAlignment.Centre);
            mPressStart.RenderComponent.AttachEffect(new Objects.RenderObjects.Effects.FadeEffect(1f/3f, mPressStart.RenderComponent));
            // Fade starts at 0 and RemovePlayer resets it on each return to Ended, so the prompt's
            // fade effect restarts whenever the prompt reappears.
            mPressStart.RenderComponent.Fade = 0f;

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // The managers update before the state switch, so the join checks read this frame's
            // input.
            Configuration.Update(gameTime);
            GamePadManager.Update(gameTime);
            SoundManager.Update(gameTime);
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            switch (mState)
            {
                case State.Loading: break;
                case State.Running:
                    CheckForNewPlayers();
                    CheckDebugUtilities();
                    break;
                case State.Ended:
                    //Search for new players.
                    CheckForNewPlayers();
                    // The prompt is ticked and drawn only in Ended.
                    mPressStart.Tick(delta);

                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            switch (mState)
            {
                case State.Loading: break;
                case State.Running: break;
                case State.Ended:
                    mSpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                    mPressStart.Render(mSpriteBatch);
                    mSpriteBatch.End();
                    break;
                    
            }
        }

        public void RemovePlayer(LocalPlayer player)
        {
            mPlayers.Remove(player);
            Game.Components.Remove(player);
            if (player.ComponentOwner != null)
                player.ComponentOwner.RemoveCamera(player);

            // The Contains check keeps an index from being pooled twice if a player is removed
            // again.
            if(!mEmptySlots.Contains(player.PlayerIndex))
                mEmptySlots.Add(player.PlayerIndex);

            player.Dispose();

            // Example: removing one of three players reloads viewports for two, which are assigned
            // 0 and 1 in list order.
            if (mPlayers.Count <= 0)
            {
                mState = State.Ended;
                mPressStart.RenderComponent.Fade = 0f;
            }
            else
                ReloadPlayerViewports(); 
        }

        public void PlayerQuit(LocalPlayer player)
        {
            // A plain removal returns to the join prompt, but quitting as the last player closes
            // the game.
            RemovePlayer(player);


            if (mPlayers.Count <= 0)
                Game.Exit();
        }

        private void AddNewPlayer(PlayerIndex index)
        {
            // The viewport set is sized for the count including the newcomer, who starts with its
            // last viewport; ReloadPlayerViewports then reassigns every player.
            Configuration.LoadMultiplayer(mPlayers.Count + 1);
            LocalPlayer player = new LocalPlayer(index, Configuration.PlayerViewports[Configuration.PlayerViewports.Length - 1], Game, Configuration.GameTime);
            mPlayers.Add(player);
            mState = State.Running;
            Game.Components.Add(player);
            ReloadPlayerViewports();
        }

        private void ReloadPlayerViewports()
        {
            int playerCount = mPlayers.Count;
            Configuration.LoadMultiplayer(playerCount);

            // Players still queuing keep their current viewport.
            for (int i = 0; i < playerCount; i++)
                if (mPlayers[i].State != LocalPlayer.PlayerState.Queuing)
                    mPlayers[i].ChangeViewports(Configuration.PlayerViewports[i]);
        }

        private void CheckForNewPlayers()
        {
            //Check to see if we have a space available, and check that no player is loading.
            if (mPlayers.Count < MaxPlayers)
            {
                // Joining waits while any player is still loading, so joins can't overlap.
                foreach (LocalPlayer play in mPlayers)
                    if (play.IsLoading())
                        return;

                for (int i = 0; i < mEmptySlots.Count; i++)
                {
                    PlayerIndex index = mEmptySlots[i];
                    if (GamePadManager.IsButtonDownExclusive(Buttons.Start, index))
                    {
                        // Removing from the list during the loop is safe only because the method
                        // returns at once.
                        mEmptySlots.Remove(index);
                        AddNewPlayer(index);
                        return;
                    }
                    else if (mPlayers.Count <= 0 && GamePadManager.IsButtonDownExclusive(Buttons.Back, index))
                    {
                        // This is reached only from the empty join screen, where Back on a free
                        // pad closes the game.
                        Game.Exit();
                        return;
                    }
                }

                // Pads are checked first, so Start on a pad wins over keyboard input in the same
                // frame; any keyboard input or a left click joins on KeyboardIndex.
                if (!GamePadManager.IsExclusiveKeyboardBlank() || GamePadManager.IsMouseDownExclusive(GamePadManager.MouseButton.Left))
                {
                    AddNewPlayer(KeyboardIndex);
                    mEmptySlots.Remove(KeyboardIndex);
                }
            }
        }

        private void CheckDebugUtilities()
        {
            //This method checks for debugging utilities that will help us in development.
            if(GamePadManager.IsKeyDownExclusive(Microsoft.Xna.Framework.Input.Keys.PrintScreen))
            {
                SaveCurrentDisplay();
            }
        }

        /// <summary>
        /// Saves the back buffer as a PNG in the working directory, beside the log.
        /// </summary>
        private void SaveCurrentDisplay()
        {
            GraphicsDevice device = Game.GraphicsDevice;
            int width = device.PresentationParameters.BackBufferWidth;
            int height = device.PresentationParameters.BackBufferHeight;
            Color[] pixels = new Color[width * height];
            device.GetBackBufferData(pixels);
            // The millisecond timestamp keeps quick captures from overwriting each other, and the
            // using blocks release the texture and file even if saving throws.
            using (Texture2D screenshot = new Texture2D(device, width, height))
            using (System.IO.FileStream file = System.IO.File.Create("Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png"))
            {
                screenshot.SetData(pixels);
                screenshot.SaveAsPng(file, width, height);
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Players are disposed first, then the static managers shared across the game, so
            // disposing this component tears down that shared state.
            foreach (LocalPlayer player in mPlayers)
                player.Dispose();

            base.Dispose(disposing);
            Configuration.Dispose();
            DataManager.Dispose();
            FontManager.Dispose();
            GamePadManager.Dispose();
            SoundManager.Dispose();
            TextureManager.Dispose();
            mSpriteBatch.Dispose();
        }
    }
}
