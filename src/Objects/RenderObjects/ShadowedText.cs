/*
 * Draws text the same way Text does, but through DrawManager.DrawShadowedText with a separate
 * shadow colour. Both constructors set that colour to black, and ShadowColour can change it.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    public class ShadowedText : Text
    {
        private Color mShadowColour;
        public Color ShadowColour
        {
            get { return mShadowColour; }
            set { mShadowColour = value; }
        }
        public ShadowedText(SpriteFont font, string text, DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(font, text, owner, depth, scale, colour, effects, rotation)
        {
            mShadowColour = Color.Black;
        }
        public ShadowedText(SpriteFont font, string text, DrawableObject owner, float depth)
            : base(font, text, owner, depth)
        {
            mShadowColour = Color.Black;
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // The offset is rotated by the owner's rotation before it is added, so the text stays
            // at the same point as the owner turns; an offset of (10, 0) with a rotation of π/2
            // ends up at position + (0, 10).
            Vector2 finalPosition = (Owner.Position + Vector2.Transform(Offset, Matrix.CreateRotationZ(Owner.Rotation)));
            // Unlike Text.Draw, this call passes no Rotation or SpriteEffects; Centre is used as
            // the origin and Depth as the layer.
            DrawManager.DrawShadowedText(renderer, RenderText, RenderColour, mShadowColour, Font, finalPosition, Centre, Scale, Depth);
        }
    }
}
