/*
 * Runs a game level as a component that owns a set of cameras. Each camera is drawn in its own
 * viewport, and a timed pass hides and disables every drawable object, then turns back on those
 * inside some camera's view. Cameras are added and removed under a lock. Adding a camera hooks the
 * level's PreRender and PostRender into that camera's events, and the level enables itself when it
 * has cameras and disables itself when the last one is removed. Readers go through ForEachCamera,
 * which copies the list under the lock, so callers can loop and even remove cameras without
 * holding it. Sound volume falls off with distance from the master player's ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Components
{
    /// <summary>
    /// Subclasses supply PreRender and PostRender, which AddCamera attaches to each camera's render
    /// events and RemoveCamera detaches.
    /// </summary>
    public abstract class Level : SalvagerComponent
    {
        /// <summary>
        /// Every method here that reads or changes this list holds mCamerasLock, except Dispose.
        /// </summary>
        private List<Camera> mCameras;
        private ThreadLock mCamerasLock;
        /// <summary>
        /// Seconds gathered since the last visibility pass; Update resets it to zero after each
        /// pass.
        /// </summary>
        private float mPlayerCheckAlarmCurrent;
        /// <summary>
        /// Seconds between visibility passes; subclasses can change it through the protected
        /// setter.
        /// </summary>
        private float mPlayerCheckAlarmMax;

        protected abstract void PreRender(Camera camera, SpriteBatch renderer);
        protected abstract void PostRender(Camera camera, SpriteBatch renderer);

        public SalvagerGame Game
        {
            get
            {
                return (SalvagerGame)base.Game;
            }
        }

        public float PlayerCheckAlarmMax
        {
            get
            {
                return mPlayerCheckAlarmMax;
            }
            protected set
            {
                mPlayerCheckAlarmMax = value;
            }
        }

        public Level(SalvagerGame game)
            : base(game)
        {
            mCameras = new List<Camera>(0);
            mCamerasLock = new ThreadLock();
            mCamerasLock.Initialise(mCameras);
            mPlayerCheckAlarmCurrent = 0.0f;
            // A quarter second between passes, so at 60 frames per second a pass runs about every
            // 15 frames.
            mPlayerCheckAlarmMax = 0.25f;
        }

        public override void Update(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            mPlayerCheckAlarmCurrent += delta;

            // For example, with 0.25 as the maximum and frames of about 0.0167 seconds, the
            // fifteenth frame brings the total to 0.25 or just above, and the pass runs.
            if (mPlayerCheckAlarmCurrent >= mPlayerCheckAlarmMax)
            {
                // The pass gets the gathered time, not the frame's delta. Resetting to zero drops
                // any overshoot, so a total of 0.26 starts the next wait at 0, not 0.01.
                PlayerCheck(mPlayerCheckAlarmCurrent);
                mPlayerCheckAlarmCurrent = 0.0f;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Each camera gets its own viewport and its own sprite batch pass, so split screens
            // are drawn one after another.
            foreach (Camera camera in ForEachCamera())
            {
                GraphicsDevice.Viewport = camera.Viewport;
                camera.PreRender(SpriteBatch);

                // Sprites are sorted front to back by layer depth and drawn with point sampling,
                // through the camera's zoom transform.
                SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, camera.GetZoomCamera());
                // The object list is fetched again for each camera, so each camera draws the
                // objects present at the moment it is drawn.
                GameObject[] myObjects = GetObjectsAsArray();
                foreach (GameObject g in myObjects)
                {
                    g.Render(SpriteBatch);
                }
                SpriteBatch.End();

                camera.PostRender(SpriteBatch);
            }
            // The default viewport is put back, so drawing after the level is not clipped to the
            // last camera.
            GraphicsDevice.Viewport = SpaceSalvagerBeta.Managers.Configuration.DefaultViewport;
        }

        /// <summary>
        /// Turns every drawable object off, then turns it back on only if its rounded position
        /// falls inside the world rectangle seen by at least one camera. Cameras only ever enable
        /// objects, so an object in view of any camera stays on.
        /// </summary>
        protected virtual void PlayerCheck(float delta)
        {
            GameObjectUpdater c = null;

            // Everything is switched off first. Without this, objects that left every view would
            // keep updating and drawing.
            ExecuteObjectsInParallel(typeof(DrawableObject), delegate(GameObject obj)
            {
                DrawableObject drawable = obj as DrawableObject;
                drawable.Enabled = false;
                if(drawable.RenderComponent != null)
                {
                    drawable.RenderComponent.Visible = false;
                }
            });

            {
                Rectangle playerBounds = Rectangle.Empty;
                foreach(Camera cam in ForEachCamera())
                {
                    // The visible world area is the viewport size divided by zoom, centred on the
                    // camera's target. A 1280 by 720 viewport at zoom 2 gives 640 by 360; with the
                    // target at (1000, 500) the rectangle starts at (680, 320).
                    playerBounds = cam.Viewport.Bounds;
                    playerBounds.Width = (int)Math.Round(playerBounds.Width / cam.Zoom);
                    playerBounds.Height = (int)Math.Round(playerBounds.Height / cam.Zoom);
                    playerBounds.X = (int)Math.Round(cam.Target.Position.X - playerBounds.Width * 0.5f);
                    playerBounds.Y = (int)Math.Round(cam.Target.Position.Y - playerBounds.Height * 0.5f);

                    // The delegate is built once and reused for every camera. It reads the
                    // captured playerBounds variable, not a copy, when it runs, so each parallel
                    // pass tests against the rectangle set just before that pass.
                    if(c == null)
                    {
                        c = delegate(GameObject obj)
                        {
                            DrawableObject drawable = obj as DrawableObject;
                            // Each call has its own position, as the objects are tested in parallel.
                            Point objectPosition = Point.Zero;
                            try
                            {
                                // Each object is locked while its position is read and its flags
                                // are set, since the objects are handled in parallel.
                                obj.Lock();
                                objectPosition.X = (int)Math.Round(drawable.Position.X);
                                objectPosition.Y = (int)Math.Round(drawable.Position.Y);

                                // Rectangle.Contains counts the left and top edges but not the
                                // right and bottom, so an object exactly on the right or bottom
                                // edge stays off.
                                if (playerBounds.Contains(objectPosition))
                                {
                                    obj.Enabled = true;
                                    if (drawable.RenderComponent != null)
                                    {
                                        drawable.RenderComponent.Visible = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // If reading the object fails, it is switched back on, so that an
                                // error never leaves an object hidden.
                                Game.Log(e.ToString());

                                obj.Enabled = true;
                                if (drawable.RenderComponent != null)
                                {
                                    drawable.RenderComponent.Visible = true;
                                }
                            }
                            finally
                            {
                                // The unlock is in finally, so the object is released even when
                                // the test throws.
                                obj.Unlock();
                            }
                        };
                    }

                    ////////Enable game objects in range for each player
                    ExecuteObjectsInParallel(typeof(DrawableObject), c);
                }
            }
        }

        public void PlaySoundEffect(string name, DrawableObject sender)
        {
            // The sound plays only when the sender is within hearing range of the master player.
            // Pitch and pan are always zero.
            float volume = GetSoundVolume(sender);
            if (volume > 0.0f)
            {
                SoundManager.GetSoundEffect(name).Play(volume, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// This is an iterator, so the lock is taken when enumeration starts, not when the method
        /// is called. The lock is released before any camera is handed out, so loop bodies may add
        /// or remove cameras.
        /// </summary>
        public IEnumerable<Camera> ForEachCamera()
        {
            Camera[] cameras;
            try
            {
                mCamerasLock.Lock();
                cameras = mCameras.ToArray();
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
                // On failure the loop simply sees no cameras.
                cameras = new Camera[0];
            }
            finally
            {
                mCamerasLock.Unlock();
            }
            foreach (Camera c in cameras)
            {
                yield return c;
            }
        }

        /// <summary>
        /// Counts distinct players, so two split-screen cameras following the same player count as
        /// one. Returns -1 if an exception is thrown.
        /// </summary>
        public int GetPlayerCount()
        {
            try
            {
                mCamerasLock.Lock();
                List<LocalPlayer> players = new List<LocalPlayer>();

                foreach(Camera c in mCameras)
                {
                    if (!players.Contains(c.Player))
                    {
                        players.Add(c.Player);
                    }
                }
                return players.Count;
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
                return -1;
            }
            finally
            {
                mCamerasLock.Unlock();
            }
        }

        public float GetSoundVolume(DrawableObject sender)
        {
            // Only the first camera whose player is the master player is used; the break after the
            // range test stops the search even when the sender is out of range.
            foreach(Camera playerCamera in ForEachCamera())
            {
                if (playerCamera.Player.IsMasterPlayer())
                {
                    // Squared distances are compared with the squared range, so no square root is
                    // taken.
                    float distance = playerCamera.Player.GetPlayerShip().FindDistanceSquared(sender);
                    float target = playerCamera.Player.GetSoundRange();
                    target *= target;

                    if (distance < target)
                    {
                        // Volume is tan of (1 - d²/r²)·π/4, times the effects volume. At distance
                        // 0 this is tan(π/4) = 1, full volume. At half the range, d²/r² is 0.25
                        // and the factor is tan(0.1875π), about 0.67. At the edge of the range it
                        // falls to 0.
                        float volume = (float)Math.Tan((1.0f - distance / target) * MathHelper.PiOver4) * SoundManager.EffectsVolume;
                        return volume;
                    }
                    break;
                }
            }
            return 0.0f;
        }

        /// <summary>
        /// Returns false if the camera is already present or an error is logged. On success, the
        /// level's render hooks are subscribed to the camera's events.
        /// </summary>
        public virtual bool AddCamera(Camera obj)
        {
            try
            {
                mCamerasLock.Lock();
                if (mCameras.Contains(obj))
                {
                    return false;
                }
                mCameras.Add(obj);
                obj.PreRenderEvent += new Camera.RenderEvent(PreRender);
                obj.PostRenderEvent += new Camera.RenderEvent(PostRender);
                return true;
            }
            catch (Exception e)
            {
                Game.Log(e.ToString());
                return false;
            }
            finally
            {
                // This runs on every exit, including an early return for a duplicate, and enables
                // the level and makes it visible whenever it holds any camera.
                if (!Enabled && mCameras.Count > 0)
                {
                    Enabled = true;
                    Visible = true;
                }
                mCamerasLock.Unlock();
            }
        }

        public virtual bool RemoveCamera(Camera obj)
        {
            try
            {
                mCamerasLock.Lock();
                // Every entry equal to obj is removed. The handlers are detached only if at least
                // one entry went.
                if (mCameras.RemoveAll(delegate(Camera compare)
                {
                    return obj == compare;
                }) > 0)
                {
                    obj.PreRenderEvent -= new Camera.RenderEvent(PreRender);
                    obj.PostRenderEvent -= new Camera.RenderEvent(PostRender);
                    return true;
                }
                return false;
            }
            catch(Exception e)
            {
                Game.Log(e.ToString());
                return false;
            }
            finally
            {
                // Once the last camera is gone, the level stops updating and drawing.
                if (Enabled && mCameras.Count <= 0)
                {
                    Enabled = false;
                    Visible = false;
                }
                mCamerasLock.Unlock();
            }
        }

        /// <summary>
        /// Removes every camera following the player. It loops over a copy of the list, so removing
        /// cameras during the loop is allowed, and it reports whether any camera matched.
        /// </summary>
        public bool RemoveCamera(LocalPlayer player)
        {
            bool removed = false;
            foreach(Camera camera in ForEachCamera())
            {
                if (camera.Player == player)
                {
                    removed = true;
                    RemoveCamera(camera);
                }
            }
            return removed;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The list is emptied and both references are dropped, so camera methods must not
                // be called after disposal.
                mCameras.Clear();
                mCameras = null;
                mCamerasLock = null;
            }
        }
    }
}
