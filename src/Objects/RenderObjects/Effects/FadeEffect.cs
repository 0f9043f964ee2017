/*
 * Makes the owner's Fade value swing back and forth between 0 and 1 at a set rate per second,
 * stepped by Update with the frame delta. When a step passes either end, the overshoot is
 * reflected back inside the range and the direction flips. PreRender and PostRender do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    public class FadeEffect : RenderEffect
    {
        private float mFadeIncrement;
        public float FadeIncrement
        {
            get { return mFadeIncrement; }
            set { mFadeIncrement = value; }
        }
        public FadeEffect(float fadePerSecond, RenderObject owner)
            : base(owner)
        {
            mFadeIncrement = fadePerSecond;
        }


        public override void  Update(float delta)
        {
            if (mFadeIncrement != 0)
            {
                // The sum is bounced before it is set, because the Fade setter clamps to [0, 1].
                float fade = Owner.Fade + mFadeIncrement * delta;
                if (fade < 0.0f)
                {
                    fade = -fade;
                    mFadeIncrement = -mFadeIncrement;
                }
                else if (fade > 1.0f)
                {
                    // Reflects the overshoot about 1, so 1.2 gives -(1.2 - 2) = 0.8 and the fade
                    // then starts falling.
                    fade = -(fade - 2.0f);
                    mFadeIncrement = -mFadeIncrement;
                }
                Owner.Fade = fade;
            }
        }

        public override void PreRender(SpriteBatch renderer)
        {
        }

        public override void PostRender(SpriteBatch renderer)
        {
        }
    }
}
