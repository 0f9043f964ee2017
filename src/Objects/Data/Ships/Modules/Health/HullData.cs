/*
 * Gives hull data a fixed health and turns it into a Hull game object. GetHealth ignores the
 * player, CanUseItem accepts any player, and Clone rebuilds the data from the same six values that
 * the full constructor takes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health
{
    /// <summary>
    /// Holds the data for a Hull
    /// </summary>
    public class HullData : HealthData
    {
        public HullData( System.IO.StreamReader reader )
            : base( reader )
        {
        }

        public HullData( int health, string name, string spritePath, int mass, int pointReq, int cost ) 
            : base( health, name, spritePath, mass, pointReq, cost )
        {
        }

        public override int GetHealth( PlayerData player )
        {
            // The player argument plays no part, so every player gets the stored health.
            return this.Health;
        }

        public override bool CanUseItem( PlayerData player )
        {
            return true;
        }

        public override ItemData Clone()
        {
            // Clone builds a new instance from the same values, so changing the copy leaves this
            // instance as it was.
            return new HullData( this.Health, Name, SpritePath, Mass, PointRequirement, Cost );
        }

        public override string GetDataName()
        {
            // Any caller that asks a hull for its data name gets a NotSupportedException.
            throw new NotSupportedException();
        }

        public override GameObject GetObjectFromData()
        {
            return new Hull( this );
        }
    }//class

}//namespace
