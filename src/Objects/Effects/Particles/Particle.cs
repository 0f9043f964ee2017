/*
 * Holds the state of one sprite particle as a value type. Each Update adds acceleration into
 * velocity and velocity into position, spins it at a fixed rate, then derives alpha and scale from
 * how much of its lifetime has passed. Age is counted in seconds in mCurrent against mMax, and
 * IsAlive is just mCurrent < mMax, so Dispose kills a particle by jumping its age to the end.
 * Because it is a struct, an owner must update it through its array element, not a copy, for
 * changes to persist.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Effects.Particles
{
    [StructLayout(LayoutKind.Auto)]
    public struct Particle : IDisposable
    {
        private float mCurrent;
        private float mMax;
        private ParticleEngine.ParticleType mParticleType;
        private Rectangle mSource;
        private Texture2D mSprite;
        private Vector2 mPosition;
        private Vector2 mVelocity;
        private Vector2 mAcceleration;
        private Vector2 mDrawCentre;
        private float mScale;
        private float mRotation;
        private float mRotator;
        private Color mColour, mRenderColour;
        private float mAlpha;

        private float mOriginalScale;

        /// <summary>
        /// This overload always uses the Pulse curve; the other overload takes the curve as an
        /// argument.
        /// </summary>
        public Particle(Texture2D sprite, Vector2 position, Vector2 velocity, float scale, float rotation, float rotator, TimeSpan life, Vector2 acceleration, Color colour, Rectangle source)
        {
            mSource = source;
            mMax = (float)life.TotalSeconds;
            mCurrent = 0f;

            mScale = scale;
            mOriginalScale = scale;

            mAcceleration = acceleration;
            mVelocity = velocity;
            mPosition = position;

            mParticleType = ParticleEngine.ParticleType.Pulse;
            mSprite = sprite;

            mRotation = rotation;
            mRotator = rotator;

            mColour = mRenderColour = colour;

            // Half the source rectangle's size is the pivot, so rotation and scaling happen around
            // the sprite's middle rather than its top-left corner.
            mDrawCentre = new Vector2((float)mSource.Width, (float)mSource.Height) * 0.5f;

            mAlpha = 1f;
        }

        public Particle(Texture2D sprite, Vector2 position, Vector2 velocity, float scale, float rotation, float rotator, TimeSpan life, Vector2 acceleration, Color colour, ParticleEngine.ParticleType type, Rectangle source)
        {
            mSource = source;
            mMax = (float)life.TotalSeconds;
            mCurrent = 0f;

            mScale = scale;
            mOriginalScale = scale;

            mVelocity = velocity;
            mPosition = position;
            mAcceleration = acceleration;

            mParticleType = type;
            mSprite = sprite;

            mRotation = rotation;
            mRotator = rotator;

            mColour = mRenderColour = colour;

            mDrawCentre = new Vector2((float)mSource.Width, (float)mSource.Height) * 0.5f;

            mAlpha = 1f;
        }

        public void Update(float delta)
        {
            mCurrent += delta;

            // Motion and appearance change only while alive; once expired, the particle keeps its
            // last position and render colour.
            if (IsAlive())
            {
                mVelocity += mAcceleration * delta;
                mPosition += mVelocity * delta;

                mRotation += mRotator * delta;

                switch (mParticleType)
                {
                    case ParticleEngine.ParticleType.Fade:
                        UpdateFade(delta);
                        break;

                    case ParticleEngine.ParticleType.Pulse:
                        UpdatePulse(delta);
                        break;
                }

                // The render colour is rebuilt after the curve has set mAlpha, so it always
                // reflects the current frame's fade.
                mRenderColour = Tools.PremultiplyAlpha(mColour, mAlpha);
            }
        }

        public void Draw(SpriteBatch spriteBatch, float depth)
        {
            spriteBatch.Draw(mSprite, mPosition, mSource, mRenderColour, mRotation, mDrawCentre, mScale, SpriteEffects.None, depth);
        }

        private void UpdateFade(float delta)
        {
            float progression = mCurrent / mMax;
            // Alpha falls linearly from 1 to 0 over the lifetime; at progression 0.25 it is 0.75.
            mAlpha = -((progression * 1f) - 1f);

            // Scale grows from 75% to 100% of the original over the lifetime, e.g. an original
            // scale of 2 reaches 1.75 halfway through.
            mScale = mOriginalScale * (0.75f + (0.25f * progression));
        }

        private void UpdatePulse(float delta)
        {

            var progression = mCurrent / mMax;

            // Parabola that is 0 at birth and death and peaks at 1 halfway: progression 0.5 gives
            // 1, progression 0.25 gives 0.75.
            mAlpha = 4 * progression * (1 - progression);

            mScale = mOriginalScale * (0.75f + (0.25f * progression));
        }

        public void Dispose()
        {
            mCurrent = mMax;
        }

        /// <summary>
        /// A zero lifetime makes the particle dead from the start, so the progression division in
        /// the update curves never runs with mMax of zero.
        /// </summary>
        public bool IsAlive()
        {
            return mCurrent < mMax;
        }
    }
}
