/*
 * Guides one local player through choosing a storage device, previewing three save slots as
 * rendered cards, and then loading or saving the chosen slot. Update drives a state machine that
 * normally runs SigningIn, FindingDevice, OpeningContainer, WaitingOnUser, OpeningContainer and
 * then Loaded. Storage callbacks and a queued UI operation also move the state, and Update and
 * OnSignedIn hold mLock while they do. The constructor swaps this loader into the component list
 * in place of the player component, and Loaded reverses that swap, hands the data to the callback
 * and makes sure the collision and mission managers exist. Draw shows a message screen during the
 * transitional states, and while waiting on the user it shows the menu image that RenderMenu
 * painted during Update, plus a mouse cursor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using SpaceSalvagerBeta.Components;
using static SpaceSalvagerBeta.Components.Services.SalvagerServices;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.RenderObjects;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SpaceSalvagerBeta.Objects
{
    public class PlayerLoader : SalvagerComponent
    {
        /// <summary>
        /// Enum detailing player loader's states.
        /// </summary>
        enum LoaderState { SigningIn, FindingDevice, WaitingOnUser, OpeningContainer, Loaded }

        /// <summary>
        /// Enum indicating whether we're loading or saving a profile.
        /// </summary>
        public enum Mode { Load, Save }

        /// <summary>
        /// Number of save slots. It sizes mSaveFiles, bounds the slot loop in SetUpSaveFiles and
        /// sets the wrap-around point for slot selection.
        /// </summary>
        public const int MaxFiles = 3;
        /// <summary>
        /// Current step of the loader. Update and Draw read it each frame, and the storage
        /// callbacks and the queued slot scan also write it.
        /// </summary>
        LoaderState mState;
        Mode mMode;
        /// <summary>
        /// Storage device picked through the selector. It stays null until a selector callback
        /// supplies one, and it is reused while it remains connected.
        /// </summary>
        StorageDevice mDevice;
        /// <summary>
        /// Starts as the player's current data. In Load mode it is replaced by the chosen slot's
        /// contents or by a fresh profile; in Save mode it is what gets written out.
        /// </summary>
        PlayerData mData;
        LocalPlayer mLocalPlayer;
        Gamer mGamer;
        /// <summary>
        /// Held for the whole of each Update and OnSignedIn, so a state change there is not
        /// interleaved with the frame's state handling.
        /// </summary>
        ThreadLock mLock;
        /// <summary>
        /// Invoked once from Loaded with mData; a null handler is skipped.
        /// </summary>
        EventHandler<PlayerData> mOnLoaded;
        
        SpriteBatch mSpriteBatch;
        /// <summary>
        /// One card texture per slot, filled by SetUpSaveFiles. A null entry is skipped when
        /// drawing and hit-testing.
        /// </summary>
        Texture2D[] mSaveFiles;
        /// <summary>
        /// Off-screen menu image at the default viewport size. RenderMenu creates it on first use
        /// and redraws it each update, and Draw stretches it onto the player's viewport.
        /// </summary>
        RenderTarget2D mTarget;
        /// <summary>
        /// Selected slot index, kept within 0 to MaxFiles - 1 by the wrap-around in WaitingOnUser
        /// and by the mouse hit test.
        /// </summary>
        int mActiveSaveFile;
        /// <summary>
        /// Status word shown on the message screen, followed by animated dots.
        /// </summary>
        string mPlayerMessage;
        Text mTitle, mCommand;

        PlayerIndex mIndex { get { return mLocalPlayer.PlayerIndex; } }
        public Gamer Gamer { get { return mGamer; } }
        /// <summary>
        /// Hides the base property so callers get the game already cast to SalvagerGame.
        /// </summary>
        public new SalvagerGame Game { get { return (SalvagerGame)base.Game; } }

        /// <summary>
        /// Takes the player's existing data as the starting mData, so Save mode writes that data
        /// and Load mode falls back to it if no slot is read.
        /// </summary>
        public PlayerLoader(SalvagerGame game, LocalPlayer player, Mode mode, EventHandler<PlayerData> onLoaded) : base(game)
        {
            mLocalPlayer = player;
            mState = LoaderState.SigningIn;
            // The maximum draw order makes the loader draw after every other drawable component.
            DrawOrder = int.MaxValue;
            mLock = new ThreadLock();
            mLock.Initialise(this);

            mData = player.Player;
            mMode = mode;
            mOnLoaded = onLoaded;
            mActiveSaveFile = 0;

            // Removing the player component stops it updating and drawing while the loader runs;
            // Loaded adds it back.
            game.Components.Add(this);
            game.Components.Remove(player);
        }

        public override void Initialize()
        {
            base.Initialize();
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            mSaveFiles = new Texture2D[MaxFiles];

            // Stays empty if mMode is neither Load nor Save.
            string labelSaveOrLoad = string.Empty;
            switch (mMode)
            {
                case Mode.Load:
                    labelSaveOrLoad = "Press Y or Enter to Load";
                    break;
                case Mode.Save:
                    labelSaveOrLoad = "Press Y or Enter to Save";
                    break;
            }

            // A placeholder owner at the origin, so the texts' offsets act as absolute menu
            // positions. RenderMenu adds Owner.Position when it places the cards.
            DrawableObject entityMock = new DrawableObject(Vector2.Zero, this);
            mTitle = new Text(FontManager.GetFont("Spaceworm_Title").Big, "Select Profile", entityMock, 1);
            mTitle.Offset = new Vector2(Configuration.DefaultViewport.TitleSafeArea.Left, Configuration.DefaultViewport.TitleSafeArea.Top);
            mTitle.Depth = 0;

            mCommand = new Text(FontManager.GetFont("Spaceworm_Title").Small, labelSaveOrLoad, entityMock, 1);
            // Subtracting the text's own size anchors its bottom-right corner to the bottom-right
            // of the title-safe area.
            mCommand.Offset = new Vector2(Configuration.DefaultViewport.TitleSafeArea.Right - mCommand.GetBounds().Width, Configuration.DefaultViewport.TitleSafeArea.Bottom - mCommand.GetBounds().Height);
            mCommand.Depth = 0;
        }

        public override void Update(GameTime gameTime)
        {
            try
            {
                // Taken before the state switch and released in the finally block, so an exception
                // in a state handler cannot leave the lock held.
                mLock.Lock();
                base.Update(gameTime);

                // OpeningContainer has no case, so the loader idles in that state until a storage
                // callback moves it on.
                switch(mState)
                {
                    case LoaderState.SigningIn:
                        SigningIn();
                        break;
                    case LoaderState.FindingDevice:
                        FindingDevice();
                        break;
                    case LoaderState.WaitingOnUser:
                        WaitingOnUser();
                        // The menu image is rebuilt during Update, and Draw only copies the
                        // finished target.
                        RenderMenu();
                        break;
                    case LoaderState.Loaded:
                        Loaded();
                        break;
                }
            }
            finally
            {
                mLock.Unlock();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            string label;
            SpriteFont mainFont;
            Vector2 position;

            switch (mState)
            {
                case LoaderState.SigningIn:
                case LoaderState.FindingDevice:
                case LoaderState.OpeningContainer:
                case LoaderState.Loaded:
                    label = mPlayerMessage;
                    mainFont = FontManager.GetFont("Spaceworm_Title").Big;

                    // The label is measured with three dots appended, so its centred position does
                    // not depend on how many dots the animation currently shows.
                    position = (new Vector2(mLocalPlayer.Viewport.Width, mLocalPlayer.Viewport.Height) - mainFont.MeasureString(label + "...")) * 0.5f;

                    GraphicsDevice.Viewport = mLocalPlayer.Viewport;
                    mSpriteBatch.Begin();

                    Rectangle blankSource = Rectangle.Empty;
                    // Covers the whole player viewport in black before the status text is drawn.
                    mSpriteBatch.Draw(TextureManager.GetSpriteData("Blank", out blankSource, out blankSource), new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), blankSource, Color.Black);

                    mSpriteBatch.DrawString(mainFont, label + DrawManager.GetLoadingDots(), position, Color.White);

                    mSpriteBatch.End();
                    break;
                case LoaderState.WaitingOnUser:
                    Viewport drawPort = mLocalPlayer.Viewport;
                    // With two players the menu is squeezed into half the width and centred. For
                    // example, a 1280-wide viewport becomes 640 wide with X moved 320 to the
                    // right.
                    if(Configuration.Players == 2)
                    {
                        drawPort.Width /= 2;
                        drawPort.X += drawPort.Width / 2;
                    }
                    // The target is null until RenderMenu has run once, so on the first
                    // WaitingOnUser frame only the cursor is drawn.
                    if (mTarget != null)
                    {
                        GraphicsDevice.Viewport = drawPort;
                        mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
               
                        mSpriteBatch.Draw(mTarget, new Rectangle(0, 0, drawPort.Width, drawPort.Height), Color.White);

                        mSpriteBatch.End();
                    }

                    //Draw mouse.
                    mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

                    Rectangle rect = Rectangle.Empty;
                    Rectangle rect2 = Rectangle.Empty;
                    Texture2D mouse = TextureManager.GetSpriteData("mouse_0", out rect, out rect2);
                    // The cursor's source width is taken from the second rectangle returned by
                    // GetSpriteData.
                    rect.Width = rect2.Width;
                    Point mousePosition;
                    // Maps the mouse from back-buffer coordinates into the player's viewport
                    // before the cursor is drawn there.
                    mousePosition = GamePadManager.GetRelativeMousePosition(new Rectangle(0, 0, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferWidth, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferHeight), mLocalPlayer.Viewport.Bounds);
                    mSpriteBatch.Draw(
                        mouse,
                        new Vector2(
                            mousePosition.X,
                            mousePosition.Y
                            ),
                        rect,
                        Color.White,
                        0,
                        Vector2.Zero,
                        Vector2.One, SpriteEffects.None, 1.0f);
                    mSpriteBatch.End();
                    break;
            }
        }

        /// <summary>
        /// Paints the starfield, title, command hint and slot cards into mTarget at the default
        /// viewport size. Update calls it only in WaitingOnUser.
        /// </summary>
        private void RenderMenu()
        {
            if (mTarget == null)
            {
                mTarget = new RenderTarget2D(GraphicsDevice, Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height);
            }

            try
            {
                // The graphics lock is held while the render target is bound. The finally block
                // always rebinds the back buffer before releasing the lock.
                SalvagerGame.GraphicsLock.Lock();
                GraphicsDevice.SetRenderTarget(mTarget);
                GraphicsDevice.Viewport = Configuration.DefaultViewport;
                GraphicsDevice.Clear(Color.Black);

                mSpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend,
                    SamplerState.AnisotropicClamp, null, null, null, Matrix.Identity);

                Rectangle rect1 = Rectangle.Empty;
                Texture2D starfield = TextureManager.GetSpriteData("starfield", out rect1, out rect1);
                mSpriteBatch.Draw(starfield, Configuration.DefaultViewport.Bounds, rect1, Color.White);

                switch (mState)
                {
                    case LoaderState.WaitingOnUser:

                        mTitle.Render(mSpriteBatch);

                        mCommand.Render(mSpriteBatch);


                        // Cards start directly below the title, at the left edge of the title-safe
                        // area.
                        Vector2 offset = mTitle.Offset + mTitle.Owner.Position;
                        offset.Y += mTitle.GetBounds().Height;
                        offset.X = Configuration.DefaultViewport.TitleSafeArea.Left;

                        for (int i = 0; i < mSaveFiles.Length; i++)
                        {
                            if (mSaveFiles[i] != null)
                            {
                                // The active card is drawn 1.1 times larger, scaled about its
                                // centre. Its centre is clamped so the enlarged card stays inside
                                // the safe area horizontally; for a 400-wide card the scaled
                                // half-width is 220, so the centre is kept at least 220 from each
                                // safe edge.
                                if (i == mActiveSaveFile)
                                {
                                    Vector2 origin = new Vector2(mSaveFiles[i].Width, mSaveFiles[i].Height) * 0.5f;
                                    float size = 1.1f;
                                    Vector2 trueOffset = offset + origin;

                                    if (trueOffset.X - origin.X * size < GraphicsDevice.Viewport.TitleSafeArea.Left)
                                    {
                                        trueOffset.X = GraphicsDevice.Viewport.TitleSafeArea.Left + origin.X * size;
                                    }
                                    else if (trueOffset.X + origin.X * size > GraphicsDevice.Viewport.TitleSafeArea.Right)
                                    {
                                        trueOffset.X = GraphicsDevice.Viewport.TitleSafeArea.Right - origin.X * size;
                                    }

                                    // With FrontToBack sorting, depth 1 draws the active card
                                    // above the dimmed cards at 0.9.
                                    mSpriteBatch.Draw(mSaveFiles[i], trueOffset, null, Color.White, 0, origin, size, SpriteEffects.None, 1f);
                                }
                                else
                                {
                                    mSpriteBatch.Draw(mSaveFiles[i], offset, null, Color.DimGray, 0, Vector2.Zero, 1, SpriteEffects.None, 0.9f);
                                }
                                // Cards advance by their unscaled width, so they sit edge to edge
                                // whichever card is enlarged.
                                offset.X += mSaveFiles[i].Width;
                            }
                        }

                        break;
                }
                mSpriteBatch.End();
            }
            finally
            {
                GraphicsDevice.SetRenderTarget(null);
                SalvagerGame.GraphicsLock.Unlock();
            }
        }

        /// <summary>
        /// Accepts only a signed-in gamer whose index matches this player, and then moves on to
        /// device selection. If no gamer matches and the Guide is not open, the loader goes
        /// straight to Loaded.
        /// </summary>
        private void OnSignedIn(object sender, SignedInEventArgs args)
        {
            try
            {
                mLock.Lock();
                if (args.Gamer != null && args.Gamer.PlayerIndex == mIndex)
                {
                    mGamer = args.Gamer;
                    mState = LoaderState.FindingDevice;
                }
                else if (!Guide.IsVisible)
                {
                    mState = LoaderState.Loaded;
                }
            }
            finally
            {
                mLock.Unlock();
            }
        }

        /// <summary>
        /// A null result ends the loader. Otherwise mDevice takes whatever EndShowSelector returns,
        /// and the caller checks it for null.
        /// </summary>
        private void DeviceFound(IAsyncResult result)
        {
            if (result != null)
            {
                mDevice = StorageDevice.EndShowSelector(result);
            }
            else
            {
                mState = LoaderState.Loaded;
            }
        }

        /// <summary>
        /// Reads one slot from an open container. It returns null when the device is disconnected,
        /// the container is null, either file is missing, parsing fails or an exception is caught
        /// and logged. A disconnected device also sends the state back to FindingDevice.
        /// </summary>
        private PlayerData BeginLoad(StorageContainer container, int index)
        {
            mPlayerMessage = "Loading";
            Stream ships = null;
            Stream profile = null;
            string filepath = GetShipDataFilepath(index);
            string playerpath = GetProfileFilepath(index);
            PlayerData data = null;

            try
            {
                if (mDevice.IsConnected)
                {
                    if (container != null)
                    {
                        // If either file is missing, both streams stay null and Load returns null
                        // for them.
                        if (container.FileExists(filepath) && container.FileExists(playerpath))
                        {
                            ships = container.OpenFile(filepath, FileMode.Open);
                            profile = container.OpenFile(playerpath, FileMode.Open);
                        }
                        // The inner finally closes both streams even if Load throws; the outer
                        // catch then logs the exception.
                        try
                        {
                            data = Load(ships, profile);
                        }
                        finally
                        {
                            if (ships != null)
                            {
                                ships.Close();
                            }
                            if (profile != null)
                            {
                                profile.Close();
                            }
                        }
                    }
                }
                else
                {
                    mState = LoaderState.FindingDevice;
                }
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
            }
            return data;
        }

        /// <summary>
        /// Open-container callback for Save mode. It writes both files of the active slot with
        /// FileMode.Create, so existing files are replaced. A null result or a disconnected device
        /// is raised as an exception and logged.
        /// </summary>
        private void BeginSave(IAsyncResult result)
        {
            mPlayerMessage = "Saving";
            Stream ships = null;
            Stream profile = null;
            string filepath = GetShipDataFilepath(mActiveSaveFile);
            string playerpath = GetProfileFilepath(mActiveSaveFile);
            try
            {
                if (mDevice.IsConnected)
                {
                    if (result != null)
                    {
                        StorageContainer container = mDevice.EndOpenContainer(result);
                        ships = container.OpenFile(filepath, FileMode.Create);
                        profile = container.OpenFile(playerpath, FileMode.Create);
                        try
                        {
                            Save(ships, profile);
                        }
                        finally
                        {
                            if (ships != null)
                            {
                                ships.Close();
                            }
                            if (profile != null)
                            {
                                profile.Close();
                            }
                        }
                        container.Dispose();
                        // Returning to FindingDevice reuses the connected device, rescans the
                        // slots and reopens the menu with refreshed cards.
                        mState = LoaderState.FindingDevice;
                    }
                    else
                        throw new Exception("StorageDevice result is null!");
                }
                else
                    throw new Exception("StorageDevice no longer connected!");
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
                // On failure the loader also returns to device selection rather than closing.
                mState = LoaderState.FindingDevice;
            }
        }

        /// <summary>
        /// Moves straight on without a sign-in prompt, clearing any gamer so the next frame starts
        /// device selection.
        /// </summary>
        private void SigningIn()
        {
            mPlayerMessage = "Loading";
            mGamer = null;
            mState = LoaderState.FindingDevice;
        }

        /// <summary>
        /// Finishes the loader and puts the player component back. In Load mode the player receives
        /// a clone of mData with its back-reference set; Save mode leaves the player's data
        /// untouched.
        /// </summary>
        private void Loaded()
        {
            mPlayerMessage = "Loaded";
            // Disabling and removing the loader stops any further Update or Draw calls on it.
            Enabled = false;
            Visible = false;
            Game.Components.Remove(this);
            // The player is re-added only if it is missing, so it is never listed twice.
            if (!Game.Components.Contains(mLocalPlayer))
            {
                Game.Components.Add(mLocalPlayer);
            }
            switch (mMode)
            {
                case Mode.Load:
                    mLocalPlayer.Player = mData.Clone();
                    mLocalPlayer.Player.Player = mLocalPlayer;
                    break;
                case Mode.Save:
                    break;
            }

            // Creates the collision and mission managers only if the game does not already have
            // them.
            if (Game.CollisionManager == null)
            {
                Game.Components.Add(new CollisionManager(Game));
            }
            if (Game.MissionManager == null)
            {
                Game.Components.Add(new MissionManager(Game));
            }

            if (mOnLoaded != null)
            {
                // The callback receives mData itself, not the clone given to the player.
                mOnLoaded(this, mData);
            }
        }

        /// <summary>
        /// Handles slot navigation, cancel, mouse hover or click, and confirm. A confirm starts an
        /// asynchronous container open.
        /// </summary>
        private void WaitingOnUser()
        {
            mPlayerMessage = "Waiting";
            // Selection wraps at both ends: from slot 2, Right gives 3 and then 0; from slot 0,
            // Left gives -1 and then 2.
            if (GamePadManager.IsButtonDownExclusive(Buttons.DPadRight, mIndex) || GamePadManager.IsKeyDownExclusive(Keys.Right))
            {
                mActiveSaveFile++;
                mActiveSaveFile = mActiveSaveFile >= MaxFiles ? 0 : mActiveSaveFile;
            }
            else if (GamePadManager.IsButtonDownExclusive(Buttons.DPadLeft, mIndex) || GamePadManager.IsKeyDownExclusive(Keys.Left))
            {
                mActiveSaveFile--;
                mActiveSaveFile = mActiveSaveFile < 0 ? MaxFiles - 1 : mActiveSaveFile;
            }
            else if (mMode == Mode.Save)
            {
                if(GamePadManager.IsButtonDownExclusive(new Buttons[]{ Buttons.Back, Buttons.B}, mIndex) || GamePadManager.IsKeyDownExclusive(Keys.Escape))
                {
                    mState = LoaderState.Loaded;
                }
            }

            bool advance = false;
            // Hit-tests the mouse against card-sized rectangles laid out from the title's
            // bottom-left. All cards are taken to be the size of card 0, and the mouse is mapped
            // from the current viewport to default-viewport coordinates.
            if (mSaveFiles != null && mSaveFiles.Length > 0)
            {
                Rectangle spos = mTitle.GetBounds();
                Rectangle bounds = new Rectangle(spos.Left, mTitle.GetBounds().Bottom, mSaveFiles[0].Width, mSaveFiles[0].Height);
                for (int i = 0; i < mSaveFiles.Length; i++)
                {
                    if (bounds.Contains(GamePadManager.GetRelativeMousePosition(
                        GraphicsDevice.Viewport.Bounds,
                        Configuration.DefaultViewport.Bounds)))
                    {
                        // Hovering over a card selects it; a left click on that card also confirms
                        // it.
                        mActiveSaveFile = i;

                        if (GamePadManager.IsMouseDownExclusive(GamePadManager.MouseButton.Left))
                        {
                            advance = true;
                        }
                        break;
                    }

                    bounds.X += mSaveFiles[i].Width;
                }
            }

            // Enter or Y works whether or not the mouse is over a card. Only a left click on a card
            // advances through the mouse path.
            if (!advance)
            {
                advance = GamePadManager.IsKeyDownExclusive(Keys.Enter) || GamePadManager.IsButtonDownExclusive(Buttons.Y, mIndex);
            }

            if (advance)
            {
                // OpeningContainer has no Update handler, so input stops until the container
                // callback changes the state.
                mState = LoaderState.OpeningContainer;
                switch (mMode)
                {
                    case Mode.Save:
                        mDevice.BeginOpenContainer("Profiles", BeginSave, "Saving");
                        break;
                    case Mode.Load:
                        // If the slot is empty or unreadable the player starts a fresh profile. If
                        // the result is null, mData keeps the player's existing data. Either way
                        // the loader then finishes.
                        mDevice.BeginOpenContainer("Profiles", result =>
                            {
                                if (result != null)
                                {
                                    StorageContainer container = mDevice.EndOpenContainer(result);
                                    PlayerData data = BeginLoad(container, mActiveSaveFile);
                                    container.Dispose();
                                    if (data != null)
                                    {
                                        mData = data;
                                    }
                                    else
                                    {
                                        mData = new PlayerData(mLocalPlayer);
                                    }
                                }
                                mState = LoaderState.Loaded;
                            }, "Loading");
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses or reuses a storage device and then starts the slot scan. The state is set to
        /// OpeningContainer first, so Update idles until the scan completes.
        /// </summary>
        private void FindingDevice()
        {
            // In trial mode loading skips storage entirely, and the player keeps the data it
            // already had.
            if (Game.IsTrialMode() && mMode == Mode.Load)
            {
                mState = LoaderState.Loaded;
            }
            else if (mDevice == null || !mDevice.IsConnected)
            {
                mPlayerMessage = "Loading";
                mState = LoaderState.OpeningContainer;
                // The selector callback scans the slots if a device was chosen; otherwise it ends
                // the loader.
                StorageDevice.BeginShowSelector(mIndex, result =>
                    {
                        DeviceFound(result);
                        if (mDevice != null)
                        {
                            SetUpSaveFiles();
                        }
                        else
                        {
                            mState = LoaderState.Loaded;
                        }
                    }, "Finding device");
            }
            else
            {
                mState = LoaderState.OpeningContainer;
                SetUpSaveFiles();
            }
        }

        /// <summary>
        /// Both streams are required. Profile data is parsed before ships, and a false result from
        /// either parse returns null.
        /// </summary>
        private PlayerData Load(Stream ships, Stream data)
        {
            PlayerData player = new PlayerData(null);
            if (data == null || ships == null || !player.LoadPlayerData(data) || !player.LoadShips(ships))
            {
                return null;
            }
            return player;
        }

        /// <summary>
        /// Writes the profile, then the ships, then the settings, which goes through a call that
        /// takes no stream.
        /// </summary>
        private void Save(Stream ships, Stream data)
        {
            mData.SavePlayerData(data);
            mData.SaveShips(ships);
            mData.SaveSettings();
        }

        /// <summary>
        /// Opens the container and queues the slot scan through QueueUIThread, which builds one
        /// card per slot and then shows the menu. A null container result calls Loaded directly.
        /// </summary>
        private void SetUpSaveFiles()
        {
            try
            {
                mDevice.BeginOpenContainer("Profiles", result =>
                {
                    if (result != null)
                    {
                        Game.SalvagerServices.QueueUIThread(this, new SalvagerAsyncOperation(() =>
                                    {
                                        StorageContainer container = mDevice.EndOpenContainer(result);

                                        for (int i = 0; i < MaxFiles; i++)
                                        {
                                            PlayerData load = null;

                                            // Each slot gets up to DataManager.MaxTries attempts.
                                            // Only a thrown exception retries; a successful read
                                            // or missing files end the attempts.
                                            for (int y = 0; y < DataManager.MaxTries; y++)//Sometimes streams are hard to open for reading even if they're closed, resulting in an exception being thrown.
                                            {
                                                Stream ships = null;
                                                Stream profile = null;
                                                try
                                                {
                                                    if (container.FileExists(GetShipDataFilepath(i)) && container.FileExists(GetProfileFilepath(i)))
                                                    {
                                                        ships = container.OpenFile(GetShipDataFilepath(i), FileMode.Open);
                                                        profile = container.OpenFile(GetProfileFilepath(i), FileMode.Open);
                                                        load = Load(ships, profile);
                                                    }
                                                    else
                                                    {
                                                        load = null;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Game.Log(ex.ToString());
                                                    load = null;
                                                    // The finally block still closes whichever streams
                                                    // were opened before the next attempt.
                                                    continue;//only break if successful
                                                }
                                                finally
                                                {
                                                    // Both streams are closed whatever the outcome, as BeginLoad does.
                                                    if (ships != null)
                                                    {
                                                        ships.Close();
                                                    }
                                                    if (profile != null)
                                                    {
                                                        profile.Close();
                                                    }
                                                }
                                                // Reached only when the attempt did not throw.
                                                break;
                                            }

                                            // A slot that stayed null after every attempt gets an
                                            // empty card built from default data.
                                            if (load != null)
                                            {
                                                mSaveFiles[i] = CreateSaveFile(GetProfileFilepath(i), i, load);
                                            }
                                            else
                                            {
                                                mSaveFiles[i] = CreateNoSaveFile(i);
                                            }
                                        }
                                        container.Dispose();
                                        mState = LoaderState.WaitingOnUser;
                                    }));
                    }
                    else
                    {
                        Loaded();
                    }
                }, "Finding save files");
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
            }
        }

        /// <summary>
        /// Builds the rows shown on a slot card and renders the card with the first ship's name and
        /// sprite and the profile's station.
        /// </summary>
        private Texture2D CreateSaveFile(string filepath, int index, PlayerData player)
        {
            List<Tuple<string, string, Color>> data = new List<Tuple<string, string, Color>>();
            data.Add(new Tuple<string, string, Color>("Pilot Grade", "Grade " + player.Level, Color.Olive));
            // Shows the experience still needed for the next level. For example, at level 3 with
            // 5,000 required for level 4 and 3,200 earned, the row reads "1,800 EXP"; at the
            // maximum level it reads "Max Grade".
            data.Add(new Tuple<string, string, Color>("Next Grade",
                player.Level < DataManager.GetMaxLevel() ? (DataManager.GetRequiredXP(player.Level + 1) - player.XP).ToString("###,###,##0") + " EXP" : "Max Grade",
                Color.Orange));
            data.Add(new Tuple<string, string, Color>("Credits", player.Credits.ToString("###,###,##0") + " c", Color.CornflowerBlue));

            // A profile with no play time counts as new. Otherwise the card shows time since it
            // was last played: 5.5 hours reads "5.5 hrs", and 36 hours becomes 1.5 and reads "1.5
            // days".
            if (player.TimePlayed.TotalSeconds != 0)
            {
                float hours = (float)DateTime.Now.Subtract(player.LastPlayed).TotalHours;
                if (hours < 24)
                {
                    data.Add(new Tuple<string, string, Color>("Docked For", hours.ToString("#0.## hrs"), Color.White));
                }
                else
                {
                    data.Add(new Tuple<string, string, Color>("Docked For", (hours / 24).ToString("###,###,###.## days"), Color.White));
                }
            }
            else
            {
                data.Add(new Tuple<string, string, Color>("New Profile", string.Empty, Color.White));
            }

            return CreateTexture("Profile " + (index + 1), player.GetShips()[0].Name, player.Station, data.ToArray(), player.GetShips()[0].SpritePath);
        }

        /// <summary>
        /// An empty slot is shown as a card for a default profile, so its layout matches the filled
        /// cards.
        /// </summary>
        private Texture2D CreateNoSaveFile(int index)
        {
            PlayerData data = new PlayerData(mLocalPlayer);
            return CreateSaveFile("Empty", index, data);
        }

        /// <summary>
        /// Renders one slot card into a new render target that the caller keeps. The card is a
        /// third of the title-safe width wide, and as tall as the safe height minus the title and
        /// command text, so three cards fit between them. A 1152-wide safe area, for example, gives
        /// 384-pixel cards.
        /// </summary>
        private Texture2D CreateTexture(string name, string title_a, string title_b, Tuple<string, string, Color>[] data, string sprite_path)
        {
            SpriteFont arial_title = FontManager.GetFont("Arial_Title").Small, 
                arial = FontManager.GetFont("Arial_Standard").Big,
                arial_big = FontManager.GetFont("Arial_Standard").Big,
                quartz_ms = FontManager.GetFont("QuartzMS").Big;

            Point pos = Point.Zero;
            pos.X = (int)Math.Round(Configuration.DefaultViewport.TitleSafeArea.Width / 3f);
            pos.Y = Configuration.DefaultViewport.TitleSafeArea.Height - mTitle.GetBounds().Height - mCommand.GetBounds().Height;
            RenderTarget2D target = new RenderTarget2D(GraphicsDevice, pos.X, pos.Y);

            try
            {
                SalvagerGame.GraphicsLock.Lock();

                GraphicsDevice.SetRenderTarget(target);
                GraphicsDevice.Clear(Color.Transparent);

                // The margin is half of the QuartzMS line spacing. The viewport is inset by it on
                // every side, so all later positions are relative to the inset area.
                int margin = (int)Math.Round(quartz_ms.LineSpacing * 0.5f);

                Viewport view = GraphicsDevice.Viewport;
                view.X += margin;
                view.Y += margin;
                view.Width -= margin * 2;
                view.Height -= margin * 2;
                GraphicsDevice.Viewport = view;

                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                try
                {
                    Rectangle blankSource = Rectangle.Empty;
                    Texture2D texture = TextureManager.GetSpriteData("Blank", out blankSource, out blankSource);
                    mSpriteBatch.Draw(texture, new Rectangle(0, 0, view.Width, view.Height), blankSource, DrawManager.SpaceColour);

                    Vector2 position = new Vector2(margin);

                    mSpriteBatch.DrawString(arial_title, name, position, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    position.Y += arial_title.MeasureString(name).Y;

                    DrawManager.DrawLine(mSpriteBatch, texture, Color.Gray, margin / 4, position, new Vector2(view.Width, position.Y), blankSource);

                    Rectangle src = Rectangle.Empty;
                    Texture2D shipTex = TextureManager.GetSpriteData(sprite_path, out src, out src);
                    // The ship is scaled to a third of the inner width and turned a quarter turn.
                    // Its scaled height is therefore used for the horizontal placement of its
                    // centre.
                    float size = (view.Width - margin * 2f) / 3f / src.Width;
                    Vector2 center = new Vector2(view.Width - src.Height * size * 0.5f - margin * 2, src.Height * size * 0.5f + margin * 2);
                    Vector2 offset = new Vector2(src.Width, src.Height) * 0.5f;

                    mSpriteBatch.Draw(shipTex, center, src, Color.White, MathHelper.PiOver2, offset, size, SpriteEffects.None, 0);

                    position = new Vector2(margin, view.Bounds.Height - margin);

                    // Rows are laid out upward from the bottom, last row first, so the list ends
                    // at the card's bottom edge. Each row has its label on the left, its value
                    // right-aligned and a separator line above it.
                    for (int i = data.Length - 1; i >= 0; i--)
                    {
                        position.Y -= quartz_ms.MeasureString(data[i].Item1 + data[i].Item2).Y;
                        position.X = margin;
                        mSpriteBatch.DrawString(quartz_ms, data[i].Item1, position, Color.LightBlue);
                        position.X = view.Bounds.Width - quartz_ms.MeasureString(data[i].Item2).X - margin;
                        mSpriteBatch.DrawString(quartz_ms, data[i].Item2, position, data[i].Item3);
                        position.Y -= margin;

                        DrawManager.DrawLine(mSpriteBatch, texture, Color.Gray, margin / 4, new Vector2(margin, position.Y + margin * 0.5f), new Vector2(view.Width, position.Y + margin * 0.5f), blankSource);
                    }
                    // The station line sits above the rows, and the ship name sits above the
                    // station.
                    position.X = margin;
                    position.Y -= arial_big.MeasureString(title_b).Y;
                    mSpriteBatch.DrawString(arial_big, title_b, position, Color.White);
                    position.Y -= arial.MeasureString(title_a).Y;
                    mSpriteBatch.DrawString(arial, title_a, position, Color.White);

                    Vector2[] corners = new Vector2[4];
                    corners[0] = new Vector2(0, 0);
                    corners[1] = new Vector2(0, view.Height);
                    corners[2] = new Vector2(view.Width, view.Height);
                    corners[3] = new Vector2(view.Width, 0);

                    // Joining each corner to the next, with wrap-around, draws a closed red
                    // border.
                    for (int i = 0; i < corners.Length; i++)
                    {
                        DrawManager.DrawLine(mSpriteBatch, texture, DrawManager.SpaceSalvagerRed, margin, corners[i], corners[(i + 1) % corners.Length], blankSource);
                    }
                }
                finally
                {
                    mSpriteBatch.End();
                }
            }
            finally
            {
                GraphicsDevice.SetRenderTarget(null);
                SalvagerGame.GraphicsLock.Unlock();
            }
            return target;
        }

        /// <summary>
        /// Slot 0 maps to "playerdata.sav" and slot 2 to "playerdata2.sav".
        /// </summary>
        public static string GetProfileFilepath(int index)
        {
            return "playerdata" + (index == 0 ? string.Empty : index.ToString()) + ".sav";
        }

        /// <summary>
        /// Uses the same numbering as the profile file, so slot 1 maps to "playerships1.sav".
        /// </summary>
        public static string GetShipDataFilepath(int index)
        {
            return "playerships" + (index == 0 ? string.Empty : index.ToString()) + ".sav";
        }

        public static string GetSettingsFilepath()
        {
            return "settings.txt";
        }
    }
}
