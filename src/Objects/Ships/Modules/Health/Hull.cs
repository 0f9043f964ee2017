using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Health
{
    /// <summary>
    /// Last health layer of a ship. Every damage type is taken at face value. Its health is kept
    /// in the ship template's CurrentHull, and the ship is destroyed when it reaches zero.
    /// </summary>
    public class Hull : BaseHealth
    {
        public Hull(HullData template)
            : base(template.GetHealth(null), template)
        {
        }

        /// <summary>
        /// The ship's Hull is the maximum and its CurrentHull the health left. The hull data made
        /// here has no mass and no cost, so attaching it changes neither the ship's mass nor its
        /// XP.
        /// </summary>
        public Hull(ActiveShipData ship)
            : base(ship.Hull, new HullData(ship.Hull, ship.Name, ship.SpritePath, 0, 0, 0))
        {
            Health = ship.CurrentHull;
        }

        protected override void Update(float delta)
        {
            // Owner is read once, because docking may detach the hull during this update.
            SpaceShip owner = Owner;
            if (owner != null)
                owner.Template.CurrentHull = Health;
        }

        protected override float GetDamage(float amount, DamageType damage)
        {
            return amount;
        }
    }
}
