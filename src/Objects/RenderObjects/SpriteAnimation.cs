/*
 * Animates a sprite by moving its Source rectangle across a region of a sprite sheet, row by row,
 * each time the base Sprite calls Update. The timer argument is stored as TickMax.
 * SpriteAnimationBlended also remembers the last two frames it left. It draws them with alpha
 * taken from TickCurrent / TickMax, so consecutive frames cross-fade instead of snapping.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;

using SpaceSalvagerBeta.Objects.GameObjects;

using SpaceSalvagerBeta.Objects.RenderObjects.Effects;

namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    /*
     * Animated sprite.  Waits a certain amount of time then cycles along a spritesheet, either in a single row or ranges.
     */
    public class SpriteAnimation : Sprite
    {
        private Rectangle mBounds;
        public Rectangle AnimationBounds { get { return mBounds; } }

        /// <summary>
        /// source is the whole animation region on the sheet, and frame is the first frame
        /// rectangle handed to the base Sprite.
        /// </summary>
        public SpriteAnimation(float timer, Texture2D texture, DrawableObject owner, Rectangle source, Rectangle frame, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(texture, owner, frame, depth, scale, colour, effects, rotation)
        {
            mBounds = source;
            TickMax = timer;
        }

        /// <summary>
        /// Here both the region and the first frame come from TextureManager by file path.
        /// </summary>
        public SpriteAnimation(float timer, String filepath, DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(filepath, owner, depth, scale, colour, effects, rotation)
        {
            TickMax = timer;
            // A property cannot be passed as an out argument, so Source is copied into a local,
            // filled, then written back.
            Rectangle source = Source;
            TextureManager.GetSpriteData(filepath, out mBounds, out source);
            Source = source;
        }

        protected override void Update(float delta)
        {
            Rectangle frame = Source;
            // Frames advance along a row first, then move to the next row, then wrap back to the
            // start of the bounds.
            frame.X += frame.Width;
            // Example: region 256 wide from X = 0 with 64-wide frames. The frame at X = 192 steps
            // to 256, which is not inside the region, so it wraps to X = 0 one row down.
            if (frame.X >= mBounds.Right)
            {
                frame.X = mBounds.Left;
                frame.Y += frame.Height;
                // Past the last row the animation loops to the first frame.
                if (frame.Y >= mBounds.Bottom)
                {
                    frame.Y = mBounds.Top;
                }
            }
            Source = frame;          
        }
    }

    public class SpriteAnimationBlended: SpriteAnimation
    {
        Rectangle mPreviousFrame;
        Rectangle mCurrentFrame;

        public SpriteAnimationBlended(float timer, Texture2D texture, DrawableObject owner, Rectangle source, Rectangle frame, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(timer, texture, owner, source, frame, depth, scale, colour, effects, rotation)
        {
            // Both remembered frames start as the first frame, so the earliest draws stack the
            // same frame.
            mPreviousFrame = mCurrentFrame = frame;
        }

        public SpriteAnimationBlended(float timer, String filepath, DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation)
            : base(timer, filepath, owner, depth, scale, colour, effects, rotation)
        {
            mPreviousFrame = mCurrentFrame = Source;
        }

        protected override void Update(float delta)
        {
            // The frame is captured before base.Update so a change of frame can be detected.
            Rectangle frame = Source;
            base.Update(delta);
            if (frame != Source)
            {
                // After a change, mCurrentFrame holds the frame just left and mPreviousFrame the
                // one before it, while Source already shows the new frame.
                mPreviousFrame = mCurrentFrame;
                mCurrentFrame = frame;
            }
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // The older frame fades out as the tick grows, e.g. TickCurrent / TickMax = 0.25 draws
            // it at 0.75 alpha.
            renderer.Draw(Texture, Owner.Position + Offset, mPreviousFrame, Tools.PremultiplyAlpha(Colour, 1 - TickCurrent / TickMax), Rotation + Owner.Rotation, Centre, Scale, SpriteEffects, Depth);
            renderer.Draw(Texture, Owner.Position + Offset, mCurrentFrame, Tools.PremultiplyAlpha(Colour, 1), Rotation + Owner.Rotation, Centre, Scale, SpriteEffects, Depth);
            float fade = Fade;
            // Fade is set to the tick fraction only for the base draw of Source, then restored so
            // the stored value is unchanged.
            Fade = TickCurrent / TickMax;
            base.Draw(renderer);
            Fade = fade;
        }
    }
}
