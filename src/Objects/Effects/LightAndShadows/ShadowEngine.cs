/*
 * Builds a lighting overlay for each camera in a level and multiplies it over that camera's scene.
 * Update queues one render at a time on the UI thread under the game's graphics lock. For every
 * light near some camera it draws shadow-casting objects into the light's texture, and
 * ApplyLighting runs a chain of shader passes through shared static render targets, writing the
 * result back into that texture. The same render then fills each camera's target with the shadow
 * colour and draws the lights, their owners and distance-faded shadow casters. Draw(renderer,
 * camera) later blends that target onto the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SpaceSalvagerBeta.Objects.Effects.LightAndShadows
 {
    public class ShadowEngine : Environment.EnvironmentObject
     {
        /// <summary>
        /// The effects and fixed-size render targets are static, so every ShadowEngine shares them.
        /// The first constructor that finds a target null creates it, and later instances reuse it.
        /// </summary>
        private static Effect mResolveShadowsEffect;
        private static Effect mReductionEffect;        
        private SpriteBatch mRenderer;
        private Color mShadowColour;
        /// <summary>
        /// Corners of the full-screen quad drawn by QuadRenderer, with fixed texture coordinates;
        /// mIndices splits them into triangles 0-1-2 and 2-3-0.
        /// </summary>
        private VertexPositionTexture[] mVertices;
        private short[] mIndices;
        private ShadowSize mShadowSize,
                           mMaxDepthBufferSize;
        private static RenderTarget2D mDistancesRT,                                      
                                      mDistortedRT,
                                      mShadowMapRT,
                                      mShadowsRT,                     
                                      mProcessedShadowsRT;        
        /// <summary>
        /// Intermediate targets for ApplyHorizontalReduction. Entry i is 2 &lt;&lt; i wide and as
        /// tall as the shadow targets, so Size256 gives 7 entries with widths 2, 4, ..., 128.
        /// </summary>
        private static RenderTarget2D[] mReductionChainRT;

        /// <summary>
        /// One overlay target per camera, created at that camera's viewport size the first time
        /// Update meets it, and read by Draw(renderer, camera).
        /// </summary>
        private Dictionary<Camera, RenderTarget2D> mTargets;

        /// <summary>
        /// Sizes are shifts of 2 &lt;&lt; value, so Size256 (7) means 256 pixels and Size4 (1)
        /// means 4; the same value counts the reduction passes.
        /// </summary>
        private int mReductionChainCount { get { return (int)mShadowSize; } }
        private int mDepthBufferSize { get { return 2 << (int)mMaxDepthBufferSize; } }
        /// <summary>
        /// Update queues a new render only while this is set, then replaces it with the handle
        /// QueueUIThread returns.
        /// </summary>
        private ManualResetEventSlim mRenderWait;

        public ShadowEngine(Level level, Color shadow_colour): base(level)
         {
            TickMax = 0;            
            mShadowColour = shadow_colour;
            // Starts set so the first Update queues a render.
            mRenderWait = new ManualResetEventSlim(true);
            mTargets = new Dictionary<Camera, RenderTarget2D>();
            mRenderer = new SpriteBatch(ComponentOwner.GraphicsDevice);
            // Fetched again on every construction and stored in the shared statics.
            mReductionEffect = TextureManager.GetEffect("Reduction_Effect");
            mResolveShadowsEffect = TextureManager.GetEffect("ResolveShadows_Effect");
            mIndices = new short[] { 0, 1, 2, 2, 3, 0 };
            mVertices = new VertexPositionTexture[] { new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 1)),
                                   new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1)),
                                   new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 0)),
                                   new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(1, 0)) };
            mShadowSize = ShadowSize.Size256;
            mMaxDepthBufferSize = ShadowSize.Size256;

            if (mShadowsRT == null)
             {
                mShadowsRT = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2 << (int)mShadowSize, 2 << (int)mShadowSize);
             }
            if (mProcessedShadowsRT == null)
             {
                mProcessedShadowsRT = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2 << (int)mShadowSize, 2 << (int)mShadowSize);
             }
            if (mDistortedRT == null)
             {
                mDistortedRT = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2 << (int)mShadowSize, 2 << (int)mShadowSize, false, SurfaceFormat.HalfVector2, DepthFormat.None);
             }
            if (mDistancesRT == null)
             {
                mDistancesRT = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2 << (int)mShadowSize, 2 << (int)mShadowSize, false, SurfaceFormat.HalfVector2, DepthFormat.None);
             }
            if (mShadowMapRT == null)
             {
                // Only two pixels wide; it receives the final column pair from the horizontal
                // reduction, which DrawShadows then samples.
                mShadowMapRT = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2, 2 << (int)mShadowSize, false, SurfaceFormat.HalfVector2, DepthFormat.None);
             }
            if (mReductionChainRT == null)
             {
                mReductionChainRT = new RenderTarget2D[mReductionChainCount];                

                for (int i = 0; i < mReductionChainRT.Length; i += 1)
                 {
                    mReductionChainRT[i] = new RenderTarget2D(ComponentOwner.GraphicsDevice, 2 << i, 2 << (int)mShadowSize, false, SurfaceFormat.HalfVector2, DepthFormat.None);
                 }
             }
            Tick(TickMax);
            return;
         }
        protected override void Update(float delta)
         {
            SalvagerServices.SalvagerAsyncOperation operation = null;
            // Skips this frame's render while the previous queued one hasn't signalled.
            if (mRenderWait.IsSet)
             {
                operation = new SalvagerServices.SalvagerAsyncOperation(() =>
                 {
                     try
                      {
                         // The whole render holds the graphics lock; the finally block clears the
                         // render target and releases the lock even if drawing throws.
                         SalvagerGame.GraphicsLock.Lock();
                         foreach (Light light in ForEachLight())
                          {
                             foreach (Camera camera in (ComponentOwner as Level).ForEachCamera())
                              {
                                 // Compares squared lengths. With an 800-wide default viewport,
                                 // view_size is 640000; a light 900 away with size (200, 200)
                                 // gives 810000 − 80000 = 730000, so it's out of range for that
                                 // camera.
                                 float view_size = Configuration.DefaultViewport.Width * Configuration.DefaultViewport.Width;
                                 float light_distance = Vector2.DistanceSquared(camera.Target.Position, light.GetActualPosition()) - light.Size.LengthSquared();

                                 if (light_distance <= view_size)
                                  {
                                     PrepareLightMap(mRenderer, light);
                                     ApplyLighting(light.Texture, light.GetActualPosition(), mRenderer);
                                     // Stops at the first camera in range, so each light's map is
                                     // built at most once per render.
                                     break;
                                  }
                              }
                          }
                         foreach (Camera camera in (ComponentOwner as Level).ForEachCamera())
                          {
                             if (!mTargets.ContainsKey(camera))
                              {
                                 mTargets.Add(camera, new RenderTarget2D(ComponentOwner.GraphicsDevice, camera.Viewport.Width, camera.Viewport.Height));
                              }
                             mRenderer.GraphicsDevice.SetRenderTarget(mTargets[camera]);
                             mRenderer.GraphicsDevice.Clear(mShadowColour);
                             // Draws in world space using the matrix from camera.GetZoomCamera(),
                             // after the clear has filled the target with the shadow colour.
                             mRenderer.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, camera.GetZoomCamera());
                             foreach (Light light in ForEachLight())
                              {
                                 float max = (light.Size.X + light.Size.Y) * 0.5f;

                                 // Except for Full lights, the owner is drawn alpha-blended first;
                                 // the light itself is then added on top, so overlapping lights
                                 // brighten each other.
                                 if (light.LightShape != Light.Shape.Full)
                                  {
                                     mRenderer.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                     light.Owner.Render(mRenderer);
                                  }
                                 mRenderer.GraphicsDevice.BlendState = BlendState.Additive;
                                 light.ForceRender(mRenderer);

                                 if (light.CastDynamicShadows)
                                  {
                                     mRenderer.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                     foreach (DrawableObject shadow in ForEachShadow())
                                      {
                                         // Fade falls off linearly over the light's mean size.
                                         // Size (200, 100) gives max 150, so a caster 75 away
                                         // draws with Fade 0.5, one 150 away with 0, and farther
                                         // ones go below zero.
                                         float distance = Vector2.Distance(shadow.Position, light.GetActualPosition()) / max;
                                         float fade = shadow.RenderComponent.Fade;

                                         shadow.RenderComponent.Fade = 1 - distance;
                                         shadow.RenderComponent.Render(mRenderer);
                                         // Restores the caster's own fade so its drawing elsewhere
                                         // is unchanged.
                                         shadow.RenderComponent.Fade = fade;
                                      }
                                  }
                              }

                             mRenderer.End();
                             mRenderer.GraphicsDevice.SetRenderTarget(null);
                          }
                      }
                     finally
                      {
                         mRenderer.GraphicsDevice.SetRenderTarget(null);
                         SalvagerGame.GraphicsLock.Unlock();
                      }
                 });
                mRenderWait = ComponentOwner.Game.SalvagerServices.QueueUIThread(ComponentOwner, operation);
             }
            
         }
        protected override void Draw(SpriteBatch renderer)
         {
            
            return;
         }
        public override void Draw(SpriteBatch renderer, Camera camera)
         {
            if(mTargets.ContainsKey(camera))
             {
                // DestinationColor × source + SourceColor × destination gives 2 × source ×
                // destination per channel. A white overlay doubles the scene, mid-grey (0.5)
                // leaves it unchanged and the shadow colour darkens it.
                BlendState blend = new BlendState();
                blend.ColorSourceBlend = Blend.DestinationColor;
                blend.ColorDestinationBlend = Blend.SourceColor;
                BlendState normal_blend = renderer.GraphicsDevice.BlendState;
                SamplerState normal_sampler = renderer.GraphicsDevice.SamplerStates[0];

                // Expects the caller's batch to be open. It ends that batch, draws the target at
                // the origin with no transform, then reopens the batch in Immediate mode with the
                // saved blend, the saved sampler and the camera's regular matrix.
                renderer.End();
                renderer.Begin(SpriteSortMode.Immediate, blend);
                renderer.GraphicsDevice.BlendState = blend;
                renderer.Draw(mTargets[camera], Vector2.Zero, Color.White);
                renderer.End();
                renderer.Begin(SpriteSortMode.Immediate, normal_blend, normal_sampler, null, null, null, camera.GetRegularCamera());
                blend.Dispose();
             }
            return;
         }
        private void PrepareLightMap(SpriteBatch renderer, Light light)
         {
            // Draws every shadow caster into the light's own texture through the light's camera
            // matrix, giving the occluder image ApplyLighting processes. A light without dynamic
            // shadows is left just cleared.
            renderer.GraphicsDevice.SetRenderTarget(light.Texture);
            renderer.GraphicsDevice.Clear(Color.Transparent);
            renderer.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, light.GetCamera());

            if (light.CastDynamicShadows)
             {
                foreach (DrawableObject shadow in ForEachShadow())
                 {
                    shadow.RenderComponent.Render(renderer);
                 }
             }
            
            renderer.End();
            renderer.GraphicsDevice.SetRenderTarget(null);
         }
        private void ApplyLighting(RenderTarget2D target, Vector2 position, SpriteBatch renderer)
         {
            // Opaque blending makes each pass overwrite its target. The chain then runs in order:
            // occluders to distances, distorted, reduced to the 2-wide shadow map, shadows drawn
            // from that map, blurred horizontally, then blurred vertically and attenuated back
            // into the light's texture. Every step reuses the shared statics, so the steps must
            // run one after another.
            ComponentOwner.GraphicsDevice.BlendState = BlendState.Opaque;                     
            ApplyTechnique("ComputeDistances", target, mDistancesRT, null);
            ApplyTechnique("Distort", mDistancesRT, mDistortedRT, null);
            ApplyHorizontalReduction(mDistortedRT, mShadowMapRT);
            ApplyTechnique("DrawShadows", null, mShadowsRT, mShadowMapRT);
            ApplyTechnique("BlurHorizontally", mShadowsRT, mProcessedShadowsRT, null);
            ApplyTechnique("BlurVerticallyAndAttenuate", mProcessedShadowsRT, target, null);

            return;
         }
        private void ApplyTechnique(string technique, Texture2D source, RenderTarget2D destination, Texture2D map)
         {
            // Always the static shadow size (256 × 256 for Size256), whatever the destination's
            // actual size.
            Vector2 render_target_size = new Vector2(2 << (int)mShadowSize);            
            ComponentOwner.GraphicsDevice.SetRenderTarget(destination);
            ComponentOwner.GraphicsDevice.Clear(Color.White);
            mResolveShadowsEffect.Parameters["renderTargetSize"].SetValue(render_target_size);
            
            // A null source or map leaves that effect parameter at whatever it was last set to;
            // DrawShadows passes no source.
            if(source != null)
             {
                mResolveShadowsEffect.Parameters["InputTexture"].SetValue(source);
             }
            
            if(map != null)
             {
                mResolveShadowsEffect.Parameters["ShadowMapTexture"].SetValue(map);
             }

            mResolveShadowsEffect.CurrentTechnique = mResolveShadowsEffect.Techniques[technique];

            foreach (EffectPass pass in mResolveShadowsEffect.CurrentTechnique.Passes)
             {
                pass.Apply();
                // (-1, -1) to (1, 1) covers the whole render target in clip space, so each pass
                // shades every pixel of the destination.
                QuadRenderer(Vector2.One * -1, Vector2.One);
             }
            ComponentOwner.GraphicsDevice.SetRenderTarget(null);

            return;
         }
        private void ApplyHorizontalReduction(RenderTarget2D source, RenderTarget2D destination)
         {
            // Starts at the widest chain entry and works down. With Size256 the passes write
            // widths 128, 64, ..., 2, each reading the previous output, and the first pass reads
            // the 256-wide source.
            int current_size = mReductionChainCount - 1;
            RenderTarget2D source_target = source;
            RenderTarget2D output = null;

            mReductionEffect.CurrentTechnique = mReductionEffect.Techniques["HorizontalReduction"];
            while (current_size >= 0)
             {
                output = mReductionChainRT[current_size];
                ComponentOwner.GraphicsDevice.SetRenderTarget(output);
                ComponentOwner.GraphicsDevice.Clear(Color.White);
                // Inverse size of the texture being read, e.g. (1/256, 1/256) on the first pass,
                // so the shader can step one texel.
                Vector2 texture_dimensions = new Vector2(1.0f / source_target.Width, 1.0f / source_target.Height);
                mReductionEffect.Parameters["SourceTexture"].SetValue(source_target);
                mReductionEffect.Parameters["TextureDimensions"].SetValue(texture_dimensions);


                foreach (EffectPass pass in mReductionEffect.CurrentTechnique.Passes)
                 {
                    pass.Apply();
                    QuadRenderer(Vector2.One * -1, Vector2.One);
                 }
                ComponentOwner.GraphicsDevice.SetRenderTarget(null);
                source_target = output;
                current_size -= 1;
             }

            // Copies the 2-wide result of the last pass (chain entry 0) into the destination
            // shadow map.
            ComponentOwner.GraphicsDevice.SetRenderTarget(destination);
            mReductionEffect.CurrentTechnique = mReductionEffect.Techniques["Copy"];
            mReductionEffect.Parameters["SourceTexture"].SetValue(output);
            foreach (EffectPass pass in mReductionEffect.CurrentTechnique.Passes)
             {
                pass.Apply();
                QuadRenderer(Vector2.One * -1, Vector2.One);
             }
            mReductionEffect.Parameters["SourceTexture"].SetValue(mReductionChainRT[mReductionChainCount - 1]);
            ComponentOwner.GraphicsDevice.SetRenderTarget(null);

            return;
         }
        private void QuadRenderer(Vector2 a, Vector2 b)
         {
            // Vertex 0 takes (b.X, a.Y), vertex 1 (a.X, a.Y), vertex 2 (a.X, b.Y) and vertex 3
            // (b.X, b.Y). For the full quad, clip-space y = 1 therefore gets texture v = 0, so the
            // image is not flipped vertically.
            mVertices[0].Position.X = b.X;
            mVertices[0].Position.Y = a.Y;

            mVertices[1].Position.X = a.X;
            mVertices[1].Position.Y = a.Y;

            mVertices[2].Position.X = a.X;
            mVertices[2].Position.Y = b.Y;

            mVertices[3].Position.X = b.X;
            mVertices[3].Position.Y = b.Y;

            ComponentOwner.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mVertices, 0, 4, mIndices, 0, 2);
            return;
         }
        private IEnumerable<Light> ForEachLight()
         {
            // Lazily yields every Light component of every DrawableObject in the level; an object
            // with several lights yields each one.
            foreach(DrawableObject obj in ComponentOwner.FindObjectByType(typeof(DrawableObject)))
             {
                foreach(Light l in obj.ForEachComponent<Light>())
                 {
                    yield return l;
                 }
             }
         }
        private IEnumerable<DrawableObject> ForEachShadow()
         {
            foreach (DrawableObject obj in ComponentOwner.FindObjectByType(typeof(DrawableObject)))
             {
                // Only objects flagged RenderShadows count as casters, both for light maps and for
                // the faded shadows in each camera's overlay.
                if(obj.RenderShadows)
                 {
                    yield return obj;
                 }
             }
         }
        /// <summary>
        /// Each value n stands for 2 &lt;&lt; n pixels, so Size4 = 1 gives 4 and Size4096 = 11
        /// gives 4096.
        /// </summary>
        public enum ShadowSize
         {
            Size4 = 1,
            Size8 = 2,
            Size16 = 3,
            Size32 = 4,
            Size64 = 5,
            Size128 = 6,
            Size256 = 7,
            Size512 = 8,
            Size1024 = 9,
            Size2048 = 10,
            Size4096 = 11
         }
     }

    
 }
