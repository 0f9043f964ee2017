/*
 * Keeps a render object's offset fixed on screen while its owner rotates. The offset at
 * construction is stored. Before each draw it is rotated by the negative of the owner's rotation,
 * which cancels the owner's turn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    public class AntiRotate : RenderEffect
    {
        #region Variables

        private Vector2 mOffset;

        #endregion

        #region Constructors

        public AntiRotate(RenderObject owner) : base(owner) 
        {
            mOffset = owner.Offset;
        }

        #endregion

        #region Override Methods

        public override void Update(float delta)
        {
        }
        public override void PreRender(SpriteBatch renderer)
        {
            Owner.Offset = Vector2.Transform(mOffset, Matrix.CreateRotationZ(-Owner.Owner.Rotation));
        }
        public override void PostRender(SpriteBatch renderer)
        {
        }

        #endregion
    }
}
