/*
 * Holds global game settings as static state: the title, a fixed 1280x720 default viewport,
 * split-screen viewports per player, a shared SalvagerRandom, the latest GameTime and the player
 * count. Load must run first. It creates the generator that GetRandomVector2 and Update use, and
 * it sets the default viewport that LoadMultiplayer copies and divides. Update is meant to run
 * every frame: it stores that frame's GameTime for global use and calls Reinitialise on the shared
 * generator.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.Miscellaneous;

namespace SpaceSalvagerBeta.Managers
{
    public static class Configuration
    {
        private static string mGameTitle = "Space Salvager";

        /// <summary>
        /// Default viewport, which will be used for single player, or what should be drawn to all players.
        /// </summary>
        private static Viewport mDefaultViewport;

        /// <summary>
        /// Viewports for multiplayer.
        /// </summary>
        private static Viewport[] mPlayerViewports;
        private static SalvagerRandom mRandom;

        public static Viewport DefaultViewport
        {
            get { return mDefaultViewport; }
        }

        public static Viewport[] PlayerViewports
        {
            get { return mPlayerViewports; }
        }

        public static SalvagerRandom Random
        {
            get { return Configuration.mRandom; }
        }

        /// <summary>
        /// Each component is the product of two values in [-0.5, 0.5), so it lies in (-0.25, 0.25]
        /// and clusters near zero. The doubling leaves the direction unchanged, and Normalize
        /// scales the result to unit length, so only the ratio of X to Y matters.
        /// </summary>
        public static Vector2 GetRandomVector2()
        {
            Vector2 newVec = Vector2.Zero;
            newVec.X = (float)((Random.NextDouble() - .5)*(Random.NextDouble() -.5));

            newVec.Y =(float)( (Random.NextDouble() - .5) * (Random.NextDouble() - .5));
            newVec *= 2;
            newVec.Normalize();
            return newVec;
        }


        /// <summary>
        /// Number of players currently in the gameplay.
        /// </summary>
        private static int mPlayers;
        /// <summary>
        /// Events to call whenever players have changed.
        /// </summary>
        private static EventHandler<EventArgs> mPlayersChange;

        /// <summary>
        /// This is set to provide global use of gameTime in controls and other things.
        /// </summary>
        private static GameTime mGameTime;

        /// <summary>
        /// The private setter raises PlayersChange on every assignment, including one that keeps
        /// the same value, with a fresh object as sender and empty EventArgs.
        /// </summary>
        public static int Players
        {
            get { return mPlayers; }
            private set
            {
                mPlayers = value;
                if (mPlayersChange != null)
                {
                    mPlayersChange(new Object(), new EventArgs());
                }
            }
        }
        public static string GameTitle { get { return mGameTitle; } }
        public static EventHandler<EventArgs> PlayersChange { get { return mPlayersChange; } set { mPlayersChange = value; } }

        public static GameTime GameTime { get { return mGameTime; } }

        /// <summary>
        /// Initialize any configurations for file or world information.
        /// </summary>
        public static void Load(Game game, GameTime gameTime)
        {
            GraphicsDevice graphicsDevice = game.GraphicsDevice;
            mGameTime = gameTime;

            //Start with 1 player.
            Players = 1;
            //Default full.
            mDefaultViewport = new Viewport(new Rectangle(0, 0, 1280, 720));
            mRandom = new SalvagerRandom("SpaceSalvager_RandomNumberGenerator");
            

        }

        /// <summary>
        /// Splits the default viewport into up to four screen regions. With the 1280x720 default
        /// and 4 players, viewports 0 and 1 are first halved to 360 high and 1 moves to Y 361. Then
        /// 0 and 1 are halved to 640 wide, 2 copies 1 (bottom-left), and 1 moves to X 641, Y 0
        /// (top-right). Finally 3 copies 2 with X 641 (bottom-right). With 3 players the
        /// bottom-right quarter stays unused, and players past the fourth keep the full default
        /// viewport.
        /// </summary>
        public static void LoadMultiplayer(int players)
        {
            Players = players;

            mPlayerViewports = new Viewport[Players];

            for (int i = 0; i < mPlayerViewports.Length; i++)
            {
                mPlayerViewports[i] = mDefaultViewport;
            }

            if (Players > 1)
            {
                mPlayerViewports[0].Height /= 2;
                mPlayerViewports[1].Height /= 2;
                mPlayerViewports[1].Y = mPlayerViewports[0].Height + 1;
            }

            if (Players > 2)
            {
                mPlayerViewports[0].Width /= 2;
                mPlayerViewports[1].Width /= 2;
                mPlayerViewports[2] = mPlayerViewports[1];

                mPlayerViewports[1].Y = 0;
                mPlayerViewports[1].X = mPlayerViewports[0].Width+1;

            }

            if (Players > 3)
            {
                mPlayerViewports[3] = mPlayerViewports[2];
                mPlayerViewports[3].X = mPlayerViewports[1].X;
            }
            //Small bug fix.
            for (int i = 0; i < mPlayerViewports.Length; i++)
            {
                // Pulls any viewport whose X or Y exceeds its own width or height back by the
                // difference, which removes the one-pixel gap. For example, X 641 becomes 640 and
                // Y 361 becomes 360, so regions meet edge to edge, while viewports at 0 are
                // untouched.
                int xDif = mPlayerViewports[i].X - mPlayerViewports[i].Width;
                int yDif = mPlayerViewports[i].Y - mPlayerViewports[i].Height;
                if (yDif > 0)
                {
                    mPlayerViewports[i].Y -= yDif;
                }
                if (xDif > 0)
                {
                    mPlayerViewports[i].X -= xDif;
                }
            }

        }
        public static void Dispose()
        {
            
        }
        public static void Update(GameTime gameTime)
        {
            mGameTime = gameTime;
            mRandom.Reinitialise();
        }
        public static void Draw(SpriteBatch spriteBatch)
        {

        }
    }
}
