/*
 * Models a laser weapon that heats up with each shot and cools by delta on every update. Firing
 * adds heat from the template, scaled by the firing player's data when a player controls the ship.
 * Reaching MaxHeat sets the refire timer to MaxHeat, and the state then reports the laser as
 * overheated. One shot object is reused while the space still holds it and is rebuilt otherwise.
 * The red channel of the HUD colour scales with heat.
 */
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Shots;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Weapons
{
    public class Laser : Weapon
    {
        #region Constants

        public const float MaxHeat = 10f;

        #endregion

        #region Variables

        private float mCurrentHeat;
        private LaserShot mShot;
        
        #endregion

        #region Properties

        public new Data.Ships.Modules.Weapons.LaserData TemplateData
        {
            get { return base.TemplateData as Data.Ships.Modules.Weapons.LaserData; }
        }

        #endregion

        #region Constructors

        public Laser(Data.Ships.Modules.Weapons.LaserData template) : base(float.MaxValue, template, "laser")
        {
            mCurrentHeat = 0;
        }

        #endregion

        #region Override Methods

        protected override void Update(float delta)
        {
            mCurrentHeat -= delta;
            // Heat is clamped at zero, so cooling never makes it negative.
            mCurrentHeat = (mCurrentHeat < 0f ? 0f : mCurrentHeat);

            base.Update(delta);
        }
        public override float GetPercentageState()
        {
            return mCurrentHeat / MaxHeat;
        }
        public override string GetState()
        {
            //Overheated.
            if (RefireTimer > GetROF())
                return "Overheated";

            if (RefireTimer > 0)
                return "Firing";

            return "Ready";
        }

        protected override void Firing()
        {
            var p = Owner.GetController() as PlayerController;
            // Ships without a player controller pass null player data.
            mCurrentHeat += TemplateData.GetHeatPerShot(p != null ? p.Player.Player : null);

            //Stops firing if overheated.
            if (mCurrentHeat >= MaxHeat)
            {
                RefireTimer = MaxHeat; //Added to item to prevent firing.
            }
        }
        protected override GameObject GetShot()
        {
            // A new shot is built if none exists or the space no longer holds it; otherwise the
            // existing one is reset and returned again.
            if (mShot == null || !ComponentOwner.ContainsObject(mShot))
            {
                mShot = new LaserShot(this, Owner.Template.EngineColour, Owner);
            }
            else
            {
                mShot.Reset();
            }

            return mShot;
        }

        #endregion

        #region Is Colouring

        /// <summary>
        /// Returns the colour to be used to 
        /// render the HUD Object.
        /// </summary>
        public override Color GetHUDColour()
        {
            Color colour = base.GetHUDColour();

            switch (GetState())
            {
                case ("Overheated"):
                    return colour;
            }

            // Example: at heat 5 the red channel is halved, and at zero heat it is 0, while green
            // and blue stay unchanged.
            float heatFraction = mCurrentHeat / MaxHeat;

            return new Color(
                colour.ToVector3().X * heatFraction,
                colour.ToVector3().Y,
                colour.ToVector3().Z);
        }

        #endregion
    }
}
