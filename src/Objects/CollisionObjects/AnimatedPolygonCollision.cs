using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Components;

namespace SpaceSalvagerBeta.Objects.CollisionObjects
{
    public class AnimatedPolygonCollision : PolygonCollision
    {
        private Dictionary<Point, Vector2[]> mPolygons;

        private Point mCurrentFrame;
        private float mMaxRadius;

        private SpriteAnimation mAnimation
        {
            get { return Owner.RenderComponent as SpriteAnimation; }
        }

        public AnimatedPolygonCollision(DrawableObject owner) : base(owner)
        {
        }

        protected override void CalculateCollisionModel()
        {
            //This operation is extremely slow since it requires computation of several polygons (For each frame)
            SpriteAnimation animation = Owner.RenderComponent as SpriteAnimation;


            mPolygons = new Dictionary<Point, Vector2[]>();
            mCurrentFrame = new Point(animation.Source.X, animation.Source.Y);

            base.CalculateCollisionModel();

            //Initialise a polygon for each frame of the animation
            for (int x = animation.AnimationBounds.X; x < animation.AnimationBounds.Right; x += animation.Source.Width)
            {
                for (int y = animation.AnimationBounds.Y; y < animation.AnimationBounds.Bottom; y += animation.Source.Height)
                {
                    var vertices = Texture2DToPolygon(animation.Texture, new Rectangle(x, y, animation.Source.Width, animation.Source.Height));

                    // Fully transparent frames are left out of the dictionary.
                    if (vertices.Length > 0)
                        mPolygons.Add(new Point(x, y), vertices);

                    // SetVertices works out this frame's radius; the largest over all frames is kept.
                    SetVertices(vertices);
                    if (this.CircularRadius > mMaxRadius)
                        mMaxRadius = this.CircularRadius;
                }
            }

            // Back to the current frame's shape, with the largest radius.
            SetVertices(Texture2DToPolygon(animation.Texture, animation.Source));
            this.CircularRadius = mMaxRadius;
        }

        protected override void Update(float delta)
        {
            // Vertices are only swapped when the source frame changes, not on every update.
            if (mCurrentFrame.X != mAnimation.Source.X || mCurrentFrame.Y != mAnimation.Source.Y)
            {
                mCurrentFrame = new Point(mAnimation.Source.X, mAnimation.Source.Y);

                // A fully transparent frame, left out when the model was built, keeps the shape
                // of the frame before it.
                Vector2[] vertices;
                if (mPolygons.TryGetValue(mCurrentFrame, out vertices))
                    SetVertices(vertices);
                // SetVertices recalculates the radius for this frame alone; restoring the stored
                // maximum keeps the broad-phase circle the same size across frames.
                this.CircularRadius = mMaxRadius; //Preserve the radius circle - helpful otherwise collision framerate bugs become evident
            }
            base.Update(delta);
        }
    }
}
