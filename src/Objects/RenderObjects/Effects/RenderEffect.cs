using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    /// <summary>
    /// Base for per-frame effects bound to one RenderObject: Update advances the effect, and
    /// PreRender/PostRender wrap the owner's draw.
    /// </summary>
    public abstract class RenderEffect
    {
        #region Fields

        private RenderObject mOwner;

        #endregion

        #region Constructors

        /// <summary>
        /// The owner is fixed for the effect's lifetime; there is no setter.
        /// </summary>
        public RenderEffect(RenderObject owner)
        {
            mOwner = owner;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The <see cref="RenderObject"/> owner of this effect instance.
        /// </summary>
        public RenderObject Owner
        {
            get { return mOwner; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds to the <paramref name="delta"/> properties.
        /// </summary>
        /// <param name="delta"> Game seconds with respect to time. </param>
        public abstract void Update(float delta);

        /// <summary>
        /// Called before <see cref="RenderObject"/> renders.
        /// </summary>
        public abstract void PreRender(SpriteBatch renderer);

        /// <summary>
        /// Called after <see cref="RenderObject"/> renders.
        /// </summary>
        public abstract void PostRender(SpriteBatch renderer);

        #endregion
    }
}
