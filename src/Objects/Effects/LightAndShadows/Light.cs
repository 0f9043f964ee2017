/*
 * Builds a light sprite backed by its own square render target, whose side comes from a shadow
 * detail level. The shape picks which section of that target is drawn and where it pivots, and
 * Scale stretches that section to Size. Draw, GetActualPosition and GetCamera all use the light's
 * rotation plus its owner's, so the position and camera match where the light appears.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.Effects.LightAndShadows
{
    /// <summary>
    /// A light drawn from its own square render target. The shape selects a full, half or quarter
    /// section of that target, scaled to Size.
    /// </summary>
    public class Light : Sprite
    {
        #region Enumerators

        public enum Shape
        {
            Full = 1,
            Half = 2,
            Quarter = 4
        }

        #endregion

        #region Variables

        private Vector2 mSize;
        private bool mCastDynamicShadows;
        private Shape mShape;
        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Texture and casts it with as, so this returns null if the base texture is
        /// not a render target.
        /// </summary>
        public new RenderTarget2D Texture { get { return base.Texture as RenderTarget2D; } }
        
        public Vector2 Size              { get { return mSize; } }
        public bool CastDynamicShadows   { get { return mCastDynamicShadows; } set { mCastDynamicShadows = value; } }
        public Shape LightShape          { get { return mShape; } } 

        #endregion

        #region Constructors

        /// <summary>
        /// The side is 2 shifted left by the detail value. For example, a detail of 7 gives a 256
        /// by 256 target.
        /// </summary>
        public Light(DrawableObject owner, Shape shape, Vector2 size, ShadowEngine.ShadowSize detail)
            : base(new RenderTarget2D(owner.ComponentOwner.GraphicsDevice, 2 << (int)detail, 2 << (int)detail), owner, Rectangle.Empty, 1f)
        {
            Visible = false;
            mCastDynamicShadows = false;
            mSize = size;
            mShape = shape;
            
            //Actual Drawing Bounds.
            Rectangle actualDraw = Texture.Bounds;

            // Each section starts at the target's top-left, and in every shape Centre lands on the
            // middle of the full target. For example, a quarter of a 256 target is 128 by 128 with
            // its pivot at (128, 128). Scale then maps Size onto the section, so a Size of 64 by
            // 64 gives 0.5 on both axes.
            switch(shape)
            {
                case (Shape.Full):
                    Source = actualDraw;
                    Centre = new Vector2(actualDraw.Width, actualDraw.Height) * 0.5f;
                    break;

                case (Shape.Half):
                    actualDraw.Width /= 2;
                    
                    Source = actualDraw;
                    // The half shape pivots on the centre of its straight edge.
                    Centre = new Vector2(actualDraw.Width, actualDraw.Height * 0.5f);
                    break;

                case(Shape.Quarter):
                    actualDraw.Width  /= 2;
                    actualDraw.Height /= 2;

                    Source = actualDraw;
                    Centre = new Vector2(actualDraw.Width, actualDraw.Height);
                    break;
            }

            //Scaling.
            Scale = new Vector2(mSize.X / Source.Width, mSize.Y / Source.Height);
        }

        #endregion

        #region Core Methods

        protected override void Draw(SpriteBatch renderer)
        {
            renderer.Draw(Texture, GetActualPosition(), Source, RenderColour, Rotation + Owner.Rotation, this.Centre, Scale, SpriteEffects, Depth);
        }
        
        #endregion
        
        #region Calculation Methods

        public Matrix GetCamera()
        {
            // Passes the inverse of Scale and the negated combined rotation, which are the
            // opposites of the values Draw uses.
            return Camera.CalculateCamera(GetActualPosition(), Vector2.One / Scale, -(Rotation + Owner.Rotation), Centre);
        }

        public Vector2 GetActualPosition()
        {
            // Offset turns with the combined rotation before it is added to the owner's position.
            // For example, an offset of (10, 0) at a quarter turn becomes (0, 10).
            return Owner.Position + Vector2.Transform(Offset, Matrix.CreateRotationZ(Rotation + Owner.Rotation));
        }

        #endregion
    }
}
