/*
 * Defines the health-carrying item data that hull data builds on. Health is set by the constructor
 * or read back from a stream, and the subclass reports it through GetHealth. Save writes a HEALTH
 * entry before handing off to the base class, and Load picks out that entry by its first token,
 * leaving every other line to the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health
{
    public abstract class HealthData : ItemData
    {
        /// <summary>
        /// Subclasses can only read this value through Health; it changes only through the
        /// constructor or Load.
        /// </summary>
        private int mHealth;
        protected int Health
        {
            get { return mHealth; }
        }

        public HealthData( System.IO.StreamReader reader )
            : base( reader )
        {
        }

        public HealthData( int health, string name, string spritePath, int mass, int pointReq, int cost )
            : base( name, spritePath, mass, pointReq, cost )
        {
            mHealth = health;
        }

        public abstract int GetHealth( PlayerData player );

        /// <summary>
        /// The HEALTH line is written before base.Save runs, so the health entry comes ahead of the
        /// base item fields in the stream.
        /// </summary>
        protected override void Save( System.IO.StreamWriter writer )
        {
            writer.WriteLine( "HEALTH:\t" + mHealth );

            base.Save( writer );
        }
        protected override void Load( string[] line, System.IO.StreamReader reader )
        {
            switch ( line[0] )
            {
                // Load is called with one split line at a time, and line[0] must match the key
                // that Save writes, including the colon.
                case "HEALTH:":
                    mHealth = int.Parse( line[1] );
                    break;
                default:
                    base.Load( line, reader );
                    break;
            }
        }

        public override string GetDataString()
        {
            string retval = base.GetDataString() + '\n' + '\n';
            // With the "#,###,##0" format, 12500 prints as "12,500HP" and 0 prints as "0HP".
            retval += mHealth.ToString( "#,###,##0" ) + "HP" + '\n';

            return retval;
        }

        public override int[] SpecialisationRanks()
        {
            // The three ranks grow by a factor of five each time. For 100 health they are 500,
            // 2500 and 12500.
            return new int[] { 5 * mHealth, 25 * mHealth , 125 * mHealth }; 
        }
    }//class

}//namespace
