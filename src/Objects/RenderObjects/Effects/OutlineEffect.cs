/*
 * Draws a black copy of the owning sprite just before the sprite renders, scaled a little larger,
 * so a dark border shows around its edges.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects.RenderObjects.Effects
{
    public class OutlineEffect : RenderEffect
    {
		private const Int32 Thickness = 100;

        public new Sprite Owner
        {
            get
            {
                return base.Owner as Sprite;
            }
        }

        public OutlineEffect(Sprite owner) : base(owner) {}

        public override void Update( Single delta ) {}

        public override void PreRender( SpriteBatch renderer )
        {
            BlendState oldBlend = renderer.GraphicsDevice.BlendState;

            Vector2 totalSize = new Vector2(this.Owner.Source.Width, this.Owner.Source.Height);
            // Adding Thickness divided by the source size makes the drawn copy exactly Thickness
            // pixels wider and taller than the sprite at its own scale; e.g. a 200-pixel-wide
            // source at scale 1 gets 1.5, drawing 300 pixels wide.
            Vector2 scaleFactor = (Vector2.One / totalSize) * Thickness;

            scaleFactor += this.Owner.Scale;
            
            renderer.Draw(this.Owner.Texture, this.Owner.Owner.Position + this.Owner.Offset, this.Owner.Source, Color.Black,
                          this.Owner.Rotation, this.Owner.Centre, scaleFactor, this.Owner.SpriteEffects, this.Owner.Depth);

            renderer.GraphicsDevice.BlendState = oldBlend;
        }

        public override void PostRender( SpriteBatch renderer ) {}
    }
}
