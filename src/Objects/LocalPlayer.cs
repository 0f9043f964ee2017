/*
 * Runs one local player's session as a state machine. Loading waits for the profile, Docked and
 * InMenu watch the pause key, InSpace flies an active ship, and Ended waits after a death for a
 * restart. Update acts on the current state and adds up play time, while Draw shows centred status
 * text, a mouse cursor or a spinning cross hair in the player's viewport. Dock and Undock move a
 * ship between the profile's owned list and a live SpaceShip in a sector, carrying missions,
 * cargo, HUD and controller across. Menus, the HUD and sectors are found by scanning
 * Game.Components for entries owned by this player, so they are only seen once added there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Components.Multiplayer;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.HUDLibrary;
using SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay;
using SpaceSalvagerBeta.Objects.Menus.PlayerMenu;
using SpaceSalvagerBeta.Objects.Menus.StationMenu;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects
{
    /// <summary>
    /// There is one instance per local seat. Its Enabled flag is switched off while the profile
    /// loads or saves, which stops Update until the matching callback switches it back on.
    /// </summary>
    public class LocalPlayer : DrawableGameComponent
    {
        /// <summary>
        /// Queuing has no case in Update or Draw, so a player in that state gets only an empty
        /// sprite batch pass, though play time still accrues.
        /// </summary>
        public enum PlayerState { Loading, InSpace, Docked, Ended, InMenu, Queuing };

        private Texture2D mAvatar;

        /// <summary>
        /// The live ship while flying. Its template is out of the profile's owned list until Dock
        /// puts it back. After a death it stays set until a restart replaces it.
        /// </summary>
        private SpaceShip mActiveShip;
        private PlayerIndex mPlayerIndex;
        private PlayerState mState;
        private Viewport mViewport;

        private PlayerData mPlayer;
        private SpriteBatch mSpriteBatch;
        private string mDisplayText;
        private Color mDisplayColour;

        /// <summary>
        /// Missions the player holds are kept here across docking. Undock attaches them to the
        /// active ship and Dock detaches them again.
        /// </summary>
        private List<Mission> mMissions;
        /// <summary>
        /// Sector names along the last route set by SetDestination. It is null until a route is
        /// first set.
        /// </summary>
        private string[] mRoute;
        private string mDestination;
        /// <summary>
        /// The sector the player is in. A returning profile that starts docked leaves it null, so
        /// lookups then fall back to the saved station name.
        /// </summary>
        private Space mComponentOwner;

        public Texture2D Avatar
        {
            get { return mAvatar; }
            set { mAvatar = value; }
        }
        public PlayerIndex PlayerIndex
        {
            get { return mPlayerIndex; }
            protected set { mPlayerIndex = value; }
        }
        /// <summary>
        /// True only when this is the keyboard seat and the gamepad at the same index is unplugged,
        /// so plugging in a pad at that index switches the seat to pad controls.
        /// </summary>
        public bool Keyboard
        {
            get
            {
                if ( mPlayerIndex == MyServices.KeyboardIndex && GamePadManager.Player[(int)mPlayerIndex].IsConnected == false )
                {
                    return true;
                }
                return false;
            }
        }
        public PlayerState State
        {
            get { return mState; }
            set { mState = value; }
        }
        public Viewport Viewport
        {
            get { return mViewport; }
        }
        public PlayerData Player
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }
        /// <summary>
        /// Returns a fresh copy, so callers cannot alter the stored route through the array they
        /// get.
        /// </summary>
        public string[] Route
        {
            get
            {
                if ( mRoute != null )
                {
                    string[] coppies = new string[mRoute.Length];
                    mRoute.CopyTo( coppies, 0 );
                    return coppies;
                }
                return null;
            }
        }
        public string Destination
        {
            get { return mDestination; }
        }
        public Space ComponentOwner
        {
            get { return mComponentOwner; }
            set { mComponentOwner = value; }
        }

        /// <summary>
        /// Casts base.Game, which the constructor always sets from a SalvagerGame argument.
        /// </summary>
        public new SalvagerGame Game
        {
            get { return (SalvagerGame)base.Game; }
        }

        #region Constructors

        /// <summary>
        /// The player starts in Loading, so the first Update requests the profile.
        /// </summary>
        public LocalPlayer( PlayerIndex playerIndex, Viewport viewport, SalvagerGame game, GameTime gameTime )
            : base( game )
        {
            mMissions = new List<Mission>();
            mSpriteBatch = new SpriteBatch( game.GraphicsDevice );

            mPlayer = new PlayerData( this );

            mViewport = viewport;
            mPlayerIndex = playerIndex;
            mState = PlayerState.Loading;

            // Drawing comes after any component left at the default draw order of 0, so the cursor
            // and status text land on top of them. UpdateOrder 1 puts this update after components
            // left at 0.
            DrawOrder = int.MaxValue - 1;
            UpdateOrder = 1;

            ChangeTextString( "Loading", Color.White );
        }

        public override void Initialize()
        {
            base.Initialize();
            mSpriteBatch = new SpriteBatch( GraphicsDevice );
        }

        #endregion

        #region Update Methods

        /// <summary>
        /// Docked and InMenu only watch the pause key here. Queuing does nothing.
        /// </summary>
        public override void Update( GameTime gameTime )
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            switch ( mState )
            {
                case PlayerState.Loading:
                    UpdateLoading( delta ); break;
                case PlayerState.Docked:
                    PlayerMenuToggle();
                    break;
                case PlayerState.InMenu:
                    PlayerMenuToggle();
                    break;
                case PlayerState.InSpace:
                    UpdateInSpace( delta );
                    PlayerMenuToggle();
                    break;
                case PlayerState.Ended:
                    UpdateEnded( delta ); break;
            }

            // Each frame is rounded to whole milliseconds before it is added. At 60 fps that is 17
            // ms per frame instead of 16.67. The frame that asks for the profile is not counted,
            // so a new profile still has no play time when it arrives.
            if ( mState != PlayerState.Loading )
                mPlayer.TimePlayed += TimeSpan.FromMilliseconds( (int)System.Math.Round( delta * 1000f ) );
        }

        private void UpdateInSpace( float delta )
        {
            // The specialisation rank grows by one per 360 seconds of flight. A 60 fps frame of
            // about 0.0167 s adds roughly 0.0000463.
            GetPlayerShip().Template.SpecialisationRank += delta / 360.0f;
        }

        /// <summary>
        /// Requests the profile and then disables the component, so Update stops calling this until
        /// the load callback re-enables it. Otherwise Load would be requested again every frame.
        /// </summary>
        private void UpdateLoading( float delta )
        {
            // Runs when the profile arrives. It re-enables updates and sets Docked before choosing
            // where the player starts.
            EventHandler<PlayerData> action = delegate( object sender, PlayerData args )
            {
                Enabled = true;
                mState = PlayerState.Docked;
                if ( ComponentOwner == null )
                {
                    Planetary station = Game.GetSpace( mPlayer.Station ) as Planetary;
                    // A profile with zero play time counts as new. It launches straight into the
                    // station's sector in the first owned ship at the origin, with the tutorial on
                    // the HUD that Undock created. Any other profile starts docked.
                    if ( mPlayer.TimePlayed.TotalSeconds == 0.0 )
                    {
                        ComponentOwner = station;
                        Undock( mPlayer.GetShips()[0] );
                        GetPlayerShip().Position = Vector2.Zero;
                        GetHUD().AddComponent( new Tutorial( GetHUD(), 1f ) );
                    }
                    else
                    {
                        Dock( station );
                    }

                    // The player's position in the services list picks its viewport, so seat order
                    // must match Configuration.PlayerViewports.
                    for ( int index = 0; index < Game.MyServices.Players.Count; index++ )
                    {
                        if ( Game.MyServices.Players[index] == this )
                        {
                            ChangeViewports( Configuration.PlayerViewports[index] );
                            break;
                        }
                    }
                }
            };

            mPlayer.Load( action );
            
            // Green shows that the request has been sent. The constructor used white.
            ChangeTextString( "Loading", Color.Green );
            Enabled = false;
        }

        /// <summary>
        /// After a death, Start on this pad or Enter on any keyboard relaunches the player docked
        /// at the saved station in the first remaining ship. If no ships remain, the player is
        /// removed from the services list instead.
        /// </summary>
        private void UpdateEnded( float delta )
        {
            if ( GamePadManager.IsButtonDownExclusive( Buttons.Start, mPlayerIndex ) || GamePadManager.IsKeyDownExclusive( Keys.Enter ) )
            {
                ComponentOwner.RemoveCamera( this );
                if ( mPlayer.GetShips().Length > 0 )
                {
                    // The restart ship is the first owned ship, taken out of the owned list like
                    // any launch. Dock then files it back into the owned list.
                    ChangeShips( mPlayer.GetShips()[0] );

                    // Only Planetary components are searched, and the one whose sector name equals
                    // the saved station is used.
                    foreach ( GameComponent component in Game.Components )
                        if ( component is Planetary )
                        {
                            Planetary planet = component as Planetary;
                            if ( planet.Sector.Name == mPlayer.Station )
                            {
                                // InSpace is set first so that Dock treats this as a real docking:
                                // it notifies the network client and then switches to Docked.
                                mState = PlayerState.InSpace;
                                ComponentOwner = planet;
                                Dock( planet );
                                return;
                            }
                        }

                }
                else
                {
                    Game.MyServices.RemovePlayer( this );
                }
            }
        }

        /// <summary>
        /// Start, or Escape on a keyboard seat, opens the pause menu or closes the open one. A
        /// station menu that is inside one of its own menus keeps the key for itself.
        /// </summary>
        private void PlayerMenuToggle()
        {
            if ( mPlayer != null )
            {
                if ( GamePadManager.IsButtonDownExclusive( Buttons.Start, mPlayerIndex ) || ( Keyboard && GamePadManager.IsKeyDownExclusive( Keys.Escape ) ) )
                {
                    PlayerMenu menu = GetPlayerMenu();
                    StationMenu station = GetStationMenu();
                    if ( station != null && station.IsInMenu() == true )
                    { return; }

                    if ( menu == null )
                    {
                        // Opening pauses whatever lies underneath: the station menu when docked,
                        // or the HUD (also hidden) when in space. Each is restored by a handler on
                        // the menu's Disposed event.
                        menu = new PlayerMenu( this );

                        Game.Components.Add( menu );
                        mState = PlayerState.InMenu;

                        if ( station != null )
                        {
                            station.Enabled = false;
                            menu.Disposed += delegate( object a, EventArgs b )
                            {
                                station.Enabled = true;
                            };
                        }
                        else
                        {
                            HUD hud = GetHUD();
                            if ( hud != null )
                            {
                                hud.Enabled = false;
                                hud.Visible = false;
                            }
                            menu.Disposed += delegate( object a, EventArgs b )
                            {
                                // Closing from space returns to InSpace and brings the HUD back.
                                mState = PlayerState.InSpace;
                                if ( hud != null )
                                {
                                    hud.Enabled = true;
                                    hud.Visible = true;
                                }
                            };
                        }
                    }
                    else
                    {
                        // Dispose raises Disposed, which runs the restore handler attached when
                        // this menu was opened.
                        Game.Components.Remove( menu );
                        menu.Dispose();
                    }
                    return;
                }
            }
        }

        #endregion

        #region Draw Methods

        /// <summary>
        /// Everything is drawn in one sprite batch. The mouse point is mapped from back-buffer
        /// coordinates into this player's viewport bounds.
        /// </summary>
        public override void Draw( GameTime gameTime )
        {
            mSpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend );
            Point mouse = GamePadManager.GetRelativeMousePosition( new Rectangle( 0, 0, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferWidth, SalvagerGame.GraphicsDeviceManager.PreferredBackBufferHeight ), mViewport.Bounds );
            switch ( mState )
            {
                case PlayerState.Loading:
                case PlayerState.Ended:
                    {
                        // While loading, the device viewport is set to this seat's slot so the
                        // text is centred in the right pane. In Ended, the current device viewport
                        // is used as it is.
                        if ( mState == PlayerState.Loading )
                        {
                            for ( int index = 0; index < Game.MyServices.Players.Count; index++ )
                            {
                                if ( Game.MyServices.Players[index] == this )
                                {
                                    base.GraphicsDevice.Viewport = Configuration.PlayerViewports[index];
                                }
                            }
                        }
                        SpriteFont bigFont = FontManager.GetFont( "Arial_Title" ).Big;
                        // For centring, a 640 by 360 viewport with text measuring 200 by 40 gives
                        // (440, 320), which halves to (220, 160).
                        Vector2 pos = new Vector2( mSpriteBatch.GraphicsDevice.Viewport.Width, mSpriteBatch.GraphicsDevice.Viewport.Height );
                        pos -= bigFont.MeasureString( mDisplayText );
                        pos *= 0.5f;

                        mSpriteBatch.DrawString( bigFont, mDisplayText, pos, mDisplayColour );
                    }
                    break;
                case PlayerState.Docked:
                case PlayerState.InMenu:
                    {
                        Rectangle mouseLocation = Rectangle.Empty;
                        Rectangle mouseBounds = Rectangle.Empty;
                        Texture2D mouseTex = TextureManager.GetSpriteData( "mouse_0", out mouseLocation, out mouseBounds );

                        // The source rectangle's width is set to the bounds width before the
                        // cursor is drawn at the mapped mouse point.
                        mouseLocation.Width = mouseBounds.Width;

                        mSpriteBatch.Draw( mouseTex, new Vector2( mouse.X, mouse.Y ), mouseLocation, Color.White, 0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 1.0f );
                    }
                    break;
                case PlayerState.InSpace:
                    {
                        Rectangle crossHairLoc = Rectangle.Empty;
                        Texture2D tex = TextureManager.GetSpriteData( "Cross Hair", out crossHairLoc, out crossHairLoc );
                        // The rotation is the total game time in seconds, so the cross hair turns
                        // one radian per second around its centre, with half the sprite size as
                        // the origin.
                        mSpriteBatch.Draw( tex, new Vector2( mouse.X, mouse.Y ), crossHairLoc, Color.White, (float)gameTime.TotalGameTime.TotalSeconds, new Vector2( crossHairLoc.Width, crossHairLoc.Height ) * 0.5f, Vector2.One, SpriteEffects.None, 1.0f );
                    }
                    break;
            }
            mSpriteBatch.End();
        }

        #endregion

        #region Setup Methods
        /// <summary>
        /// Records the station, then turns any flying ship back into stored form. Missions are
        /// detached but stay in the mission list, the hull is removed, cargo moves to the profile's
        /// items, the HUD and controller go, and the template returns to the owned ships. A station
        /// menu is added on every call, including the docked start at load.
        /// </summary>
        public void Dock( Planetary sector )
        {
            mPlayer.Station = sector.Sector.Name;
            if ( mActiveShip != null )
            {
                // Sound state is shared by all seats, so only the master player changes it here.
                // PlayerDeath passes 0 instead.
                if ( IsMasterPlayer() ) SoundManager.SetPiratesVisible( -1 );
                foreach ( Mission component in mActiveShip.ForEachComponent<Mission>() )
                {
                    mActiveShip.DetachComponent( component );
                }
                mActiveShip.DetachEquipment( mActiveShip.GetEquipment<Hull>() );
                foreach ( ItemData item in mActiveShip.GetCargo() )
                {
                    mActiveShip.RemoveCargo( item );
                    mPlayer.AddItem( item );
                }
                RemoveHUD();
                mActiveShip.GetController()?.Destroy();
                mActiveShip.SetController( null );
                mPlayer.AddShip( mActiveShip.Template );
                mActiveShip = null;
            }
            // Only a move out of InSpace notifies the first Client component. The load callback
            // has already set Docked, so a docked start sends nothing.
            if ( mState == PlayerState.InSpace )
            {
                mState = PlayerState.Docked;
                foreach ( GameComponent component in Game.Components )
                {
                    if ( component is Client )
                    {
                        ( component as Client ).NotifyPlayerChange( this );
                        break;
                    }
                }
            }
            Game.Components.Add( new StationMenu( this ) );
        }
        /// <summary>
        /// Needs an engine in the ship and a Planetary sector named after the saved station.
        /// Returns true once the player is in space, and false otherwise.
        /// </summary>
        public bool Undock( ActiveShipData ship )
        {
            if ( CanUndock( ship ) )
            {
                foreach ( GameComponent component in Game.Components )
                {
                    if ( component is Planetary )
                    {
                        Planetary manager = component as Planetary;
                        if ( manager.Sector.Name == mPlayer.Station )
                        {
                            // Only an object whose type is exactly Interactable, not a subclass,
                            // serves as the launch point.
                            foreach ( Interactable station in manager.FindObjectByType( typeof( Interactable ) ) )
                            {
                                ChangeShips( ship );
                                GetPlayerShip().ComponentOwner = manager;

                                if ( station.GetType() == typeof( Interactable ) )
                                {
                                    // A HUD is created only if this player has none yet.
                                    HUD hud = GetHUD();
                                    if ( hud == null )
                                    {
                                        hud = new HUD( this );
                                        Game.Components.Add( hud );
                                    }
                                    hud.Undock();

                                    foreach ( Mission mission in mMissions )
                                    {
                                        mActiveShip.AttachComponent( mission );
                                    }

                                    // Shields are restored to full health at every launch.
                                    Shield shield = mActiveShip.GetEquipment<Shield>();
                                    if ( shield != null )
                                    {
                                        shield.ResetHealth();
                                    }

                                    mActiveShip.ForceImmediateHalt();

                                    // InSpace first: AddPlayer tells the network client the state.
                                    mState = PlayerState.InSpace;
                                    manager.AddPlayer( this, station );
                                    // A keyboard seat gets keyboard control, and every other seat
                                    // gets gamepad control.
                                    if ( Keyboard )
                                    {
                                        mActiveShip.SetController( new KeyboardController( mActiveShip, this ) );
                                    }
                                    else
                                    {
                                        mActiveShip.SetController( new GamepadController( mActiveShip, this ) );
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Pauses this component, and the station menu if docked, until the save finishes. The
        /// caller's handler runs first, followed by the one that resumes them.
        /// </summary>
        public void Save(EventHandler<PlayerData> onLoadedEvent)
        {
            // A station menu under the picker is paused too, so that its menus do not also take
            // the picker's keys (its Escape would close a menu and archive the controls).
            StationMenu station = GetStationMenu();
            EventHandler<PlayerData> action = delegate(object sender, PlayerData args)
            {
                Enabled = true;
                if ( station != null ) station.Enabled = true;
            };

            if (onLoadedEvent != null) onLoadedEvent += action;
            else onLoadedEvent = action;

            Enabled = false;
            if ( station != null ) station.Enabled = false;
            mPlayer.Save(onLoadedEvent);
        }
        /// <summary>
        /// Takes the seat down in order. The ship and camera leave the sector, menus and HUD leave
        /// the component list, the profile data and this component are disposed, and the player is
        /// removed from the services list and the components.
        /// </summary>
        public void LeaveGame()
        {
            if ( mActiveShip != null && mActiveShip.ComponentOwner != null )
            {
                Space space = mActiveShip.ComponentOwner;
                space.RemoveCamera( this );
                space.RemoveGameObject( mActiveShip );
            }
            PlayerMenu menu = GetPlayerMenu();
            if ( menu != null )
            {
                Game.Components.Remove( menu );
            }
            StationMenu station = GetStationMenu();
            if ( station != null )
            {
                Game.Components.Remove( station );
            }
            RemoveHUD();
            mPlayer.Dispose();
            Dispose();
            Game.MyServices.RemovePlayer( this );
            Game.Components.Remove( this );
        }
        /// <summary>
        /// Called when the player has died.
        /// </summary>
        public void PlayerDeath()
        {
            // The lost ship's template leaves the owned list for good. mActiveShip stays set until
            // a restart replaces it.
            mPlayer.RemoveShip( mActiveShip.Template );
            mState = PlayerState.Ended;
            RemoveHUD();
            PlayerMenu menu = GetPlayerMenu();
            if ( menu != null )
            {
                Game.Components.Remove( menu );
                menu.Dispose();
            }
            if ( IsMasterPlayer() ) SoundManager.SetPiratesVisible( 0 );
            string message = string.Empty;
            // With no ships left the prompt offers a restart, otherwise a return to the station.
            // The key it names matches the seat's input.
            message += mPlayer.GetShips().Length <= 0 ? "Re-Start " : "To Station ";
            message += "(Press ";
            message += Keyboard ? "Enter" : "Start";
            message += " )";
            ChangeTextString( message, DrawManager.SpaceSalvagerRed );
        }
        /// <summary>
        /// Returns if the current player is the leader of the game, they're the one who loaded the game.
        /// </summary>
        /// <returns></returns>
        public bool IsMasterPlayer()
        {
            // The master is whoever is first in the services list. An empty list gives false.
            return Game.MyServices.Players.Count > 0 && Game.MyServices.Players[0] == this;
        }
        /// <summary>
        /// Scans the game components for the first station menu owned by this player, or returns
        /// null when there is none.
        /// </summary>
        public StationMenu GetStationMenu()
        {
            foreach ( GameComponent component in Game.Components )
            {
                StationMenu menu = component as StationMenu;
                if ( menu != null && menu.Player == this )
                    return menu;
            }

            return null;
        }
        /// <summary>
        /// Same scan as GetStationMenu, for this player's pause menu.
        /// </summary>
        public PlayerMenu GetPlayerMenu()
        {
            foreach ( GameComponent component in Game.Components )
            {
                PlayerMenu menu = component as PlayerMenu;
                if ( menu != null && menu.Player == this )
                    return menu;
            }

            return null;
        }
        /// <summary>
        /// Same scan, for the HUD whose Owner is this player.
        /// </summary>
        public HUD GetHUD()
        {
            foreach ( GameComponent component in Game.Components )
            {
                if ( component is HUD && ( component as HUD ).Owner == this )
                    return ( component as HUD );
            }

            return null;
        }
        /// <summary>
        /// Check to see if the player can undock in the specified ship.
        /// </summary>
        /// <param name="ship"></param>
        /// <returns></returns>
        public bool CanUndock( ActiveShipData ship )
        {
            // Any engine among the equipment allows launch, so a ship with no equipment cannot
            // undock.
            foreach ( ItemData equip in ship.ForEachEquipment() )
            {
                if ( equip is EngineData )
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsLoading()
        {
            return mState == PlayerState.Loading;
        }

        /// <summary>
        /// Safely enumerates through every current mission the player has.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Mission> ForEachMission()
        {
            // The missions are copied to an array when enumeration starts, so missions can be
            // added or removed while the caller is still looping.
            Mission[] safeEnumeration = this.mMissions.ToArray();
            foreach ( Mission mission in safeEnumeration )
            {
                yield return mission;
            }
        }

        public Mission[] GetMissions()
        {
            return mMissions.ToArray();
        }

        public float GetSoundRange()
        {
            // Half the default viewport width, for example 640 for a viewport 1280 wide.
            return Configuration.DefaultViewport.Width * 0.5f;
        }
        /// <summary>
        /// Any HUD is told to lay itself out for the new viewport.
        /// </summary>
        public void ChangeViewports( Viewport viewport )
        {
            mViewport = viewport;
            HUD hud = GetHUD();
            if ( hud != null )
            {
                hud.ChangeViewport();
            }
        }
        /// <summary>
        /// Makes a ship the active one. If the sector is unknown, it is taken from the Space whose
        /// sector name matches the saved station, and with no break the last match wins.
        /// </summary>
        public bool ChangeShips( ActiveShipData ship )
        {
            if ( ComponentOwner == null )
            {
                foreach ( GameComponent component in Game.Components )
                {
                    Space manager = component as Space;
                    if ( manager != null && manager.Sector.Name == mPlayer.Station )
                    {
                        ComponentOwner = manager;
                    }
                }
            }

            // The ship is matched by reference, wrapped in a new SpaceShip in that sector and
            // removed from the owned list. A ship the player does not own gives false and leaves
            // the active ship unchanged.
            foreach ( ActiveShipData myShip in mPlayer.ForEachShip() )
            {
                if ( myShip == ship )
                {
                    mActiveShip = new SpaceShip( myShip, "NHSA", ComponentOwner);
                    mPlayer.RemoveShip( myShip );
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Both an active ship and a HUD must exist before this is called.
        /// </summary>
        public void ChangeLocation( Space space )
        {
            ComponentOwner = space;
            GetPlayerShip().ComponentOwner = space;
            GetHUD().ChangeSectors();
        }

        #region Player Controlling Methods

        /// <summary>
        /// Removes and disposes this player's HUD, and does nothing when there is none.
        /// </summary>
        private void RemoveHUD()
        {
            HUD hud = GetHUD();
            if ( hud != null )
            {
                Game.Components.Remove( hud );
                hud.Dispose();
            }
        }

        /// <summary>
        /// Registers the mission and hands it the player. When flying, it is attached at once
        /// unless the ship already holds it. When docked, it waits for the next undock.
        /// </summary>
        public void AddMission( Mission mission )
        {
            mMissions.Add( mission );
            mission.TakeMission( this );
            if ( mState == PlayerState.InSpace && mActiveShip != null && !mActiveShip.ContainsComponent( mission ) )
            {
                mActiveShip.AttachComponent( mission );
            }
        }
        /// <summary>
        /// Drops the first matching list entry and detaches the mission from the ship if it is
        /// attached. A mission that is not held changes nothing.
        /// </summary>
        public void RemoveMission( Mission mission )
        {
            mMissions.Remove( mission );
            if ( mActiveShip != null )
            {
                foreach ( Mission existingMission in mActiveShip.ForEachComponent<Mission>() )
                {
                    if ( existingMission == mission )
                    {
                        mActiveShip.DetachComponent( mission );
                    }
                }
            }
        }
        private void ChangeTextString( string text, Color colour )
        {
            mDisplayText = text;
            mDisplayColour = colour;
        }
        /// <summary>
        /// How much the credits should change by.
        /// </summary>
        /// <param name="amount"></param>
        public void ChangeCredits( int amount )
        {
            // The amount is added, so a negative value spends credits. Passing -50 lowers the
            // balance by 50.
            mPlayer.Credits += amount;
            // Only the master player's change plays the sound.
            if ( IsMasterPlayer() )
            {
                SoundManager.PlaySoundEffect( "credits_change" );
            }
        }
        /// <summary>
        /// Change the destination to an entirly different star system.
        /// </summary>
        /// <param name="destination">Who you want to go to.</param>
        public bool SetDestination( SectorData destination )
        {
            // Acts only when the destination differs from where the player is: the current sector
            // if one is set, otherwise the saved station name. Asking for the current place
            // returns false and keeps the old route.
            if ( ( mComponentOwner == null && mPlayer.Station != destination.Name ) || ( mComponentOwner != null && mComponentOwner.Sector.Name != destination.Name ) )
            {
                mDestination = destination.Name;

                SectorData[] route = new SectorData[0];
                if ( mComponentOwner != null )
                {
                    route = DataManager.FindRoute( mComponentOwner.Sector, destination );
                }
                else
                {
                    route = DataManager.FindRoute( DataManager.GetSector( mPlayer.Station ), destination );
                }

                // Each sector on the found route is stored by name, in the order FindRoute returns
                // them.
                mRoute = new string[route.Length];
                for ( int index = 0; index < mRoute.Length; index++ )
                {
                    mRoute[index] = route[index].Name;
                }

                // When a HUD exists, its map display is notified through PlayerChangedSectors.
                HUD hud = GetHUD();
                if ( hud != null )
                {
                    MapDisplay map = hud.FindComponent( typeof( MapDisplay ) ) as MapDisplay;
                    map.PlayerChangedSectors();
                }
                return true;
            }
            return false;
        }

        #endregion

        #region  Getters and Setters
        /// <summary>
        /// Safely gets the player's ship.
        /// </summary>
        /// <returns></returns>
        public SpaceShip GetPlayerShip()
        {
            // Null while loading or docked. After a death it still returns the lost ship until a
            // restart.
            return mActiveShip;
        }
        #endregion
    }
}
