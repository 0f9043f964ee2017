using System;
using System.Collections.Generic;
using System.Linq;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Controllers.AIControllers;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.Effects.Particles;

namespace SpaceSalvagerBeta.Components.Services
{
    class Loading : SalvagerComponent
    {
        SpriteBatch mSpriteBatch;
        TextObject mStatusText;
        bool mLoaded;
        EventHandler mLoadingComplete;
        List<Tuple<Vector2, Texture2D, Rectangle>> mTextures;
        public SalvagerGame Game
        {
            get
            {
                return (SalvagerGame)base.Game;
            }
        }

        public Loading(SalvagerGame game)
            : base(game)
        {
            // Configuration is loaded here so DefaultViewport is ready for the layout below.
            // BulkLoading loads it again on the worker thread.
            Configuration.Load(Game, new GameTime());
            mLoaded = false;
            mSpriteBatch = new SpriteBatch(game.GraphicsDevice);

            // This runs on the game thread once every component has been initialised. It sets
            // mLoaded last, so Update only accepts the skip input after the prompt text and its
            // fade are in place.
            mLoadingComplete += ((object a, EventArgs b) =>
                {
                    UpdateStatus("Press Enter or A Button to Skip");
                    FadeEffect effect = new FadeEffect(3f, mStatusText.RenderComponent);
                    mStatusText.RenderComponent.AttachEffect(effect);
                    mStatusText.RenderComponent.SetColour(Color.DarkGreen);
                    mLoaded = true;
                });

            // The Y factor of 1.45 before halving puts the status text at 72.5% of the screen
            // height, below the logo at 45%. On a 1280x720 viewport that is (640, 522).
            Vector2 centre = new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height * 1.45f) * 0.5f;

            SpriteFont font = Game.Content.Load<SpriteFont>("Fonts\\Spaceworm_Title_small");
            mStatusText = new TextObject(string.Empty, font, 1f, centre, null);
            mStatusText.RenderComponent.SetColour(DrawManager.SpaceSalvagerRed);
            mStatusText.RenderComponent.SetAlignment(SpaceSalvagerBeta.Objects.RenderObjects.Text.TextAlignment.Centre);
            Texture2D lTexture = Game.Content.Load<Texture2D>("FullTextures\\logo");
            mTextures = new List<Tuple<Vector2, Texture2D, Rectangle>>();
            mTextures.Add(new Tuple<Vector2, Texture2D, Rectangle>(new Vector2(Configuration.DefaultViewport.Width * 0.5f, Configuration.DefaultViewport.Height * 0.45f), lTexture, lTexture.Bounds));
        }

        public override void Initialize()
        {
            base.Initialize();
            // The heavy loading runs on a separate thread so that Update and Draw keep animating
            // the loading dots in the meantime.
            Game.SalvagerServices.BeginThread(this, BulkLoading);
        }

        public override void Update(GameTime gameTime)
        {
            if (mLoaded)
            {
                // All four gamepad slots are polled, so any connected pad can skip. The keyboard
                // is checked on every pass too.
                for (int i = 0; i < 4; i++)
                {
                    // If GamePadManager has not created its Player states, a default GamePadState
                    // is used, which has no buttons pressed.
                    GamePadState lCurrentState = (GamePadManager.Player != null ? GamePadManager.Player[i] : new GamePadState());
                    KeyboardState lKeyboardState = Keyboard.GetState();

                    if (lCurrentState.IsButtonDown(Buttons.A) || lKeyboardState.IsKeyDown(Keys.Enter))
                    {
                        // Remove the services and stop this...
                        Game.MyServices.ServicesState = MyServices.State.Ended;
                        // The skip key counts as already held, so the same press does not also
                        // join a player at the "Press Any Key or Button" prompt.
                        GamePadManager.KeyboardState = lKeyboardState;
                        // The component removes itself and returns at once, so nothing after this
                        // point touches disposed members.
                        Game.Components.Remove(this);
                        Dispose();
                        return;
                    }
                }
            }
            else
            {
                UpdateStatus("Loading...");
                mStatusText.RenderComponent.SetText("Loading" + DrawManager.GetLoadingDots());
            }
            mStatusText.Tick((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Game.GraphicsDevice.Clear(DrawManager.SpaceColour);
            // This second clear overwrites the first one, so the screen is always black behind the
            // logo.
            Game.GraphicsDevice.Clear(Color.Black);
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            
            Tuple<Vector2, Texture2D, Rectangle>[] rendering = mTextures.ToArray();
            foreach (Tuple<Vector2, Texture2D, Rectangle> data in rendering)
            {
                // Each texture is drawn centred on its stored position by moving it back by half
                // the source size.
                Vector2 halfSize = new Vector2(data.Item3.Width, data.Item3.Height) * 0.5f;
                mSpriteBatch.Draw(data.Item2, data.Item1 - halfSize, data.Item3, Color.White);
            }
             mStatusText.Render(mSpriteBatch);
            base.Draw(gameTime);
            mSpriteBatch.End();
        }

        private void BulkLoading()
        {
            mLoaded = false;
            TextureManager.Load(Game);
            FontManager.Load(Game);
            SoundManager.Load(Game);
            SoundManager.SetPiratesVisible(-1);
            Configuration.Load(Game, new GameTime());
            DataManager.Load(Game);
            GamePadManager.Load();
            PolygonCollision.InitialisePolygonStore(Game);

            MyServices services = new MyServices(Game);
            IGameComponent[] components = null;
            // The component list belongs to the game thread, which updates and draws from it, so
            // the services are added, their orders set and the list copied there while this thread
            // waits. The orders re-sort the game's update and draw lists once the services are in
            // them; their Update runs after components with a lower order.
            Game.SalvagerServices.QueueUIThread(this, delegate
            {
                Game.Components.Add(services);
                services.UpdateOrder = 2;
                services.DrawOrder = 1;
                components = Game.Components.ToArray();
            }).Wait();

            // This loop initialises every other component, including the services just added. A
            // failure in one component is logged and shown on screen, and the loop goes on to the
            // rest, so loading still completes.
            foreach (GameComponent component in components)
            {
                try
                {
                    if (component != this)
                    {
                        component.Initialize();
                    }
                }
                catch (Exception e)
                {
                    Game.Log(e.ToString());
                    UpdateStatus("Error in Components");
                }
            }
            // The completion handler is raised whether or not any component failed to initialise,
            // on the game thread, so Update cannot put the loading text back over the prompt.
            Game.SalvagerServices.QueueUIThread(this, delegate { mLoadingComplete.Invoke(this, null); });
        }

        protected override void Dispose(bool disposing)
        {
            // Resources are only released after loading has finished. Before that the loading
            // thread may still be using them.
            if (mLoaded)
            {
                if (disposing)
                {
                    mSpriteBatch.Dispose();
                    mStatusText.Dispose();
                    base.Dispose(disposing);
                }
            }
        }

        private void UpdateStatus(string text)
        {
            mStatusText.RenderComponent.SetText(text);
        }

        private void AddNewSector(SectorData data, int index)
        {
            Space.Space newsec = null;
            // Planetary sectors get their own Space subclass. Every other sector type uses the
            // base Space.
            if (data.Type == SectorData.SectorType.Planetary)
            {
                newsec = new Space.Planetary(Game, data);
            }
            else
            {
                newsec = new Space.Space(Game, data);
            }
            // New sectors are added hidden and inactive, and they draw before the higher DrawOrder
            // layers.
            newsec.DrawOrder = 0;
            newsec.Enabled = false;
            newsec.Visible = false;
            // Now add it
            Game.Components.Add(newsec);
        }
    }
}
