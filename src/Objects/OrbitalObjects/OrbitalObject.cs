/*
 * Moves an object around a fixed centre on a circle of radius OrbitDistance, advancing a step
 * counter by OrbitalSpeed on each Update. A full lap takes OrbitDistance steps. Rotation follows
 * the orbit angle plus RotationMod.
 */
using System;

using Microsoft.Xna.Framework;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Components.Space;

namespace SpaceSalvagerBeta.Objects.OrbitalObjects
{
    /// <summary>
    /// An x-plane orbital object.
    /// </summary>
    public class OrbitalObject : DrawableObject
    {
        #region Members
        int mOrbitDistance;
        float mRotationMod;
        float mStepIncrement;
        #endregion

        #region Orbital Members
        Vector2 mOrbitalCentre;
        float mStep;
        /// <summary>
        /// Steps per lap, set equal to the orbit distance. Distance 300 and speed 1.5 make one lap
        /// every 200 updates, about 6.7 s at GameObject's default 1/30 s tick.
        /// </summary>
        int mSteps;
        #endregion

        #region Properties
        public int OrbitDistance
        {
            get { return mOrbitDistance; }
            set { mOrbitDistance = value; }
        }
        public float RotationMod
        {
            get { return mRotationMod; }
            set { mRotationMod = value; }
        }
        public float OrbitalSpeed
        {
            get { return mStepIncrement; }
            set { mStepIncrement = value; }
        }
        #endregion

        #region Special Properties
        /// <summary>
        /// Hides the base property so callers get a Space. The getter uses an explicit cast, which
        /// throws if the base owner is some other SalvagerComponent.
        /// </summary>
        public new Space ComponentOwner
        {
            get { return (Space)base.ComponentOwner; }
            set { base.ComponentOwner = value; }
        }
        #endregion

        #region Constructors
        public OrbitalObject(int orbitalDistance, Vector2 orbitalPoint, float orbitalSpeed, float rotationMod, int startingCycles, Space owner)
            : base(orbitalPoint + new Vector2(0.0f, (float)orbitalDistance), owner)
        {
            mStep = 0.0f;
            mSteps = orbitalDistance;

            mOrbitalCentre = orbitalPoint;
            mOrbitDistance = orbitalDistance;
            mStepIncrement = orbitalSpeed;
            mRotationMod = rotationMod;
        }
        #endregion

        #region Updating methods
        /// <summary>
        /// Update this object.
        /// </summary>
        /// <param name="delta">The amount of time since last update.</param>
        protected override void Update(float delta)
        {
            // The step grows by a fixed amount per Update and is not scaled by delta, so speed is
            // per update. Reaching mSteps wraps the step to 0.
            mStep += mStepIncrement;

            if (mStep >= mSteps)
            {
                mStep = 0.0f;
                Rotation = 0;
            }

            CalculatePosition();

            base.Update(delta);
        }
        /// <summary>
        /// Calculate the position of the object based on time.
        /// </summary>
        private void CalculatePosition()
        {
            // The angle is in radians. Step 75 of 300 gives π/2, putting the object at centre +
            // (0, 300) with Rotation π/2 + RotationMod.
            float plotPoint = mStep * ((float)Math.PI * 2.0f) / mSteps;
            // The position is measured from the orbit's centre.
            Position = mOrbitalCentre + new Vector2(
                (mOrbitDistance) * (float)System.Math.Cos(plotPoint),
                (mOrbitDistance) * (float)System.Math.Sin(plotPoint));

            Rotation = plotPoint + mRotationMod;
        }

        public void ForceCycle(float percentage)
        {
            // percentage is a fraction of a lap: 0.25 with 300 steps sets step 75, a quarter turn.
            // Values of 1 or more are reset to 0 by the next Update.
            mStep = mSteps * percentage;

            CalculatePosition();
        }
        #endregion
    }
}
