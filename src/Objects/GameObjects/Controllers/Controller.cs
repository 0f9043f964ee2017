/*
 * Abstract base for objects that drive a Pawn at a given level. Each controller is created in the
 * same level as its target pawn. Its camera helpers return the first camera of that level and pass
 * on its zoomed or unzoomed matrix.
 */
namespace SpaceSalvagerBeta.Objects.GameObjects.Controllers
{
    using Microsoft.Xna.Framework;
    using SpaceSalvagerBeta.Components;

    public abstract class Controller : GameObject
    {
        private Pawn mTarget;
        private int mLevel;

        private float mCameraZoomMax;
        private float mCameraZoomMin;

        public Pawn Target
        {
            get { return mTarget; }
        }

        public int Level
        {
            get { return mLevel; }
        }

        protected float CameraZoomMax
        {
            get { return mCameraZoomMax; }
            set { mCameraZoomMax = value; }
        }

        protected float CameraZoomMin
        {
            get { return mCameraZoomMin; }
            set { mCameraZoomMin = value; }
        }

        /// <summary>
        /// The controller joins its target's owning level.
        /// </summary>
        public Controller(Pawn target, int level)
            : base(target.ComponentOwner)
        {
            mTarget = target;
            mLevel = level;
        }

        public abstract void DamagedBy(Pawn sender);

        /// <summary>
        /// Returns the first camera of the target's level, or null when it has none; both matrix
        /// helpers below need at least one camera to exist.
        /// </summary>
        public Camera GetCamera()
        {
            foreach (Camera item in mTarget.ComponentOwner.ForEachCamera())
            {
                return item;
            }

            return null;
        }

        public Matrix GetZoomCamera()
        {
            return GetCamera().GetZoomCamera();
        }

        public Matrix GetRegularCamera()
        {
            return GetCamera().GetRegularCamera();
        }
    }
}
