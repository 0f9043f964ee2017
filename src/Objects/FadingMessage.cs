/*
 * Shows a line of text that drifts at a set velocity and runs through three timed phases: fading
 * in, holding at full opacity, then fading out, after which it destroys itself. The constructor
 * takes the three phase lengths and starts fully transparent in the fade-in phase. Each Update
 * moves the text, adds elapsed time, and either switches to the next phase when the current one
 * has run out or sets the render fade from the fraction of the phase already elapsed.
 */
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects
{
    public class FadingMessage : TextObject
    {
        private enum State { FadingIn, Static, FadingOut }

        #region Instance Variables

        /// <summary>
        /// Phase lengths, in the same units as the Update delta; the constructor overwrites these
        /// initial values from its lives argument.
        /// </summary>
        private float mFadingInLife = 0.25f;
        private float mStaticLife = 0.5f;
        private float mFadingOutLife = 0.25f;

        /// <summary>
        /// Length of the current phase; mCurrentLife counts up toward it and is reset to zero on
        /// every phase change.
        /// </summary>
        private float mMaxLife;
        private float mCurrentLife;

        private State mState;
        private Vector2 mVelocity;
        #endregion

        #region Properties
        public Vector2 Velocity
        {
            get { return mVelocity; }
            set { mVelocity = value; }
        }
        #endregion

        /// <summary>
        /// lives must hold at least three entries, in this order: fade-in, static and fade-out
        /// lengths.
        /// </summary>
        public FadingMessage(string text, SpriteFont font, float depth, Vector2 position, SalvagerComponent owner, float[] lives)
            : base(text, font, depth, position, owner) 
        {
            mFadingInLife = lives[0];
            mStaticLife = lives[1];
            mFadingOutLife = lives[2];

            this.RenderComponent.Fade = 0.0f;
            mMaxLife = mFadingInLife;
            mState = State.FadingIn;
            mCurrentLife = 0.0f;

            this.RenderComponent.SetAlignment(Text.TextAlignment.Centre);
        }

        protected override void Update(float delta)
        {
            Position += mVelocity * delta; 
            
            base.Update(delta);

            mCurrentLife += delta;

            // On a phase change, time beyond mMaxLife is dropped, and the new phase's fade is only
            // set on the following update. A zero-length phase ends on its first update, so the
            // divisions below never use a zero mMaxLife.
            if (mCurrentLife >= mMaxLife)
            {
                mCurrentLife = 0.0f;

                switch (mState)
                {
                    case State.FadingIn:
                        mMaxLife = mStaticLife;
                        mState = State.Static;
                        break;
                    case State.Static:
                        mMaxLife = mFadingOutLife;
                        mState = State.FadingOut;
                        break;
                    case State.FadingOut:
                        Destroy();
                        RenderComponent.Fade = 0.0f;
                        break;
                }
            }
            else
            {
                switch (mState)
                {
                    case State.FadingIn:
                        // Example: 0.1 elapsed of a 0.25 fade-in gives a fade of 0.4.
                        RenderComponent.Fade = mCurrentLife / mMaxLife;
                        break;
                    case State.Static:
                        RenderComponent.Fade = 1.0f;
                        break;
                    case State.FadingOut:
                        // Mirrors fade-in: 0.1 elapsed of a 0.25 fade-out gives 0.6.
                        RenderComponent.Fade = 1f - (mCurrentLife / mMaxLife);
                        break;
                }
            }
        }
    }
}
