/*
 * Runs the radar HUD. It shows screen-space pointers toward mappable objects in the player's
 * sector, a label block for the pointer nearest the ship's heading, and flight-mode and speed
 * text. It also draws a world-space underlay of rings around nearby objects. PlayerChangedSectors
 * rebuilds the pointer list from the new sector and subscribes to its add and remove events and to
 * the player camera's pre-render event, after which AddArrow and RemoveArrow keep the list
 * current. Update picks the heading label and advances a two-second timer whose sine pulse drives
 * the radiation warning fade and enemy ship colours. Draw shows either the pointers and labels or
 * the radiation warning, not both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Space;
using static SpaceSalvagerBeta.Components.SalvagerComponent;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.GameObjects.Controllers;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay
{
    public class MapDisplay : HUDComponent
    {
        #region Fields
        /// <summary>
        /// Half-width of the cone around the ship's heading, PI/16 or about 0.196 radians, inside
        /// which a pointer's distance text is shown in the centre labels.
        /// </summary>
        private const float Boundaries = (float)(Math.PI * 0.0625);
        private const float MinDistanceSquared = 1000;
        /// <summary>
        /// Length in seconds of the radar pulse cycle that mUpdateTimer wraps on.
        /// </summary>
        private const float UpdateTime = 2;
        /// <summary>
        /// Base layer depth for pointers; AddArrow nudges it up or down per target kind.
        /// </summary>
        private const float PointerDepth = 0.89996f;

        /// <summary>
        /// Only objects whose type matches one of these, as checked by CheckIsMappableType, get a
        /// pointer.
        /// </summary>
        private static System.Type[] mMappableTypes = new System.Type[]
        {
            typeof(Asteroid),
            typeof(Salvage),
            typeof(SpaceShip),
            typeof(Beacon),
            typeof(OrbitalObject)
        };

        /// <summary>
        /// Screen-centre anchor that owns every pointer and the radiation warning; ticking and
        /// rendering it drives them all.
        /// </summary>
        private DrawableObject mRootRenderObject;
        private List<MapPointer> mMapPointers;
        private MapWarning mRadiationWarning;

        private Space mCurrentLocation;
        /// <summary>
        /// The handlers are kept in fields so that the same delegate instances can be unsubscribed
        /// from the old sector on the next sector change.
        /// </summary>
        private EventHandler<ObjectsChangedEventArgs> mOnObjectAdded;
        private EventHandler<ObjectsChangedEventArgs> mOnObjectRemoved;
        private float mUpdateTimer;
        /// <summary>
        /// Three centre-label lines, refilled each Update; an empty first entry means Draw shows no
        /// labels.
        /// </summary>
        private string[] mLabels;
        private ThreadLock mRouteLock;
        #endregion

        #region Constructor
        public MapDisplay(HUD owner, float depth) : base(owner, depth, new Buttons[] { Buttons.LeftStick }, Keys.V)
        {
            owner.OnOverlayToggled += (a, b) =>
                {
                    this.Enabled = !this.Enabled;
                    this.Visible = !this.Visible;
                };

            this.mUpdateTimer = 0;
            this.TickAlarm = 0;
            this.mMapPointers = new List<MapPointer>(0);
            this.mLabels = new string[3];
            this.mRouteLock = new ThreadLock();
            this.mRouteLock.Initialise("Route Lock");

            // Map is drawn about a central axis
            this.mRootRenderObject = new DrawableObject(new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height) * 0.5f, owner);
            // Only drawable objects can get a pointer; anything else added to the sector is
            // ignored.
            this.mOnObjectAdded = 
                (sender, args) =>
                {
                    if (args.Object is DrawableObject)
                    {
                        this.AddArrow(args.Object as DrawableObject);
                    }
                };

            this.mOnObjectRemoved = 
                (sender, args) => 
                {
                    if (args.Object is DrawableObject)
                    {
                        this.RemoveArrow(args.Object as DrawableObject);
                    }
                };

            // Attached to the same root as the pointers, but while it is visible Draw renders it
            // alone in their place.
            this.mRadiationWarning = new MapWarning(owner.Owner.GetPlayerShip(), owner.CentreRadius, "Arrow", this.mRootRenderObject, 0.99996f);
            this.mRootRenderObject.AttachComponent(this.mRadiationWarning);

            // Off until called
            this.Enabled = false;
            this.Visible = false;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Perform any necessary CPU calculations
        /// </summary>
        protected override void Update(float delta)
        {
            this.mUpdateTimer += delta;

            // Wraps every UpdateTime seconds; GetRadarAlpha maps the position within this cycle to
            // a pulse.
            if (this.mUpdateTimer >= UpdateTime)
            {
                this.mUpdateTimer = 0;
            }

            // Cleared every frame, so labels show only while some pointer lies inside the heading
            // cone in this frame.
            this.ChangeLabelText(string.Empty, string.Empty, string.Empty);

            // Change Mechanics inside map point
            float playerRotation = 0;
            // Without a ship the heading counts as 0.
            if (this.Owner.Owner.GetPlayerShip() != null)
            {
                  playerRotation = this.Owner.Owner.GetPlayerShip().TargetRotation;
            }

            float offset = Boundaries;

            foreach (MapPointer mapPointer in this.mMapPointers)
            {
                if (!mapPointer.Visible || string.IsNullOrEmpty(mapPointer.Text))
                {
                    continue;
                }

                // Change position inside map to target position
                float direction = Tools.Vector2ToRadians(mapPointer.Offset) - playerRotation;

                // The heading-relative angle is tested against the cone. For example, a target at
                // 0.1 rad while heading 0 lies inside the ±0.196 cone, so its distance text fills
                // the labels.
                if (direction < offset && direction > -offset)
                {
                    direction = (offset < 0) ? offset : -offset;

                    string[] text = mapPointer.GetDistanceText().Split('\n');

                    // Up to three lines of the distance text fill the labels in order; text with
                    // more lines leaves the labels blank.
                    switch (text.Length)
                    {
                        case 0:
                            this.ChangeLabelText(string.Empty, string.Empty, string.Empty);
                            break;
                        case 1:
                            this.ChangeLabelText(text[0], string.Empty, string.Empty);
                            break;
                        case 2:
                            this.ChangeLabelText(text[0], text[1], string.Empty);
                            break;
                        case 3:
                            this.ChangeLabelText(text[0], text[1], text[2]);
                            break;
                        default:
                            break;
                    }

                    // The first pointer in list order that falls inside the cone wins; later ones
                    // are not checked.
                    break;
                }
            }

            this.mRootRenderObject.Tick(delta);

            // The warning fade follows the same sine pulse as the radar.
            this.mRadiationWarning.Fade = this.GetRadarAlpha();
        }

        /// <summary>
        /// Draw GPU calculations
        /// </summary>
        protected override void Draw(SpriteBatch renderer)
        {
            renderer.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.Identity);
            {
                SpriteFont font = FontManager.GetFont("QuartzMS").Big;
                Color colour = Color.White;
                Vector2 center = new Vector2(Owner.GraphicsDevice.Viewport.Width, Owner.GraphicsDevice.Viewport.Height) * 0.5f;

                // Pointers and labels are drawn only while the radiation warning is hidden;
                // otherwise the warning replaces them.
                if (!this.mRadiationWarning.Visible)
                {
                    this.mRootRenderObject.Render(renderer);

                    // Draw additional hud components
                    if (!string.IsNullOrEmpty(this.mLabels[0]))
                    {
                        Vector2 vector = center;
                        // Labels start one line below the top of the centre ring. Each line is
                        // centred horizontally and steps down by its own measured height.
                        vector.Y -= Owner.CentreRadius - font.MeasureString("A").Y;
                        foreach (string line in this.mLabels)
                        {
                            renderer.DrawString(font, line, new Vector2(vector.X - (font.MeasureString(line).X * 0.5f), vector.Y), colour, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                            vector.Y += font.MeasureString(line).Y;
                        }
                    }
                }
                else
                {
                    this.mRadiationWarning.Render(renderer);
                }

                string drawLine = string.Empty;
                center.Y = Owner.GraphicsDevice.Viewport.Height * 0.5f;
                // Mode and speed text sit inside the bottom of the centre ring, starting three
                // line heights above its lower edge.
                center.Y += Owner.CentreRadius - font.MeasureString("A").Y * 3;

                // Draw Flight and Combat mode
                drawLine = this.Owner.Owner.Player.NaturalDeceleration ? "Flight Mode" : "Combat Mode";

                center.X = ((float)Owner.GraphicsDevice.Viewport.Width - font.MeasureString(drawLine).X) * 0.5f;
                renderer.DrawString(font, drawLine, center, colour, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

                // Draw Velocity
                drawLine = this.Owner.Owner.GetPlayerShip().Velocity.Length().ToString("0.00") + " m/s";

                // Speed goes one line below the mode text. It is the velocity length shown with
                // two decimals, so a velocity of (3, 4) reads 5.00 m/s.
                center.Y += font.MeasureString(drawLine).Y;
                center.X = ((float)Owner.GraphicsDevice.Viewport.Width - font.MeasureString(drawLine).X) * 0.5f;
                renderer.DrawString(font, drawLine, center, colour, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

            }
            renderer.End();
        }
        #endregion

        #region Changing Viewports and undocking
        /// <summary>
        /// Called by HUD when a player is changing sector camera (does not stop being drawn)
        /// </summary>
        public override void PlayerChangedSectors()
        {
            // Detaches from the previous sector's events and this player's camera first. Handlers
            // from an old sector then never fire, and RenderUnderlay is not hooked twice.
            if (this.mCurrentLocation != null)
            {
                this.mCurrentLocation.ObjectAdded -= this.mOnObjectAdded;
                this.mCurrentLocation.ObjectRemoved -= this.mOnObjectRemoved;

                foreach (Camera camera in this.mCurrentLocation.ForEachCamera())
                {
                    if (camera.Player == this.Owner.Owner)
                    {
                        // On Player calls remove me
                        camera.PreRenderEvent -= this.RenderUnderlay;
                        break;
                    }
                }
            }

            // Reset the timer so we're not doing this every frame
            this.mCurrentLocation = this.Owner.Owner.ComponentOwner;
            // A full cycle makes the next Update wrap the timer to 0, restarting the pulse at zero
            // alpha.
            this.mUpdateTimer = UpdateTime;

            // Old pointers are detached and destroyed before the list is cleared and rebuilt from
            // every drawable object in the new sector.
            foreach (MapPointer mapPointer in this.mMapPointers)
            {
                this.mRootRenderObject.DetachComponent(mapPointer);
                mapPointer.Destroy();
            }

            this.mMapPointers.Clear();
            foreach (DrawableObject drawableObject in this.mCurrentLocation.FindObjectByType(typeof(DrawableObject)))
            {
                this.AddArrow(drawableObject);
            }

            // AddArrow skips targets that already have a pointer, so an object that is both found
            // by the scan and reported by ObjectAdded still gets only one.
            this.mCurrentLocation.ObjectAdded += this.mOnObjectAdded;
            this.mCurrentLocation.ObjectRemoved += this.mOnObjectRemoved;

            foreach (Camera camera in this.mCurrentLocation.ForEachCamera())
            {
                if (camera.Player == this.Owner.Owner)
                {
                    // Only the first camera belonging to this player gets the underlay.
                    camera.PreRenderEvent += this.RenderUnderlay;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Called by HUD when a player changes viewports (multiplayer for later)
        /// </summary>
        public override void PlayerChangedViewports()
        {
        }

        /// <summary>
        /// Called by HUD when the player has undocked
        /// </summary>
        public override void PlayerUndocked()
        {
            this.Enabled = false;
            this.Visible = false;   
        }

        /// <summary>
        /// Gets the radar scanner alpha
        /// </summary>
        private float GetRadarAlpha()
        {
            // Computes sin(PI * t / 2) over the two-second cycle: 0 at 0 s, 1 at 1 s and back to 0
            // at 2 s; at 0.5 s it is about 0.71.
            return (float)Math.Sin((this.mUpdateTimer / UpdateTime) * Math.PI);
        }
        #endregion

        #region Add/Remove Arrow
        /// <summary>
        /// Set up an array pointer on the map
        /// </summary>
        private void AddArrow(DrawableObject obj)
        {
            // Check whether its something mappable
            if (!this.CheckIsMappableType(obj))
            {
                return;
            }

            // Beacons already visited get no pointer.
            if (obj is Beacon)
            {
                if (((Beacon)obj).Visited)
                {
                    return;
                }
            }

            try
            {
                // Returns inside the try still pass through finally, so the lock is released on
                // every path.
                this.Lock();

                // One pointer per target.
                foreach (MapPointer mapPointer in this.mMapPointers)
                {
                    if (mapPointer.Target == obj)
                    {
                        return;
                    }
                }

                // Find routes to the player's station and destination
                List<Tuple<string, string>> destinationNames = new List<Tuple<string, string>>();
                {
                    // Each entry pairs a label with the first sector of the returned route;
                    // further down, a jump gate whose destination equals that sector is
                    // highlighted.
                    SectorData[] route = this.GetRoute(this.Owner.Owner.ComponentOwner.Sector.Name, this.Owner.Owner.Player.Station);
                    if (route.Length > 0)
                    {
                        destinationNames.Add(new Tuple<string, string>("Station - " + this.Owner.Owner.Player.Station, route[0].Name));
                    }

                    route = this.GetRoute(this.Owner.Owner.ComponentOwner.Sector.Name, this.Owner.Owner.Destination);
                    if (route != null && route.Length > 0)
                    {
                        destinationNames.Add(new Tuple<string, string>("Destination - " + route[route.Length - 1].Name, route[0].Name));
                    }

                    int count = 0;
                    foreach (Mission mission in this.Owner.Owner.ForEachMission())
                    {
                        route = this.GetRoute(this.Owner.Owner.ComponentOwner.Sector.Name, mission.Destination.Name);
                        if (route.Length > 0)
                        {
                            // Missions are numbered from 1 in the label, as in "Mission [1] - 3
                            // Jumps", where the jump count is the route length including the
                            // destination sector.
                            destinationNames.Add(new Tuple<string, string>("Mission " + (++count).ToString("[0]") + " - " + route.Length + " Jumps", route[0].Name));
                        }
                    }
                }

                string texture = "TriangleBlue";
                string text = string.Empty;

                // Depth layers pointers by kind. Enemy AI ships sit at base minus 0.0001, plain
                // targets at base, jump gates at base plus 0.0001 with another 0.0001 per matching
                // route, and stations at base plus 0.0002. JumpGate is tested before Interactable,
                // so a gate takes its own branch.
                float depth = PointerDepth;
                // Change the texture to reflect a jumpgate
                if (obj is JumpGate)
                {
                    JumpGate jumpGate = obj as JumpGate;
                    texture = "TriangleGreen";
                    text = jumpGate.Destination;

                    depth += 0.0001f;
                    foreach (Tuple<string, string> destinationName in destinationNames)
                    {
                        // Every matching route overwrites the label, so when several routes leave
                        // through one gate the last match's label is shown and the depth rises
                        // once per match.
                        if (destinationName.Item2 == jumpGate.Destination)
                        {
                            texture = "TriangleWhite";
                            text = jumpGate.Destination + '\n' + destinationName.Item1;

                            depth += 0.0001f;
                        }
                    }
                }
                else if (obj is Interactable)
                {
                    text = "Station";

                    depth += 0.0002f;
                }
                else if (obj is SpaceShip && 
                    ((SpaceShip)obj).GetController() is AIController)
                {
                    texture = "TriangleRed";

                    depth -= 0.0001f;
                }
                // Mark where we want to be
                MapPointer arrow = new MapPointer(this.Owner.CentreRadius, this.Owner.Owner.GetPlayerShip(), obj, text, texture, this.mRootRenderObject, depth);

                this.mMapPointers.Add(arrow);
                this.mRootRenderObject.AttachComponent(arrow);
            }
            catch (Exception e)
            {
                // Failures are logged and the pointer is skipped; finally still releases the lock.
                Owner.Game.Log(e.ToString());
            }
            finally
            {
                this.Unlock();
            }
        }

        /// <summary>
        /// Removes the arrow pointer to an overlay on the map
        /// </summary>
        public void RemoveArrow(DrawableObject obj)
        {
            // remove arrows
            // Check if in map array pointing at me. Remove if so
            try
            {
                this.Lock();

                // Stepping the index back after RemoveAt stops the element that shifted into slot
                // i from being skipped, so every pointer for the target is removed.
                for (int i = 0; i < this.mMapPointers.Count; i++)
                {
                    if (this.mMapPointers[i].Target == obj)
                    {
                        this.mRootRenderObject.DetachComponent(this.mMapPointers[i]);
                        this.mMapPointers.RemoveAt(i);
                        i--;
                    }
                }
            }
            catch (Exception e)
            {
                Owner.Game.Log(e.ToString());
            }
            finally
            {
                this.Unlock();
            }
        }
        #endregion

        #region Map Helper
        /// <summary>
        /// Change text on labels
        /// </summary>
        private void ChangeLabelText(string first, string second, string third)
        {
            this.mLabels[0] = first;
            this.mLabels[1] = second;
            this.mLabels[2] = third;
        }

        /// <summary>
        /// Checks whether something is an allowed type to have arrows appear for
        /// </summary>
        private bool CheckIsMappableType(GameObject obj)
        {
            foreach (Type type in mMappableTypes)
            {
                // A match against any one of the mappable types is enough.
                if (Tools.CheckTypeIsSubClassOf(type, obj.GetType()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the correct colour to represent the object on the map
        /// </summary>
        private Color GetTargetColour(DrawableObject obj, ref float radius)
        {
            // Get default radius as size from centre-extent of object
            radius = new Vector2(obj.RenderComponent.GetBounds().Width, obj.RenderComponent.GetBounds().Height).Length() * 0.5f;
            // The default radius is half the bounds' diagonal, so a 30 by 40 bounds gives 25; only
            // ships replace it.
            Rectangle source;

            // Return a colour & radius (determined by source) if we know the type
            if (obj is Resource)
            {
                // Resources other than asteroids and salvage fall through to Transparent.
                if (obj is Asteroid)
                {
                    return Color.Brown;
                }
                else if (obj is Salvage)
                {
                    return Color.Silver;
                }
            }
            else if (obj is Interactable)
            {
                if (obj is JumpGate)
                {
                    return Color.DarkGreen;
                }

                return Color.DarkBlue;
            }
            else if (obj is SpaceShip)
            {
                source = obj.RenderComponent.GetBounds();
                // Ships use three quarters of their longer side instead, so a 40 by 20 ship gives
                // 30.
                radius = (source.Width > source.Height) ? source.Width : source.Height;
                radius = radius * 0.75f;

                if ((obj as SpaceShip).Faction == this.Owner.Owner.GetPlayerShip().Faction)
                {
                    return Color.LightBlue;
                }

                // Ships of another faction are red faded by the radar pulse, so they blink in step
                // with the timer.
                return Tools.PremultiplyAlpha(Color.Red, this.GetRadarAlpha());
            }

            // Else, return transparent (not drawing object)
            return Color.Transparent;
        }

        /// <summary>
        /// Returns the route between two sectors
        /// </summary>
        private SectorData[] GetRoute(string start, string destination)
        {
            // With no destination the route is empty, and callers then add no entry.
            if (string.IsNullOrEmpty(destination))
            {
                return new SectorData[0];
            }

            List<SectorData> checkRoute = new List<SectorData>(DataManager.FindRoute(start, destination));
            // The destination sector is appended, so any non-empty destination yields at least one
            // entry and the last entry is the destination.
            checkRoute.Add(DataManager.GetSector(destination));

            return checkRoute.ToArray();
        }
        #endregion

        #region Map Underlay (on top of sectors)
        /// <summary>
        /// For underlay of map
        /// </summary>
        private void RenderUnderlay(Camera camera, SpriteBatch renderer)
        {
            // Hooked to the camera's pre-render event, so this is called even while the map is
            // off; the visibility check stops any drawing then.
            if (!this.Visible)
            {
                return;
            }

            // Uses the camera's zoom matrix, so the positions and sizes below are in world units.
            renderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null, null, camera.GetZoomCamera());
            {
                Rectangle source = Rectangle.Empty;
                Texture2D circle = null;

                // Calcualte square of radius of camera to target for an optimal check
                float radius = ((camera.Viewport.Width > camera.Viewport.Height) ? camera.Viewport.Width : camera.Viewport.Height);
                // Squared distances avoid a square root. For a 1280 by 720 viewport at zoom 0.5
                // the limit is 1280 squared over 0.5, which is 3,276,800, or about 1,810 units.
                radius *= radius;

                // Camera zoom is 0-1 anomaly
                radius /= camera.Zoom;

                foreach (DrawableObject drawableObject in this.mCurrentLocation.FindObjectByType(typeof(DrawableObject)))
                {
                    float distance = Vector2.DistanceSquared(camera.Target.Position, drawableObject.Position);
                    // Skips objects beyond that range, the player's own ship and objects without a
                    // collision component.
                    if (distance >= radius || drawableObject == camera.Player.GetPlayerShip() || drawableObject.CollisionComponent == null)
                    {
                        continue;
                    }

                    float size = 0;
                    // The size comes back by reference from GetTargetColour; unlisted kinds come
                    // back Transparent and leave no visible mark.
                    Color colour = this.GetTargetColour(drawableObject, ref size);

                    // Render Radius is always the same, so we return size by reference
                    int renderRadius = Tools.CalculateWidth(size);

                    // First Arc is the starting angle
                    float firstArc = ((float)Math.PI * 0.25f);

                    // Rotate it on an angle based on time
                    float rotation = firstArc + ((float)Configuration.GameTime.TotalGameTime.TotalSeconds * MathHelper.TwoPi) * 0.25f;

                    if (drawableObject is Pawn)
                    {
                        ((Pawn)drawableObject).RenderHealth(renderer, renderRadius, size);
                    }

                    circle = TextureManager.GetSpriteData("fuzzy_circle", out source, out source);
                    // Draws a full ring around the object at radius size.
                    DrawManager.DrawCircle(renderer, circle, colour, renderRadius, drawableObject.Position, size, (float)(Math.PI * 2), 0, true, source);

                    circle = TextureManager.GetSpriteData("filled_circle", out source, out source);
                    Vector2 center = new Vector2(source.Width, source.Height) * 0.5f;
                    // The marker dot orbits at distance size from the object, starting at PI/4 and
                    // turning a quarter turn per second of game time.
                    Vector2 vector = drawableObject.Position + (size * Vector2.TransformNormal(new Vector2(0, 1), Matrix.CreateRotationZ(rotation)));
                    // Scaling by renderRadius times 4 over the source size draws the dot 4 times
                    // renderRadius across, whatever the texture's size.
                    renderer.Draw(circle, vector, source, colour, 0, center, new Vector2(renderRadius * 4) / (center * 2), SpriteEffects.None, 0);
                }
            }
            renderer.End();
        }
        #endregion
    }
}
