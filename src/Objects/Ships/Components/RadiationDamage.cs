/*
 * Damages a ship on each update while its position lies outside its component owner's outer
 * sphere, scaling the hit with how far past the edge the ship is.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.Ships.Components
{
    public class RadiationDamage : GameObject
    {
        #region Fields
        private const float DamageMultiplier = 0.05f;

        private SpaceShip mOwner;
        #endregion

        #region Properties
        private BoundingSphere mOuterSphere
        {
            get
            {
                return this.mOwner.ComponentOwner.OuterSphere;
            }
        }
        #endregion

        #region Methods
        public RadiationDamage(SpaceShip ship) : base(ship.ComponentOwner)
        {
            this.mOwner = ship;
            TickMax = 0.25f;
        }
        
        protected override void Update(float delta)
        {
            if (this.mOuterSphere.Contains(new Vector3(this.mOwner.Position, 0)) == ContainmentType.Disjoint)
            {
                // Containment uses the position lifted to z = 0, and the distance is measured in
                // the XY plane from the sphere's centre, so damage is (distance − radius) × 0.05 ×
                // delta; 200 units past the edge with a delta of 0.25 deals 2.5.
                float damage = Vector2.Distance(new Vector2(this.mOuterSphere.Center.X, this.mOuterSphere.Center.Y), mOwner.Position);
                
                damage -= this.mOuterSphere.Radius;
                damage *= DamageMultiplier * delta;

                // The ship is passed as its own damage source, with no direction.
                this.mOwner.Damage(damage, DamageType.Environment, Vector2.Zero, this.mOwner);
            }
        }
        #endregion
    }
}
