/*
 * A parallax background object whose drawn position is pulled toward the camera target by a fixed
 * fraction each frame.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects.Effects.Environment
{
    public class Celestial : EnvironmentObject
    {
        /// <summary>
        /// This is the anchor position, and each frame's drawn position is measured from it, so the
        /// offset never builds up over frames.
        /// </summary>
        private readonly Vector2 mPosition;
        private float mMultiplier;

        public Celestial(Vector2 position, float multiplier, SalvagerComponent owner) : base(owner)
        {
            Position = position;
            mPosition = position;
            mMultiplier = multiplier;
        }
        protected override void Initialise()
        {
            base.Initialise();
            Enabled = false;
        }
        public override void Draw(SpriteBatch renderer, Camera camera)
        {
            Vector2 diff = camera.Target.Position - mPosition;
            // For example, an anchor of (100,0), a target of (300,0) and a multiplier of 0.5 give
            // (200,0). A multiplier of 0 stays fixed, and a multiplier of 1 moves with the target.
            Position = diff * mMultiplier + mPosition;
            base.Draw(renderer);
        }
    }
}
