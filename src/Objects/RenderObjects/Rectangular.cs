/*
 * Draws a texture into a rectangle that follows an owner object and scales with this object's
 * Scale. Each constructor records the unscaled size and the source region, then calls Update once
 * so the rectangle is placed before the first draw. Update recomputes size and position each time,
 * and Draw and GetBounds both read that rectangle.
 */
namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SpaceSalvagerBeta.Managers;
    using SpaceSalvagerBeta.Objects.GameObjects;

    public class Rectangular : RenderObject
    {
        /// <summary>
        /// Width and height as given at construction; Update always scales from these, so repeated
        /// updates do not compound the scale.
        /// </summary>
        private Point mOriginalRectangle;
        private Rectangle mRectangle;
        private Rectangle mSource;
        private Texture2D mSprite;

        public Rectangle Rectangle
        {
            get { return this.mRectangle; }
            set { this.mRectangle = value; }
        }

        public Rectangle Source
        {
            get { return this.mSource; }
            set { this.mSource = value; }
        }

        public Texture2D Sprite
        {
            get { return this.mSprite; }
        }

        public Rectangular(Rectangle rectangle, Texture2D sprite, Nullable<Rectangle> source, DrawableObject owner,
                           float depth, Color colour, SpriteEffects effects)
            : base(owner, depth, Vector2.One, colour, effects, 0f)
        {
            this.mOriginalRectangle = new Point(rectangle.Width, rectangle.Height);
            this.mRectangle = rectangle;
            this.mSprite = sprite;
            if (source.HasValue)
            {
                this.mSource = source.Value;
            }
            else
            {
                // With no source region given, the whole texture is drawn.
                this.mSource = sprite.Bounds;
            }

            this.Update(0);
        }

        public Rectangular(Rectangle rectangle, string filepath, DrawableObject owner, float depth, 
            Color colour, SpriteEffects effects) : base(owner, depth, Vector2.One, colour, effects, 0f)
        {
            this.mSprite = TextureManager.GetSpriteData(filepath, out this.mSource, out this.mSource);
            this.mRectangle = rectangle;
            this.mOriginalRectangle.X = this.mRectangle.Width;
            this.mOriginalRectangle.Y = this.mRectangle.Height;
            this.Update(0);
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            // Rounded to whole pixels, e.g. an original width of 40 at Scale.X 1.5 gives 60.
            this.mRectangle.Width = (int)Math.Round(this.mOriginalRectangle.X * this.Scale.X);
            this.mRectangle.Height = (int)Math.Round(this.mOriginalRectangle.Y * this.Scale.Y);

            this.Centre = new Vector2(this.mRectangle.Width, this.mRectangle.Height) * 0.5f;
            // Offset is rotated by the owner's rotation so the attached point turns with the
            // owner; subtracting Centre then makes X and Y the top-left corner around that point.
            // E.g. owner at (100,100), rotation 0, offset (10,0), size 60x20 gives Centre (30,10)
            // and corner (80,90).
            Vector2 offset = Vector2.Transform(this.Offset, Matrix.CreateRotationZ(this.Owner.Rotation));
            offset = offset - this.Centre;
            this.mRectangle.X = (int)Math.Round(this.Owner.Position.X + offset.X);
            this.mRectangle.Y = (int)Math.Round(this.Owner.Position.Y + offset.Y);
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // The origin is the middle of the source and the destination is moved by Centre onto
            // it, so the rotation pivots on the offset point. Colour keeps its own alpha and is
            // scaled by Fade.
            Rectangle destination = this.mRectangle;
            destination.Offset(this.Centre);
            renderer.Draw(this.mSprite, destination, this.mSource, this.Colour * this.Fade, this.Rotation + this.Owner.Rotation,
                          new Vector2(this.mSource.Width, this.mSource.Height) * 0.5f, this.SpriteEffects, this.Depth);
        }

        /// <summary>
        /// Axis-aligned and unrotated, using the top-left corner before Draw shifts it by Centre.
        /// </summary>
        public override Rectangle GetBounds()
        {
            return this.mRectangle;
        }
    }
}
