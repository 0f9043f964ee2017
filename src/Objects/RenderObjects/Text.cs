/*
 * Holds a string and a SpriteFont as a render object tied to an owner, drawn at the owner's
 * position plus a rotated offset. SetText stores the string, turning null into an empty string,
 * and recomputes Centre, the draw origin, from the measured string size and the alignment flags.
 * SetAlignment stores new flags and reruns SetText so that the origin follows them. GetBounds
 * reports only the scaled size, with X and Y left at zero.
 */
using System;
using SpaceSalvagerBeta.Objects.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    public class Text : RenderObject
    {
        private string mText;
        private SpriteFont mFont;
        public SpriteFont Font
        {
            get
            {
                return mFont;
            }
        }
        public string RenderText
        {
            get
            {
                return mText;
            }
        }
        private TextAlignment mAlignment;
        /// <summary>
        /// Each base value is a single bit so values can be combined; Middle and HorizontalCenter
        /// are the same value as Centre, and SetText reads only the low five bits.
        /// </summary>
        public enum TextAlignment
        {
            Centre = 0x01,
            Left = 0x02,
            Right = 0x04,
            Top = 0x08,
            Bottom = 0x10, 
            Middle = Centre,
            HorizontalCenter = Centre,
            TopRight = Top | Right,
            CentreTop = Centre | Top,
            BottomCentre = Bottom | Centre,
            BottomCenter = BottomCentre,
            BaseLeft = Left | Top,
        };
        public Text(SpriteFont font, string text, DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(owner, depth, scale, colour, effects, rotation)
        {
            mFont = font;
            SetText(text);
        }
        public Text(SpriteFont font, string text, DrawableObject owner, float depth)
            : base(owner, depth, Vector2.One, Color.White, SpriteEffects.None, 0.0f)
        {
            mFont = font;
            SetText(text);
        }

        protected override void Initialise()
        {
            base.Initialise();
            mAlignment = TextAlignment.Left | TextAlignment.Bottom;
        }

        protected override void Draw(SpriteBatch renderer)
        {
            Vector2 finalPosition = (Owner.Position + Vector2.Transform(Offset, Matrix.CreateRotationZ(Owner.Rotation)));
            renderer.DrawString(mFont, mText, finalPosition, RenderColour, Rotation, Centre, Scale, SpriteEffects, Depth);
        }

        public override Rectangle GetBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            // Ceiling rounds up, so a scaled width of 10.2 pixels gives 11 and the bounds still
            // cover the whole string.
            bounds.Width = (int)Math.Ceiling((mFont.MeasureString(mText).X * Scale.X));
            bounds.Height = (int)Math.Ceiling((mFont.MeasureString(mText).Y * Scale.Y));
            return bounds;
        }

        public void SetText(string text)
        {
            if (text != null)
            {
                mText = text;
            }
            else
            {
                mText = string.Empty;
            }
            // Starts from the middle of the measured text, which the Centre flag leaves as it is;
            // each of the other flags moves one axis.
            Vector2 centre = mFont.MeasureString(mText) * 0.5f;
            // Checks bits 0 to 4 one at a time, so combined flags are applied in bit order; Left |
            // Bottom sets the centre to (0, 0).
            for (int i = 0; i < 5; ++i)
            {
                int mask = (int)mAlignment & (1 << i);
                if (mask > 0)
                {
                    switch ((TextAlignment)mask)
                    {
                        case TextAlignment.Left:
                            {
                                centre.X = 0.0f;
                                break;
                            }
                        case TextAlignment.Right:
                            {
                                centre.X = 2 * centre.X;
                                break;
                            }
                        case TextAlignment.Top:
                            {
                                // Doubles the half height to the full height, so for a string 20
                                // pixels high the origin Y becomes 20.
                                centre.Y = 2 * centre.Y;
                                break;
                            }
                        case TextAlignment.Bottom:
                            {
                                centre.Y = 0.0f;
                                break;
                            }
                        // The Centre bit, and any bit without its own case, leave the midpoint
                        // unchanged.
                        default:
                            { break; }
                    }
                }
            }
            Centre = centre;
        }

        public void SetAlignment(TextAlignment alignment)
        {
            mAlignment = alignment;
            // Setting the current text again is what recomputes Centre for the new flags.
            SetText(mText);
        }
    }
}
