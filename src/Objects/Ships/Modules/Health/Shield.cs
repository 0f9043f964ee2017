using System;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Health
{
    /// <summary>
    /// Outermost health module. Every damage type is taken at face value. Once no damage has been
    /// taken for the template's recharge delay, it recharges by the template's recharge amount per
    /// second. Boosting pays with shield through Damage, so it also holds the recharge back.
    /// </summary>
    public class Shield : BaseHealth
    {
        /// <summary>
        /// Seconds left before the shield starts to recharge again.
        /// </summary>
        private float mRechargeWait;

        public Shield(ShieldData template)
            : base(template.GetHealth(null), template)
        {
            mRechargeWait = 0f;
        }

        protected override void Update(float delta)
        {
            if (mRechargeWait > 0)
            {
                mRechargeWait -= delta;
            }
            else if (Health < MaxHealth)
            {
                // With a recharge amount of 20 and delta 0.5, 10 health comes back, never above
                // the maximum.
                Health = Math.Min(MaxHealth, Health + (TemplateData as ShieldData).RechargeAmount * delta);
            }
        }

        public override float Damage(float amount, DamageType damage)
        {
            float original = Health;
            amount = base.Damage(amount, damage);

            // Every hit restarts the delay, read for the owning player when there is one, and with
            // null otherwise.
            PlayerController play = Owner.GetController() as PlayerController;
            mRechargeWait = (TemplateData as ShieldData).GetRechargeDelay(play != null ? play.Player.Player : null);

            // The health taken builds up the SpecialisationRank, as with armour. Environment
            // damage, boosting included, does not count.
            if (damage != DamageType.Environment)
                TemplateData.SpecialisationRank += original - Health;

            return amount;
        }

        protected override float GetDamage(float amount, DamageType damage)
        {
            return amount;
        }
    }
}
