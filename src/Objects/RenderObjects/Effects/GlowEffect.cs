/*
 * Draws a soft glowing circle at the owner's position, sized from the owner's bounds. It pulses
 * between 1.1 and 1.3 times that size and slowly rotates. All motion is computed in PreRender from
 * total game time, so Update has nothing to do.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    /*
     * Effect to draw a scaling glow beneath the render object.
     */
    public class GlowEffect: RenderEffect
    {
        Rectangle mSource;
        Texture2D mGlow;

        Color mColour;

        Vector2 mMinScale;
        Vector2 mMaxScale;

        float mSpeed;

        public GlowEffect(RenderObject owner, Color colour) : base(owner)
        {
            mGlow = TextureManager.GetSpriteData("fuzzy_circle", out mSource, out mSource);

            mColour = colour;

            mMinScale = new Vector2(1.1f);
            mMaxScale = new Vector2(1.3f);

            mSpeed = 0.125f;
        }

        public override void Update(float delta)
        {
            
        }

        public override void PreRender(SpriteBatch renderer)
        {
            // Work out current time and scaling mod. Lots of maths.
            float current = (float)Configuration.GameTime.TotalGameTime.TotalSeconds;
            // The square root of the bounds area gives one side length for the glow, e.g. 64x16
            // bounds give sqrt(1024) = 32.
            int max = (int)Math.Round(Math.Sqrt((Owner.GetBounds().Width * Owner.GetBounds().Height)));
            Vector2 maxSize = new Vector2(mGlow.Width, mGlow.Height) * 0.5f;
            // maxSize is half the texture, so this works out to max divided by the texture width.
            // The glow is therefore drawn max pixels wide before pulsing and owner scaling, e.g.
            // 32 / 128 = 0.25 for a 128-pixel texture.
            Vector2 size = (new Vector2(max / maxSize.X, max / maxSize.Y) * 0.5f) * Owner.Scale;

            // With mSpeed 0.125 the sine takes 8 seconds per cycle.
            float fade = (float)Math.Sin(current * MathHelper.TwoPi * mSpeed);
            // Sine lies between -1 and 1, so the factor swings between mMinScale and mMaxScale.
            size = size * (mMinScale + (mMaxScale - mMinScale) * (fade + 1) * 0.5f);

            // The origin is the texture centre, so the glow spins about the owner's position. It
            // turns once every 8 seconds, in step with the pulse.
            renderer.Draw(mGlow, Owner.Owner.Position + Owner.Offset, null, mColour, (current * MathHelper.TwoPi) * mSpeed, maxSize, size, SpriteEffects.None, Owner.Depth);
        }

        public override void PostRender(SpriteBatch renderer)
        {
            
        }
    }
}
