/*
 * Armour is a health module that scales incoming damage by type, reducing laser damage by a
 * polarisation value taken from its ArmourData template. Damage that isn't environmental is added
 * to the template's specialisation rank, and each Update copies current health back into the
 * template.
 */
using System;

using Microsoft.Xna.Framework;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Health
{
    public class Armour : BaseHealth
    {
        //Armour specific values
        private float mPolarisation;

        public float Polarisation { get { return mPolarisation; } }

        public override SpaceShip Owner
        {
            get { return base.Owner; }
            set
            {
                base.Owner = value;

                // Assigning a ship recomputes polarisation for that ship's player, or for null
                // when the ship isn't player-controlled; clearing the owner keeps the last value.
                if (Owner != null)
                {
                    PlayerController play = Owner.GetController() as PlayerController;
                    mPolarisation = (TemplateData as ArmourData).GetPolarisation(play != null ? play.Player.Player : null);
                }
            }
        }

        /// <summary>
        /// The constructor clamps polarisation to the 0 to 1 range, so 1.3 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        public Armour(ArmourData template)
            : base(template.GetHealth(null), template)
        {
            //Set polarisation
            if (template.GetPolarisation(null) < 0)
                mPolarisation = 0;
            else if (template.GetPolarisation(null) > 1)
                mPolarisation = 1;
            else
                mPolarisation = template.GetPolarisation(null);
        }

        protected override void Update(float delta)
        {
            (TemplateData as ArmourData).CurrentHealth = Health;
        }

        public override Color GetHUDColour()
        {
            Color rtn = base.GetHUDColour();
            rtn = new Color(rtn.ToVector3() * 0.5f);

            // Each channel is halved first. At low health, red is scaled by the time frame and
            // green by its complement times a half, so a halved (0.4, 0.6, 0.2) with time 0.5
            // becomes (0.2, 0.15, 0.2).
            if (IsLowHealth())
            {
                float time = GetTimeFrame();
                rtn = new Color(rtn.ToVector3().X * time, rtn.ToVector3().Y * (1 - time) * 0.5f, rtn.ToVector3().Z);
            }

            return rtn;
        }

        public override float Damage(float amount, DamageType damage)
        {
            amount = base.Damage(amount, damage);

            //Add resilience to the ship - note that we don't add stuff for environment damage.
            if (damage != DamageType.Environment)
                TemplateData.SpecialisationRank += amount;

            //Done!
            return amount;
        }

        protected override float GetDamage(float amount, DamageType damage)
        {
            switch (damage)
            {
                case DamageType.Environment: return amount;
                // Example: polarisation 0.25 turns 10 laser damage into 7.5. Mass and plasma
                // damage are doubled, and environment damage passes unchanged.
                case DamageType.Laser: return amount * (1 - mPolarisation);
                case DamageType.Mass:
                case DamageType.Plasma: return 2 * amount;

                default:
                    throw new Exception("Damage type not supported!");
            }
        }
    }
}
