/*
 * A weapon that builds heat. Each shot adds HeatPerShot and each update removes delta. When heat
 * reaches MaxHeat, the refire timer is forced to MaxHeat, which locks the gun out longer than its
 * normal fire rate. Shots are Shot objects carrying a fresh animated sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Objects.RenderObjects;

using SpaceSalvagerBeta.Objects.Ships.Shots;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;

using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Weapons
{
    public class PlasmaCannon: Weapon
    {
        private const float MaxHeat = 10;

        public PlasmaCannonData TemplateData { get { return base.TemplateData as PlasmaCannonData; } }

        private float mCurrentHeat;

        /// <summary>
        /// 1000 becomes the shot speed in Weapon, and "plasma_cannon" is the sound played on each
        /// shot.
        /// </summary>
        public PlasmaCannon(PlasmaCannonData template) : base(1000, template, "plasma_cannon")
        {
            mCurrentHeat = 0; 
        }

        protected override void Update(float delta)
        {
            // Heat never goes below zero.
            mCurrentHeat -= delta;

            if (mCurrentHeat < 0)
                mCurrentHeat = 0;

            // The base update counts down the refire timer.
            base.Update(delta);
        }

        public override float GetPercentageState()
        {
            return mCurrentHeat / MaxHeat;
        }

        public override string GetState()
        {
            // This only triggers after an overheat, when the timer was set to MaxHeat. Example:
            // ROF 0.5 gives "Overheated" until the timer falls to 0.5, then "Charging".
            if (RefireTimer > GetROF())
            {
                return "Overheated";
            }
            else if (RefireTimer > 0)
            {
                return "Charging";
            }
            else
            {
                return "Ready";
            }
        }

        protected override void Firing()
        {
            // Weapon.Fire sets RefireTimer to the ROF before calling Firing, so the overheat value
            // set below replaces it. Example: HeatPerShot 2.5 with no cooling overheats on the
            // fourth shot.
            mCurrentHeat += TemplateData.HeatPerShot;

            if (mCurrentHeat >= MaxHeat)
            {
                RefireTimer = MaxHeat;
            }
        }

        protected override GameObject GetShot()
        {
            // The animation is built with no owner and a 0.125 frame timer. It takes the firing
            // ship's depth and rotation.
            SpriteAnimation anim = new SpriteAnimation(0.125f, TemplateData.SpritePath, null, Owner.RenderComponent.Depth, Vector2.One, Color.White, SpriteEffects.None, Owner.RenderComponent.Rotation);
            Shot shot = new Shot(Speed, TemplateData, Owner, anim);

            return shot;
        }

        public override Color GetHUDColour()
        {
            return base.GetHUDColour();
        }
    }
}
