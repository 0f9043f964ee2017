namespace SpaceSalvagerBeta.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SpaceSalvagerBeta.Objects;
    using SpaceSalvagerBeta.Objects.GameObjects;
    using SpaceSalvagerBeta.Utilities;

    /// <summary>
    /// Contains logic pertaining to a camera seeing the world of many levels, constructed with a given target and player.
    /// </summary>
    public class Camera 
    {
        /// <summary>
        /// Every zoom passed to SetZoom is clamped into this range.
        /// </summary>
        public const float ZoomMinUnscaled = 0.5F;
        public const float ZoomMaxUnscaled = 1.0F;

        private DrawableObject mTarget;
        private LocalPlayer mPlayer;
        private float mZoom;

        private RenderEvent mPreRender;
        private RenderEvent mPostRender;

        /// <summary>
        /// Gets the target that the camera tracks.
        /// </summary>
        public DrawableObject Target
        {
            get { return mTarget; }
        }

        /// <summary>
        /// Gets the player that the camera belongs to.
        /// </summary>
        public LocalPlayer Player
        {
            get { return mPlayer; }
        }

        /// <summary>
        /// Gets the current level of zoom.
        /// </summary>
        public float Zoom
        {
            get { return mZoom; }
        }

        /// <summary>
        /// Event raised before the level is rendered.
        /// </summary>
        public RenderEvent PreRenderEvent
        {
            get { return mPreRender; }
            set { mPreRender = value; }
        }

        public RenderEvent PostRenderEvent
        {
            get { return mPostRender; }
            set { mPostRender = value; }
        }

        public Viewport Viewport
        {
            get { return mPlayer.Viewport; }
        }

        public delegate void RenderEvent(Camera sender, SpriteBatch renderer);

        /// <summary>
        /// Initializes a new instance of the Camera class.
        /// </summary>
        /// <param name="target">The target to track.</param>
        public Camera(DrawableObject target, LocalPlayer player)
        {
            mTarget = target;
            mPlayer = player;
            mZoom = 1.0F;
        }

        /// <summary>
        /// Gets the camera transformation matrix based on player ships.
        /// </summary>
        /// <returns>Zoom sensitive transformation matrix.</returns>
        public Matrix GetZoomCamera()
        {
            // The matrix moves the target to the origin, scales by zoom, then shifts to the
            // viewport centre, so the target stays centred on screen.
            return CalculateCamera(mTarget.Position, new Vector2(mZoom), 0.0F, new Vector2(Viewport.Width, Viewport.Height) * 0.5F);
        }

        /// <summary>
        /// Gets the regular camera transformation matrix based on player ships.
        /// </summary>
        /// <returns>Regular transformation matrix.</returns>
        public Matrix GetRegularCamera()
        {
            // The same transform at scale 1, used for environment layers that should not zoom.
            return CalculateCamera(mTarget.Position, Vector2.One, 0.0F, new Vector2(Viewport.Width, Viewport.Height) * 0.5F);
        }

        /// <summary>
        /// Sets the level of zoom on the camera.
        /// </summary>
        /// <param name="zoom">The level of zoom.</param>
        public void SetZoom(float zoom)
        {
            mZoom = MathHelper.Clamp(zoom, ZoomMinUnscaled, ZoomMaxUnscaled);
        }

        /// <summary>
        /// Renders anything that the camera should tell the level it's seeing.
        /// </summary>
        /// <param name="renderer">The renderer to use.</param>
        public void PreRender(SpriteBatch renderer)
        {
            if (mPreRender != null)
            {
                mPreRender(this, renderer);
            }
        }

        public void PostRender(SpriteBatch renderer)
        {
            if (mPostRender != null)
            {
                mPostRender(this, renderer);
            }
        }

        public static Matrix CalculateCamera(Vector2 position, Vector2 scale, float rotation, Vector2 centre)
        {
            // XNA multiplies row vectors, so these are applied left to right: translate, rotate,
            // scale, then re-centre.
            return Matrix.CreateTranslation(-new Vector3(position, 0.0F)) *
                    Matrix.CreateRotationZ(rotation) * 
                    Matrix.CreateScale(new Vector3(scale, 1.0F)) * 
                    Matrix.CreateTranslation(new Vector3(centre, 0.0F));
        }
    }
}
