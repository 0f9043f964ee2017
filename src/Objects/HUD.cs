/*
 * Runs the on-screen HUD for one local player: it keeps a list of HUD components, ticks them in
 * parallel each update and renders them after drawing the HUD's own game objects through this
 * player's cameras. Player events such as a sector change, undocking or a viewport change are
 * passed to every component, each followed by ForceUpdate. Text messages are created as
 * FadingMessage game objects added to the HUD, either stacked at a sender's position or placed
 * around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Components;
using Microsoft.Xna.Framework.Input;
using System.Threading.Tasks;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;
using SpaceSalvagerBeta.Objects.Menus;
using SpaceSalvagerBeta.Objects.HUDLibrary;

namespace SpaceSalvagerBeta.Objects
{
    public class HUD : SalvagerComponent
    {
        private LocalPlayer mOwner;

        public LocalPlayer Owner { get { return mOwner; } }

        private SpriteBatch mSpriteBatch;

        private List<HUDComponent> mComponents;

        /// <summary>
        /// A quarter of the default viewport height, not of this player's viewport; for example,
        /// 720 gives 180.
        /// </summary>
        public float CentreRadius { get { return Configuration.DefaultViewport.Height * 0.25f; } }

        private EventHandler mOnOverlayToggled;

        public EventHandler OnOverlayToggled
        {
            get { return mOnOverlayToggled; }
            set { mOnOverlayToggled = value; }
        }

        public SalvagerGame Game { get { return base.Game; } }

        public HUD(LocalPlayer owner)
            : base(owner.Game)
        {
            mOwner = owner;
            mSpriteBatch = new SpriteBatch(owner.Game.GraphicsDevice);
            mComponents = new List<HUDComponent>();

            mComponents.Add(new HUDLibrary.MapDisplay.MapDisplay(this, 0.1f));
            mComponents.Add(new HUDLibrary.CentralOverlay(this, 0.2f));

            // With only the two built-in components added, this shrinks the list's capacity to its
            // count.
            mComponents.TrimExcess();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The R key only counts when the player uses the keyboard, while X is checked on this
            // player's gamepad either way.
            if ((mOwner.Keyboard &&
                GamePadManager.IsKeyDownExclusive(Keys.R)) ||
                GamePadManager.IsButtonDownExclusive(Buttons.X, mOwner.PlayerIndex))
            {
                if (mOnOverlayToggled != null)
                {
                    mOnOverlayToggled(this, null);
                }
            }

            // Ticks run concurrently on worker threads, so they must not depend on each other's
            // order, and the list must not change while the loop runs.
            Parallel.For(0, mComponents.Count, delegate(int i) { mComponents[i].Tick(delta); });
        }

        public override void Draw(GameTime gameTime)
        {
            // The device viewport is set to this player's viewport first, so the drawing below
            // lands inside the player's own screen area.
            mSpriteBatch.GraphicsDevice.Viewport = mOwner.Viewport;

            foreach (Camera camera in mOwner.ComponentOwner.ForEachCamera())
            {
                // Cameras belonging to other players are skipped.
                if (camera.Player == mOwner)
                {
                    try
                    {
                        mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null,
                                   camera.GetRegularCamera());
                        // Works on an array of the objects rather than on the live collection.
                        GameObject[] values = GetObjectsAsArray();

                        foreach (GameObject item in values)
                        {
                            item.Render(mSpriteBatch);
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged and not rethrown, so one failing object ends that
                        // camera's pass and does not end the frame.
                        Game.Log(e.ToString());
                    }
                    finally
                    {
                        // End runs even after an error; XNA throws if Begin is called again on a
                        // batch that was never ended.
                        mSpriteBatch.End();
                    }
                }
            }

            // Components render after the camera batch has ended, outside its camera transform.
            foreach (HUDComponent component in mComponents)
            {
                component.Render(mSpriteBatch);
            }
        }

        public void ChangeSectors()
        {
            foreach (HUDComponent component in ForeachHUDComponent())
            {
                component.PlayerChangedSectors();
                component.ForceUpdate();
            }

            // One above the owner's DrawOrder, so XNA draws the HUD after that component.
            DrawOrder = Owner.ComponentOwner.DrawOrder + 1;
        }

        public void Undock()
        {
            foreach (HUDComponent component in ForeachHUDComponent())
            {
                component.PlayerUndocked();
                component.ForceUpdate();
            }
        }

        public void ChangeViewport()
        {
            foreach (HUDComponent component in ForeachHUDComponent())
            {
                component.PlayerChangedViewports();
                component.ForceUpdate();
            }
        }

        public bool ContainsComponent(Type type)
        {
            return FindComponent(type) != null;
        }

        public bool ContainsComponent(HUDComponent component)
        {
            return mComponents.Contains(component);
        }

        public HUDComponent FindComponent(Type type)
        {
            foreach (HUDComponent component in ForeachHUDComponent())
            {
                // The search returns the first match in list order, or null after the loop if
                // nothing matches.
                if (Tools.CheckTypeIsSubClassOf(type, component.GetType()))
                {
                    return component;
                }
            }

            return null;
        }

        private IEnumerable<HUDComponent> ForeachHUDComponent()
        {
            // Iterating over a copy lets callers add or remove components during the loop without
            // invalidating the enumerator.
            HUDComponent[] all = mComponents.ToArray();

            foreach (HUDComponent a in all)
            {
                yield return a;
            }
        }

        public void AddComponent(HUDComponent component)
        {
            mComponents.Add(component);
        }

        public void RemoveComponent(HUDComponent component)
        {
            mComponents.Remove(component);
        }

        public void AddSystemMessage(string message, DrawableObject sender, bool spread_out)
        {
            AddSystemMessage(message, sender, spread_out, Color.White);
        }

        public void AddSystemMessage(string message, DrawableObject sender, bool spread_out,Color colour)
        {
            AddSystemMessage(new string[] { message }, sender, spread_out,colour);
        }

        public void AddSystemMessage(string[] messages, DrawableObject sender, bool spread_out, Color colour)
        {
            SpriteFont font = FontManager.GetFont("QuartzMS").Big;
            // Starts half the block's height above the sender. For example, with three messages
            // and an "A" height of 20, the block starts 30 above the sender, and each line then
            // moves down by its own measured height.
            Vector2 offset = sender.Position -
                new Vector2(0f, font.MeasureString("A").Y * messages.Length * 0.5f);
            // A unit vector turned to a random angle, scaled by a quarter of the viewport per
            // axis. For example, 1280x720 gives up to 320 across and 180 down. All messages from
            // one call share this velocity, so they drift together.
            Vector2 off_set_velocity = Vector2.TransformNormal(new Vector2(0f, 1f),
                Matrix.CreateRotationZ((float)Configuration.Random.NextDouble() * MathHelper.TwoPi)) *
                new Vector2(Configuration.DefaultViewport.Width,
                Configuration.DefaultViewport.Height) * 0.25f;

            foreach (string message in messages)
            {
                FadingMessage fm = new FadingMessage(message, font, 1f, offset, this,
                    spread_out ? new float[] { 0.25f, 0.5f, 0.25f } : new float[] { 0.5f, 1.0f, 0.5f });

                fm.RenderComponent.SetColour(colour);
                fm.Velocity = spread_out ? off_set_velocity : Vector2.Zero;
                AddGameObject(fm);

                offset.Y += font.MeasureString(message).Y;
            }
        }

        public void AddBigMessage(string message, DrawableObject sender, Color colour)
        {
            AddBigMessage(new string[] { message }, sender, new Color[] { colour });
        }

        public void AddBigMessage(string[] messages, DrawableObject sender, Color[] colours)
        {
            SpriteFont font = FontManager.GetFont("QuartzMS_Title").Big;

            // Each index gets a fixed slot 0.375 of the viewport away from the sender: +Y, -Y, -X,
            // then +X (270 at a height of 720). A fifth message throws NotSupportedException, and
            // colours needs an entry for every message.
            for (int i = 0; i < messages.Length; i++)
            {
                Vector2 offset = Vector2.Zero;

                switch (i)
                {
                    case 0: offset.Y += mOwner.Viewport.Height * 0.375f; break;
                    case 1: offset.Y -= mOwner.Viewport.Height * 0.375f; break;
                    case 2: offset.X -= mOwner.Viewport.Width * 0.375f; break;
                    case 3: offset.X += mOwner.Viewport.Width * 0.375f; break;
                    default: throw new NotSupportedException();
                }

                FadingMessage fm = new FadingMessage(messages[i], font, 1f, sender.Position, this,new float[] { 0.5f, 1.0f, 0.5f });
                fm.RenderComponent.Offset = offset;
                // Setting the sender as owner makes the fixed offset apply relative to the sender.
                fm.RenderComponent.Owner = sender;
                fm.RenderComponent.SetColour(colours[i]);
                fm.RenderComponent.AttachEffect(new AntiRotate(fm.RenderComponent));
                AddGameObject(fm);
            }
        }
    }
}
