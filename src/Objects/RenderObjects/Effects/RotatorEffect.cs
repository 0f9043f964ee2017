using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    /// <summary>
    /// The rotator <see cref="RenderEffect"/> class adds to the rotation value of and 
    /// associated <see cref="RenderObject"/>.
    /// </summary>
    public class RotatorEffect : RenderEffect
    {
        #region Fields

        private float mRotator;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the rotator value of this instance.
        /// </summary>
        public float Rotator
        {
            get { return mRotator; }
            set { mRotator = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="rotator"> The starting value of <see cref="Rotator"/>. </param>
        public RotatorEffect(float rotator, RenderObject owner) 
            : base (owner)
        {
            mRotator = rotator;
        }

        #endregion

        #region Methods

        public override void Update(float delta)
        {
            // Rotator is rotation per second. For example, 2 with a delta of 0.5 adds 1 to the
            // owner's rotation.
            Owner.Rotation += mRotator * delta;
        }
        /// <summary>
        /// This effect only changes rotation, so it draws nothing before or after the owner
        /// renders.
        /// </summary>
        public override void PreRender(SpriteBatch renderer)
        {
            
        }
        public override void PostRender(SpriteBatch renderer)
        {
            
        }

        #endregion
    }
}
