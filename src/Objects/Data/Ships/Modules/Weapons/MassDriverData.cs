/*
 * Holds the template data for a mass-driver weapon: a magazine capacity and a reload time added to
 * the shared weapon fields. Those shared fields go to WeaponData with the Mass damage type. Load
 * and Save handle this class's two keyed lines and pass every other key to the base class. The
 * class can also clone itself, build a MassDriver game object from itself, describe itself as
 * text, and shorten its reload time by the player's mass driver talent.
 */
using System.IO;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons
{
    public class MassDriverData : WeaponData
    {
        #region Properties

        private int       mMagazineCapacity;
        private float     mReloadTime;

        #endregion

        #region Properities

        public int MagazineCapacity
        {
            get { return mMagazineCapacity; }
        }

        #endregion

        #region Constructors

        public MassDriverData(int magazineCap, float reloadTime, float rof, int damage, string name, string spritePath, 
            int mass, int pointReq, int cost)
            : base(rof, Objects.Ships.Modules.Weapons.DamageType.Mass, damage, name, spritePath, mass, pointReq, cost)
        {
            mReloadTime = reloadTime;
            mMagazineCapacity = magazineCap;
        }
        /// <summary>
        /// Both fields keep their zero defaults unless Load is handed their keys.
        /// </summary>
        public MassDriverData(StreamReader reader) : base(reader)
        {
        }

        #endregion

        #region Override Methods

        /**********************************************************
         * Save/Load Before Class:
         * 
         * MAGAZINE_CAPACITY:               -               int capacity.
         * RELOAD_TIME:                     -               float time.
         * 
         **********************************************************/
        protected override void Load(string[] line, StreamReader reader)
        {
            // line[0] is the key with its colon and line[1] is the value, parsed in the current
            // culture's number format.
            switch (line[0])
            {

                /***Mass Driver Capacity from file.***/
                case ("MAGAZINE_CAPACITY:"):
                    mMagazineCapacity = int.Parse(line[1]);
                    break;
                
                /***Reload time from file.***/
                case("RELOAD_TIME:"):
                    mReloadTime = float.Parse(line[1]);
                    break;
                    
                default:
                    base.Load(line, reader);
                    break;
            }
        }
        /// <summary>
        /// This class's two keys are written before the base fields, each as the key, a tab and the
        /// value.
        /// </summary>
        protected override void Save(StreamWriter writer)
        {
            /***Reload time to file.***/
            writer.WriteLine("RELOAD_TIME:\t" + mReloadTime);
            
            /***Magazine Capacity to file.***/
            writer.WriteLine("MAGAZINE_CAPACITY:\t" + mMagazineCapacity);
            
            base.Save(writer);
        }
        public override string GetDataName()
        {
            return "MASSDRIVER_DATA";
        }

        public override string GetDataString()
        {
            string t = base.GetDataString();
            t += '\n';

            //Magazine.
            t += mMagazineCapacity + " (Capacity)" + '\n';

            //Reload.
            t += mReloadTime + " (Reload)" + '\n';
            t += '\n';

            t += "Weapon Cert. " + PointRequirement + " needed";

            return t;
        }
        public override GameObject GetObjectFromData()
        {
            return new Objects.Ships.Modules.Weapons.MassDriver(this);
        }
        public override ItemData Clone()
        {
            // Damage is cast to int here, so a fractional damage value would be truncated in the
            // copy.
            return new MassDriverData(mMagazineCapacity, mReloadTime ,RateOfFire, (int)Damage, Name, SpritePath, Mass, PointRequirement, Cost);
        }

        /// <summary>
        /// The rate of fire ignores the player, unlike the reload time.
        /// </summary>
        public override float GetROF(PlayerData player)
        {
            return RateOfFire;
        }

        #endregion

        #region Accessing Methods

        public float GetReloadTime(PlayerData player)
        {
            if (player == null)
                return mReloadTime;

            // Each talent point cuts TalentPercentage of the base time: with 2 s, a percentage of
            // 0.1 and talent 3, the result is 2 - 2 * 0.1 * 3 = 1.4 s.
            return mReloadTime - (mReloadTime * TalentPercentage * player.GetTalent("Mass Drivers"));
        }

        #endregion
    }
}
