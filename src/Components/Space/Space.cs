/*
 * Builds and runs one space sector from its SectorData. LoadContent sets the bounding spheres,
 * adds the starfield and dust layers, one jump gate per bridge and a shadow engine, then calls
 * Reset to reseed sector content by type. Environment objects sit in two arrays that PreRender and
 * PostRender draw before and after the scene objects with each camera's unzoomed matrix. Players
 * enter through AddPlayer, which creates their camera and places their ship, and leave through
 * RemoveCamera; JumpPlayer chains the two across sectors by matching jump gates. The Add methods
 * build fighters, debris, beacons or asteroids either inline or on a background thread through
 * SalvagerServices.BeginThread.
 */
namespace SpaceSalvagerBeta.Components.Space
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SpaceSalvagerBeta.Components.Services;
    using SpaceSalvagerBeta.Managers;
    using SpaceSalvagerBeta.Objects;
    using SpaceSalvagerBeta.Objects.Data;
    using SpaceSalvagerBeta.Objects.Effects.Environment;
    using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;
    using SpaceSalvagerBeta.Objects.GameObjects;
    using SpaceSalvagerBeta.Objects.OrbitalObjects;
    using SpaceSalvagerBeta.Objects.ResourceObjects;
    using SpaceSalvagerBeta.Objects.ResourceObjects.Spawners;
    using SpaceSalvagerBeta.Objects.Ships.Controllers.AIControllers;
    using SpaceSalvagerBeta.Objects.Ships.Ships;
    using SpaceSalvagerBeta.Utilities;
    using SalvagerAsyncOperation = SpaceSalvagerBeta.Components.Services.SalvagerServices.SalvagerAsyncOperation;

    /// <summary>
    /// Contains logic behind a basic space level. Consists of environmental rendering, orbital objects and automated factions.
    /// </summary>
    public class Space : Level
    {
        /// <summary>
        /// Both arrays are replaced with new copies on every add or remove, so a render loop always
        /// walks a fixed snapshot.
        /// </summary>
        private EnvironmentObject[] mPreRenderEnvironment;
        private EnvironmentObject[] mPostRenderEnvironment;

        /// <summary>
        /// The inner sphere is the outer one shrunk by half the default viewport width.
        /// </summary>
        private BoundingSphere mInnerSphere;
        private BoundingSphere mOuterSphere;

        /// <summary>
        /// Holds the sector's radius, type, bridges, name and persistent InUse flag.
        /// </summary>
        private SectorData mSector;
        private Color mClearColour;

        /// <summary>
        /// Sphere used to determine if the player is in the boundaries.
        /// </summary>
        public BoundingSphere InnerSphere
        {
            get { return mInnerSphere; }
        }

        /// <summary>
        /// Sphere used for rendering objects in view.
        /// </summary>
        public BoundingSphere OuterSphere
        {
            get { return mOuterSphere; }
        }

        /// <summary>
        /// Data used by this level.
        /// </summary>
        public SectorData Sector
        {
            get { return mSector; }
        }

        /// <summary>
        /// Gets the clear colour set for this level.
        /// </summary>
        public Color ClearColour
        {
            get { return mClearColour; }
        }

        /// <summary>
        /// Whether or not the sector is in use.
        /// </summary>
        public bool InUse
        {
            get
            {
                // True while the sector is flagged in use or any player is present, so setting
                // InUse to false still reads true while a player remains.
                return mSector.InUse || GetPlayerCount() > 0;
            }
            set
            {
                mSector.InUse = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Space class with a sector.
        /// </summary>
        /// <param name="game">The game instance to use.</param>
        /// <param name="sector">The data to use.</param>
        public Space(SalvagerGame game, SectorData sector)
            : base(game)
        {
            mSector = sector;
            // Empty arrays let the render loops and AddToRenderEnvironment run before LoadContent
            // has added anything.
            mPreRenderEnvironment = new EnvironmentObject[0];
            mPostRenderEnvironment = new EnvironmentObject[0];
        }

        protected override void LoadContent()
        {
            // The base level content is loaded before any sector objects are added to it.
            base.LoadContent();


            // Calculate the bounding spheres.
            mOuterSphere = new BoundingSphere(Vector3.Zero, mSector.Radius);
            // Example: a radius of 5000 and a default viewport width of 1280 give an inner radius
            // of 5000 - 640 = 4360.
            mInnerSphere = new BoundingSphere(mOuterSphere.Center, mOuterSphere.Radius - Configuration.DefaultViewport.Width * 0.5f);

            // Setup an environment object for rendering a starfield.

            Starfield starfield = new Starfield(
                    "starfield",
                    Color.White,
                    0.125f,
                    new float[] { 0.03f, 0.02f, 0.01f, 0.0f },
                    0.0f,
                    this);

            // The starfield goes into the pre-render list, so it is drawn behind the scene
            // objects.
            AddToRenderEnvironment(
                starfield,
                true);

            Starfield dustfield = new Starfield(
                "dustfield",
                Color.White,
                0.5f,
                1.1f,
                1.0f,
                this);

            // The dustfield goes into the post-render list and overlays the scene; its colour is
            // set below from the sector type.
            AddToRenderEnvironment(
                dustfield,
                false);

            // The clear colour is the shared space colour for every sector; the dust colour stays
            // transparent unless a case below matches.
            mClearColour = DrawManager.SpaceColour;
            Color dustColour = Color.Transparent;

            #region Sector Type Calculations
            // Every listed type gives the dust half alpha, 128 of 255 or 0.5 of 1.
            switch (mSector.Type)
            {
                case SectorData.SectorType.Debris:
                    dustColour = new Color(134, 165, 142, 128);
                    break;
                case SectorData.SectorType.Asteroids:
                    // The float constructor takes channels in the 0 to 1 range, giving white at
                    // half alpha.
                    dustColour = new Color(1F, 1F, 1F, 0.5F);
                    break;
                case SectorData.SectorType.Pirates:
                    dustColour = new Color(178, 135, 133, 128);
                    break;
                case SectorData.SectorType.Barren:
                    // Barren and Planetary share the same gray dust; the integer arguments select
                    // the 0 to 255 constructor.
                    dustColour = new Color((int)Color.Gray.R, Color.Gray.G, Color.Gray.B, 128);
                    break;
                case SectorData.SectorType.Planetary:
                    dustColour = new Color((int)Color.Gray.R, Color.Gray.G, Color.Gray.B, 128);
                    break;

            }

            // Applied once after the switch, so a type with no case keeps the transparent default.
            dustfield.SetColour(dustColour);
            #endregion

            // Add Bridges
            List<JumpGate> gates = new List<JumpGate>(mSector.Bridges.Length);
            // Example: a sector radius of 5000 places every gate on an orbit of 4500.
            int orbitalDistance = (int)System.Math.Round(mSector.Radius * 0.9F);

            foreach (string destination in mSector.Bridges)
            {
                // Each bridge name becomes the gate's Destination, which JumpPlayer later matches
                // against a sector name.
                JumpGate jumpgate = new JumpGate(destination, orbitalDistance, Vector2.Zero, 0.0F, (float)System.Math.PI * 0.5F, this);
                gates.Add(jumpgate);
                AddGameObject(jumpgate);
            }

            for (int i = 0; i < gates.Count; i++)
            {
                // Gives each gate a distinct, evenly spaced cycle fraction; with four gates these
                // are 0.25, 0.5, 0.75 and 1.0.
                gates[i].ForceCycle((i + 1) / (float)gates.Count);
            }

            
            // Creates the sector's shadow engine once here; ToggleShadows adds nothing if one
            // already exists.
            ToggleShadows(true);

            // Reseeding runs last, after the spheres and gates exist, and Reset itself returns
            // early for sectors in use or in multiplayer.
            Reset();
        }

        /// <summary>
        /// Renders the objects that should be behind scene objects.
        /// </summary>
        /// <param name="camera">The camera view that sees this.</param>
        /// <param name="renderer">The sprite renderer.</param>
        protected override void PreRender(Camera camera, SpriteBatch renderer)
        {
            // The regular matrix has scale one, so environment layers ignore camera zoom, and
            // Immediate sorting draws them in array order.
            renderer.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null, null, camera.GetRegularCamera());
            foreach (var item in mPreRenderEnvironment)
            {
                item.Draw(renderer, camera);
            }
            renderer.End();
        }

        /// <summary>
        /// Renders objects that should be over the top of the scene, but below the hud.
        /// </summary>
        /// <param name="camera">The camera that sees this.</param>
        /// <param name="renderer">The sprite renderer.</param>
        protected override void PostRender(Camera camera, SpriteBatch renderer)
        {
            // Drawn with the same unzoomed matrix as the pre-render pass, after the scene objects.
            renderer.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null, null, camera.GetRegularCamera());
            foreach (var item in mPostRenderEnvironment)
            {
                item.Draw(renderer, camera);
            }
            renderer.End();
        }

        /// <summary>
        /// Checks all camera views regarding pirate alerts.
        /// </summary>
        /// <param name="delta">Amount of seconds between updates.</param>
        protected override void PlayerCheck(float delta)
        {
            // Sectors whose type is the enum's zero value skip the whole check.
            if (mSector.Type != default(SectorData.SectorType))
            {
                foreach (Camera camera in ForEachCamera())
                {
                    // The pirate count starts again at zero for each camera.
                    int pirates = 0;

                    // Runs once for every DrawableObject, possibly on several threads at once.
                    SalvagerComponent.GameObjectUpdater check = delegate(GameObject obj)
                    {
                        DrawableObject drawable = (DrawableObject)obj;

                        Vector2 pos = drawable.Position;

                        // Nearness is tested against the camera target with a range of 1.5 times
                        // the default viewport size, for example 1920 by 1080 for a 1280 by 720
                        // viewport.
                        bool in_bounds = Scaler.CheckDistance(
                            pos,
                            camera.Target.Position,
                            new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height) * 1.5F);

                        // Objects near a camera are enabled and shown; this check never disables
                        // anything.
                        if (in_bounds)
                        {
                            // Particle engines have no render part.
                            drawable.Enabled = true;
                            if (drawable.RenderComponent != null)
                                drawable.RenderComponent.Visible = true;

                            // Any ship driven by an AIController counts as a pirate, whatever its
                            // faction.
                            if (drawable is SpaceShip && ((SpaceShip)drawable).GetController() is Objects.GameObjects.Controllers.AIController)
                            {
                                // The objects are tested in parallel, so the count is raised atomically.
                                System.Threading.Interlocked.Increment(ref pirates);
                            }
                        }

                        // A particle engine still disabled after the range test, so not near this
                        // camera and not enabled elsewhere, is removed from the level.
                        if (!drawable.Enabled && drawable is Objects.Effects.Particles.ParticleEngine)
                        {
                            RemoveGameObject(drawable);
                        }
                    };
                    // Removals from the delegate happen while the parallel pass is still running.
                    ExecuteObjectsInParallel(typeof(DrawableObject), check);

                    // Only the master player's camera drives the pirate music state.
                    if (camera.Player.IsMasterPlayer())
                    {
                        // The camera target is expected to be a SpaceShip here.
                        SpaceShip ship = camera.Target as SpaceShip;

                        // A missing shield or armour module counts as zero; shield uses its raw
                        // Health and armour a percentage.
                        float shield = ship.GetEquipment<Objects.Ships.Modules.Health.Shield>() == null ? 0F : ship.GetEquipment<Objects.Ships.Modules.Health.Shield>().Health;
                        float armour = ship.GetEquipment<Objects.Ships.Modules.Health.Armour>() == null ? 0F : ship.GetEquipment<Objects.Ships.Modules.Health.Armour>().GetHealthPercentage();

                        // Example: two pirates nearby, shield at 0 and armour at 0.6 raise the
                        // count to HighActionPirateCount.
                        if (pirates >= 1 && shield <= 0.0F && armour < 1.0F)
                        {
                            pirates = SoundManager.HighActionPirateCount;
                        }

                        SoundManager.SetPiratesVisible(pirates);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a camera from a space sector.
        /// </summary>
        /// <param name="obj">The camera to remove.</param>
        /// <returns>Whether the removal was successful.</returns>
        public override bool RemoveCamera(Camera obj)
        {            
            // Nothing else changes unless the base level actually removed the camera.
            if (base.RemoveCamera(obj))
            {
                // When the last player leaves, the sector stops updating and drawing, and its
                // shots and particle engines are cleared.
                if (GetPlayerCount() < 1)
                {
                    Enabled = false;
                    Visible = false;

                    // Remove projectiles and particles.
                    foreach (var item in FindObjectByType(typeof(GameObject)))
                    {
                        if (item is Objects.Ships.Shots.Shot || item is Objects.Effects.Particles.ParticleEngine)
                        {
                            RemoveGameObject(item);
                        }
                    }
                }
                else
                {
                    // Other players remain, so the sector stays active and visible.
                    Enabled = true;
                    Visible = true;
                }

                // The leaving player's ship is removed in both branches.
                RemoveGameObject(obj.Player.GetPlayerShip());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a player to space sector.
        /// </summary>
        /// <param name="player">The player to add.</param>
        public virtual void AddPlayer(Objects.LocalPlayer player, Interactable entry_point)
        {
            SpaceShip ship = player.GetPlayerShip();

            // The player's ship becomes the camera target, so the view follows it.
            Camera camera = new Camera(ship, player);
            AddCamera(camera);

            // Calculate zoom level
            Rectangle source, frame;

            // The sprite of the first ship in DataManager.Ships is the reference size for zoom.
            TextureManager.GetSpriteData(
                DataManager.Ships[0].SpritePath,
                out source,
                out frame);


            // Zoom is reference height over this ship's height; example: a reference of 64 and a
            // ship of 128 give 0.5, while a ship of 32 gives 2.0.
            float zoom = source.Height / (float)ship.RenderComponent.GetBounds().Height;
            camera.SetZoom(zoom);
            // SetZoom already clamps, so these two calls repeat the 0.5 to 1.0 limit; the 2.0 from
            // the example ends at 1.0.
            camera.SetZoom(camera.Zoom < Camera.ZoomMinUnscaled ? Camera.ZoomMinUnscaled : camera.Zoom);
            camera.SetZoom(camera.Zoom > Camera.ZoomMaxUnscaled ? Camera.ZoomMaxUnscaled : camera.Zoom);

            // The visit is recorded and the player's location switched before the ship joins this
            // level.
            player.Player.SectorVisited(mSector);
            player.ChangeLocation(this);

            AddGameObject(ship);

            // With no entry point the ship starts at the sector centre.
            Vector2 entry_position = Vector2.Zero;
            if (entry_point != null)
            {
                entry_position = entry_point.Position;

                Vector2 dir = Tools.RadiansToVector2((float)Configuration.Random.NextDouble() * MathHelper.TwoPi);
                // The ship lands in a random direction at four times the dock range; example: a
                // DockRangeSq of 2500 is a range of 50, so 200 units from the gate.
                entry_position += dir * (float)System.Math.Sqrt(entry_point.DockRangeSq) * 4F;
            }
            player.GetPlayerShip().Position = entry_position;

            if (player.IsMasterPlayer())
            {
                // Entering a sector resets the pirate music count to zero.
                SoundManager.SetPiratesVisible(0);
            }

            // Send network update.
            foreach (Microsoft.Xna.Framework.GameComponent item in Game.Components)
            {
                // Only the first multiplayer client component is notified, because the loop stops
                // there.
                if (item is Multiplayer.Client)
                {
                    ((Multiplayer.Client)item).NotifyPlayerChange(player);
                    break;
                }
            }
        }

        protected void ToggleShadows(bool enable)
        {
            ShadowEngine shadow = null;

            // Takes the first ShadowEngine in the post-render list, or null when there is none.
            foreach (var item in mPostRenderEnvironment)
            {
                shadow = item as ShadowEngine;
                if (shadow != null)
                {
                    break;
                }
            }

            if (enable)
            {
                // A second enable call finds the existing engine and adds nothing.
                if (shadow == null)
                {
                    float strength = 0F;

                    // Shadow strength runs from 0 to 4 by sector type; any other type keeps 0.
                    switch (mSector.Type)
                    {
                        case SectorData.SectorType.Planetary:
                            strength = 4.0F;
                            break;
                        case SectorData.SectorType.Pirates:
                            strength = 3.0F;
                            break;
                        case SectorData.SectorType.Asteroids:
                            strength = 1.0F;
                            break;
                        case SectorData.SectorType.Debris:
                            strength = 1.0F;
                            break;
                        case SectorData.SectorType.Barren:
                            strength = 0.0F;
                            break;
                        default:
                            break;
                    }

                    Color colour = DrawManager.SpaceColour;
                    // Each channel becomes a quarter of the space colour times strength; example:
                    // a channel of 40 gives 30 at strength 3, 40 at strength 4 and 0 for Barren.
                    colour.R = (byte)System.Math.Round((colour.R / 4F) * strength);
                    colour.G = (byte)System.Math.Round((colour.G / 4F) * strength);
                    colour.B = (byte)System.Math.Round((colour.B / 4F) * strength);

                    // The engine is added both as a game object and to the post-render list.
                    shadow = new ShadowEngine(this, colour);
                    AddGameObject(shadow);
                    AddToRenderEnvironment(shadow, false);
                }
            }
            else
            {
                // The shadow engine is destroyed and taken off the post-render list.
                shadow.Destroy();
                RemoveFromRenderEnvironment(shadow, false);
            }
        }

        /// <summary>
        /// Adds an environment object to two internal lists, rather than needing to be iterated and checked every frame.
        /// </summary>
        /// <param name="obj">The environment object to add.</param>
        /// <param name="pre_render">Whether or not this item should be rendered before or after scene objects.</param>
        protected void AddToRenderEnvironment(EnvironmentObject obj, bool pre_render)
        {
            // A new array is built on each call, so duplicates are kept and a draw loop already
            // walking the old array is unaffected.
            List<EnvironmentObject> objects = new List<EnvironmentObject>();
            if (pre_render)
            {
                objects.AddRange(mPreRenderEnvironment);
                objects.Add(obj);

                mPreRenderEnvironment = objects.ToArray();
            }
            else
            {
                objects.AddRange(mPostRenderEnvironment);
                objects.Add(obj);

                mPostRenderEnvironment = objects.ToArray();
            }
        }

        /// <summary>
        /// Removes an environment object from the internal lists.
        /// </summary>
        /// <param name="obj">The environment object to remove.</param>
        /// <param name="pre_render">Whether or not this item should be rendered before or after scene objects.</param>
        protected void RemoveFromRenderEnvironment(EnvironmentObject obj, bool pre_render)
        {
            // List.Remove drops only the first match; an object not in the list leaves the array
            // contents unchanged.
            List<EnvironmentObject> objects = new List<EnvironmentObject>();
            if (pre_render)
            {
                objects.AddRange(mPreRenderEnvironment);
                objects.Remove(obj);

                mPreRenderEnvironment = objects.ToArray();
            }
            else
            {
                objects.AddRange(mPostRenderEnvironment);
                objects.Remove(obj);

                mPostRenderEnvironment = objects.ToArray();
            }
        }

        /// <summary>
        /// Scales a base of 64 objects by this sector's radius relative to the largest sector
        /// radius.
        /// </summary>
        protected int GetObjectCount()
        {
            float high = 0F;

            foreach (SectorData item in DataManager.Sectors)
            {
                if (item.Radius > high)
                {
                    high = item.Radius;
                }
            }

            // Example: a radius of 3000 against a largest of 6000 gives ceil(0.5 * 64) = 32; the
            // largest sector gets 64, and any positive radius gets at least 1.
            float ratio = mSector.Radius / high;
            return (int)System.Math.Ceiling(ratio * 64);
        }

        /// <summary>
        /// Gets the colour that pertains to a sector type.
        /// </summary>
        /// <param name="type">The type to convert.</param>
        /// <returns>Converted colour</returns>
        public static Color GetSectorTypeColour(SectorData.SectorType type)
        {
            // Any sector type not listed here maps to white.
            switch (type)
            {
                case SectorData.SectorType.Asteroids:
                    return Color.Brown;
                case SectorData.SectorType.Barren:
                    return Color.Black;
                case SectorData.SectorType.Debris:
                    return Color.Silver;
                case SectorData.SectorType.Pirates:
                    return Color.Purple;
                case SectorData.SectorType.Planetary:
                    return Color.Red;
                default:
                    return Color.White;
            }
        }

        public void Reset()
        {
            // Only reseed unused sectors outside of multiplayer.
            if (InUse || Game.MultiplayerClient != null)
            {
                return;
            }

            // Reseed the objects.
            switch (mSector.Type)
            {
                case SectorData.SectorType.Asteroids:
                    RemoveAsteroids();
                    AddAsteroids(GetObjectCount(), true);
                    break;
                case SectorData.SectorType.Barren:
                    RemoveFighters();
                    RemoveAsteroids();
                    RemoveDebris();
                    RemoveBeacons();
                    break;
                case SectorData.SectorType.Debris:
                    RemoveDebris();
                    AddDebris(GetObjectCount(), true);
                    break;
                case SectorData.SectorType.Pirates:
                    RemoveFighters();
                    // Fighter strength is DataManager.FindDistance between this sector and the
                    // first entry of DataManager.Sectors.
                    AddFighters(GetObjectCount(), DataManager.FindDistance(mSector, DataManager.Sectors[0]), true);
                    break;
            }
        }

        public void JumpPlayer(Objects.LocalPlayer player, string target)
        {
            // The player arrives at the target sector's gate whose Destination is this sector's
            // name; if no gate matches, the player stays where they are.
            Space space = Game.GetSpace(target);

            foreach (JumpGate item in space.FindObjectByType(typeof(JumpGate)))
            {
                if (item.Destination == mSector.Name)
                {
                    // The player leaves this sector before being added to the target.
                    this.RemoveCamera(player);
                    space.AddPlayer(player, item);
                    break;
                }
            }
        }

        /// <summary>
        /// Generates positions based on sector radius.
        /// </summary>
        /// <param name="count">Amount of random positions to generate.</param>
        /// <returns>A collection of random positions.</returns>
        public Vector2[] GetRandomPositions(int count)
        {
            byte[] bytes = new byte[count];
            Objects.Miscellaneous.SalvagerRandom rand = Configuration.Random;
            rand.NextBytes(bytes);

            Vector2[] list = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                // Angles are evenly spaced, each step a (i + 1) / count share of a full turn from
                // (0, 1), and distance is random between 0 and the sector radius; example: a count
                // of 4 gives four angles a quarter turn apart; a count of 0 gives an empty array.
                list[i] = Vector2.TransformNormal(new Vector2(0F, 1F), Matrix.CreateRotationZ((i + 1F) / count * MathHelper.TwoPi));
                list[i] *= (float)Configuration.Random.NextDouble() * mSector.Radius;
            }

            return list;
        }

        /// <summary>
        /// Adds a group of fighter pilots to the space map.
        /// </summary>
        /// <param name="count">Amount of fighter pilots to add.</param>
        /// <param name="level">The level of the fighters generated.</param>
        public void AddFighters(int count, int level, bool async)
        {
            // The work is wrapped in a delegate so it can run on a background thread or inline.
            SalvagerAsyncOperation thread = delegate
            {
                int[] levels = new int[count];
                for (int i = 0; i < count; i++)
                {
                    // Levels ramp up to the given level; example: a count of 4 and a level of 10
                    // give 2, 5, 8 and 10, since Math.Round rounds 2.5 to 2 and 7.5 to 8.
                    levels[i] = (int)System.Math.Round(((i + 1F) / count) * level);
                }

                Vector2[] positions = GetRandomPositions(count);

                for (int i = 0; i < count; i++)
                {
                    SpaceShip ship = DataManager.GetFighterAI(levels[i], this);
                    ship.Position = positions[i];
                    ship.Faction = "Pirate";
                    // Each fighter gets the Pirate faction and an AIFighter controller at its own
                    // level.
                    ship.SetController(new AIFighter(ship, levels[i]));
                    AddGameObject(ship);
                }
            };

            if (async)
            {
                // The level is passed as owner of the background operation.
                Game.SalvagerServices.BeginThread(this, thread);
            }
            else
            {
                thread();
            }

        }

        /// <summary>
        /// Removes all AI controlled ships.
        /// </summary>
        public void RemoveFighters()
        {
            // Destroys every ship with an AIController, not only those made by AddFighters.
            foreach (SpaceShip item in FindObjectByType(typeof(SpaceShip)))
            {
                if (item.GetController() is Objects.GameObjects.Controllers.AIController)
                {
                    item.Destroy();
                }
            }
        }

        /// <summary>
        /// Adds a group of sparkle debris to the space map.
        /// </summary>
        /// <param name="count">Amount of debris to add.</param>
        public void AddDebris(int count, bool async)
        {
            SalvagerAsyncOperation thread = delegate
            {
                // One FieldSpawner gets the salvage factory and the count and makes the pieces
                // itself.
                FieldSpawner spawner = new FieldSpawner(delegate
                    {
                        return new Salvage(Vector2.Zero, null, this);
                    }, this, count);

                AddGameObject(spawner);
            };

            if (async)
            {
                Game.SalvagerServices.BeginThread(this, thread);
            }
            else
            {
                thread();
            }
        }

        /// <summary>
        /// Removes all sparkle debris.
        /// </summary>
        public void RemoveDebris()
        {
            // Destroys the spawners that AddDebris created.
            foreach (FieldSpawner item in FindObjectByType(typeof(FieldSpawner)))
            {
                item.Destroy();
            }
        }

        /// <summary>
        /// Adds a collection of beacons to the space map.
        /// </summary>
        /// <param name="density">Density of the beacons to add.</param>
        public void AddBeacons(float density, bool async)
        {
            SalvagerAsyncOperation thread = delegate
            {
                // Example: a density of 0.5 gives 16 beacons; Reset never adds beacons, it only
                // removes them for Barren sectors.
                int count = (int)System.Math.Round(density * 32);

                Vector2[] positions = GetRandomPositions(count);
                for (int i = 0; i < count; i++)
                {
                    Beacon beacon = new Beacon(Vector2.Zero, this);
                    beacon.Position = positions[i];
                    AddGameObject(beacon);
                }
            };

            if (async)
            {
                Game.SalvagerServices.BeginThread(this, thread);
            }
            else
            {
                thread();
            }
        }

        /// <summary>
        /// Removes all beacons from the space map.
        /// </summary>
        public void RemoveBeacons()
        {
            foreach (Beacon item in FindObjectByType(typeof(Beacon)))
            {
                item.Destroy();
            }
        }

        /// <summary>
        /// Adds a group of asteroids to the space map.
        /// </summary>
        /// <param name="count">Amount of asteroids to add.</param>
        public void AddAsteroids(int count, bool async)
        {
            SalvagerAsyncOperation thread = delegate
            {
                // One BeltSpawner gets the asteroid factory and the count, just as AddDebris uses
                // FieldSpawner.
                BeltSpawner spawner = new BeltSpawner(delegate
                {
                    return new Asteroid(Vector2.Zero, this);
                }, this, count);

                AddGameObject(spawner);
            };

            if (async)
            {
                Game.SalvagerServices.BeginThread(this, thread);
            }
            else
            {
                thread();
            }
        }

        /// <summary>
        /// Removes all asteroids from the space world.
        /// </summary>
        public void RemoveAsteroids()
        {
            // Destroys the spawners that AddAsteroids created.
            foreach (BeltSpawner item in FindObjectByType(typeof(BeltSpawner)))
            {
                item.Destroy();
            }
        }
    }
}
