/*
 * Draws a horizontal bar on screen: a background rectangle, a foreground fill whose width follows
 * a 0..1 fraction, and a border of four thick lines. Setting Percentage only changes the target.
 * Update moves the shown fill toward that target over several frames, and Draw uses the shown
 * value.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Utilities;

using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Items
{
    public class ProgressBar : DrawableObject
    {
        /// <summary>
        /// Border thickness in pixels; half of it (2, by integer division) is how far each edge is
        /// shifted.
        /// </summary>
        private const int Border = 4;

        private Texture2D mBlankTexture;
        private Rectangle mBlankSource;

        private Rectangle mBounds;
        /// <summary>
        /// The fill fraction actually drawn, which trails mPercentage while Update eases it toward
        /// the target.
        /// </summary>
        private float mCurrentPercentage;

        private float mPercentage;
        public float Percentage
        {
            get { return mPercentage; }
            set { mPercentage = MathHelper.Clamp(value, 0 , 1); }
        }

        private Color mBackgroundColour;
        public Color BackgroundColour
        {
            get { return mBackgroundColour; }
            set { mBackgroundColour = value; }
        }

        private Color mForegroundColour;
        public Color ForegroundColour
        {
            get { return mForegroundColour; }
            set { mForegroundColour = value; }
        }

        private Color mBorderColour;
        public Color BorderColour
        {
            get { return mBorderColour; }
            set { mBorderColour = value; }
        }

        public ProgressBar(Rectangle bounds, SalvagerComponent owner)
            : base(new Vector2(bounds.X, bounds.Y), owner)
        {
            Percentage = 0.0f;

            mBounds = bounds;
            mBlankTexture = TextureManager.GetSpriteData("Blank", out mBlankSource, out mBlankSource);

            mBackgroundColour = Color.Black;
            mForegroundColour = Color.White;
            mBorderColour = DrawManager.SpaceSalvagerRed;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            // Moves the drawn fraction toward the target by a step scaled with delta, so the fill
            // slides instead of jumping.
            mCurrentPercentage = Tools.LerpAngle(mCurrentPercentage, mPercentage, MathHelper.TwoPi * delta);
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // The bounds follow Position every frame, rounded to whole pixels, so moving the
            // object moves the bar.
            mBounds.X = (int)Math.Round(Position.X);
            mBounds.Y = (int)Math.Round(Position.Y);

            base.Draw(renderer);

            renderer.Draw(mBlankTexture, mBounds, mBlankSource, mBackgroundColour);

            Rectangle progress = mBounds;
            // The fill width is the bar width times the drawn fraction, e.g. a 200 px bar at 0.37
            // gives 74 px.
            progress.Width = (int)Math.Round(progress.Width * mCurrentPercentage);

            renderer.Draw(mBlankTexture, progress, mBlankSource, mForegroundColour);

            Vector2[] borderPoints = new Vector2[4];
            borderPoints[0] = new Vector2(mBounds.Left, mBounds.Top);
            borderPoints[1] = new Vector2(mBounds.Left, mBounds.Bottom);
            borderPoints[2] = new Vector2(mBounds.Right, mBounds.Bottom);
            borderPoints[3] = new Vector2(mBounds.Right, mBounds.Top);

            // Edge i runs from corner i to corner i+1, wrapping back to corner 0. Its offset moves
            // it Border/2 back along its own direction, so each line starts past the corner it
            // begins at.
            Vector2[] borderOffsets = new Vector2[4];
            borderOffsets[0] = new Vector2(0, -Border/2);
            borderOffsets[1] = new Vector2(-Border/2, 0);
            borderOffsets[2] = new Vector2(0, Border/2);
            borderOffsets[3] = new Vector2(Border/2, 0);


            Vector2 current, next, offset;
            for (int i = 0; i < borderPoints.Length; i++)
            {
                current = borderPoints[i];
                next = borderPoints[(i + 1) % borderPoints.Length];
                offset = borderOffsets[i];

                DrawManager.DrawLine(renderer, mBlankTexture, mBorderColour, Border, current + offset, next + offset, mBlankSource);
            }
        }
    }
}
