using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Ships.Components
{
    /// <summary>
    /// Draws a fading line through the ship's recent engine positions.
    /// </summary>
    public class EngineTrail : Sprite
    {
        private SpaceShip Owner
        {
            get { return base.Owner as SpaceShip; }
        }

        /// <summary>
        /// The maximum length of this <see cref="EngineTrail"/>, actually a frame counter
        /// </summary>
        private int mMaxLength;

        /// <summary>
        /// The collection of points that make up this <see cref="EngineTrail"/>
        /// </summary>
        private List<Vector2> mTrail;

        /// <summary>
        /// Initialises a new instance of the <see cref="EngineTrail"/> class
        /// </summary>
        /// <param name="owner">The <see cref="SpaceShip"/> for this <see cref="EngineTrail"/></param>
        public EngineTrail(SpaceShip owner) : base("fuzzy_circle", owner, owner.RenderComponent.Depth - 0.001f, new Vector2(8.0f), Color.SteelBlue, SpriteEffects.None, 0f)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();

            mTrail = new List<Vector2>();
            mMaxLength = 0;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            // One point is added per update, so the trail covers the last 32 updates.
            mMaxLength = 32;

            Vector2 currentPosition = Owner.Position + Vector2.Transform(Offset, Matrix.CreateRotationZ(Owner.Rotation + Rotation));
            // Newest point first, so index 0 is the brightest end.
            mTrail.Insert(0, currentPosition);

            int remove = mTrail.Count - mMaxLength;
            // The oldest points at the end are dropped once the count exceeds the cap.
            if (remove > 0)
                mTrail.RemoveRange(mTrail.Count - remove, remove);
        }

        protected override void Draw(SpriteBatch renderer)
        {
            //Calculate the line width
            int width = (int)Math.Round((Scale.X + Scale.Y) * 0.5f);

            //Preserve the sampler state for after 
            SamplerState sampler = renderer.GraphicsDevice.SamplerStates[0];
            // The previous sampler is restored after drawing, so later batches are unaffected.
            renderer.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicClamp;

            //Initialise a worker list
            Tuple<Color, Vector2>[] trail = new Tuple<Color, Vector2>[mTrail.Count];

            for (int i = 0; i < trail.Length; i++)
            {
                //Get the colour - apply a fade over time
                float alpha = 1.0f - (float)i / (float)mTrail.Count;
                alpha *= Owner.RenderComponent.Fade; //Apply the engine component fade

                trail[i] = new Tuple<Color, Vector2>(Tools.PremultiplyAlpha(Colour, alpha), mTrail[i]);
            }

            DrawManager.DrawLine(renderer, Texture, width, trail, Source);

            renderer.GraphicsDevice.SamplerStates[0] = sampler;
        }

        public override Rectangle GetBounds()
        {
            return Rectangle.Empty;
        }
    }
}
