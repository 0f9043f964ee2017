/*
 * Armour item data: it keeps a polarisation and a current armour value, reads and writes them as
 * keyed lines, and builds an Armour game object from itself. When loading from a reader, each line
 * reaches the Load override. The two armour keys are stored here and every other key goes to the
 * base class. Health and polarisation come back either as stored or raised by a player bonus,
 * depending on whether a player is passed.
 */
using System;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;

using System.IO;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health
{
    public class ArmourData : HealthData
    {
        private float mPolarisation;
        /// <summary>
        /// A negative value means no current armour has been set yet.
        /// </summary>
        private float mCurrentHealth = -1;
        public float CurrentHealth { get { return mCurrentHealth; } set { mCurrentHealth = value; } }
        public ArmourData(StreamReader reader) : base(reader)
        {
            // This runs after base(reader) has called Load; with no CURRENT_ARMOUR line read, the
            // armour starts at its base health.
            if (mCurrentHealth < 0) mCurrentHealth = GetHealth(null);
        }
        public ArmourData(
            float polorisation,
            int health,
            string name,
            string spritePath, 
            int mass, 
            int pointReq, 
            int cost) : base(health, name, spritePath, mass, pointReq, cost)
        {
            mPolarisation = polorisation;
            // Armour built from parameters starts at full health.
            mCurrentHealth = health;
        }
        protected override void Save(StreamWriter writer)
        {
            // These key texts must match the case labels in Load exactly, or the values are not
            // read back.
            writer.WriteLine("POLARISATION:\t" + mPolarisation);
            writer.WriteLine("CURRENT_ARMOUR:\t" + mCurrentHealth);
            base.Save(writer);
        }
        protected override void Load(string[] line, StreamReader reader)
        {
            // line[0] holds the key and line[1] the value. Unknown keys go to the base class so
            // shared item fields still load.
            switch (line[0])
            {
                case ("POLARISATION:"):
                    mPolarisation = float.Parse(line[1]);
                    break;
                case ("CURRENT_ARMOUR:"):
                    mCurrentHealth = float.Parse(line[1]);
                    break;
                default:
                    base.Load(line, reader);
                    break;
            }
        }
        public override string GetDataName()
        {
            return "ARMOUR_DATA";
        }
        public override string GetDataString()
        {
            string result = base.GetDataString();
            result += '\n';
            // Shown as a whole percentage: a polarisation of 0.254 becomes 25.4, rounds to 25, and
            // shows as "25% (polarised)".
            result += (Math.Round(mPolarisation * 100, 0)) + "% (polarised)";

            return result;
        }
        public override bool CanUseItem(PlayerData player)
        {
            // True only when the player's Armour attribute is at least PointRequirement.
            return PointRequirement <= player.GetAttribute("Armour");
        }
        public override GameObject GetObjectFromData()
        {
            return new Armour(this);
        }
        public override ItemData Clone()
        {
            // The copy is rebuilt from base Health, so its current armour starts full rather than
            // matching this item's CurrentHealth.
            return new ArmourData(mPolarisation, Health, Name, SpritePath, Mass, PointRequirement, Cost);
        }
        public override int GetHealth(PlayerData player)
        {
            if (player == null)
            {
                return Health;
            }
            else
            {
                // The player only decides whether the bonus applies; the bonus itself comes from
                // this item's specialisation members. With Health 100, SpecialisationPercentage
                // 0.1 and SpecialisationLevel 2, this gives 100 + round(20) = 120.
                return Health + (int)Math.Round(Health * SpecialisationPercentage * SpecialisationLevel);
            }
        }
        public float GetPolarisation(PlayerData player)
        {
            if (player == null)
            {
                return mPolarisation;
            }
            else
            {
                // Closes a fraction of the gap to 1 given by AttributePercentage times the Armour
                // attribute. With 0.5, 0.05 and 4, this gives 0.5 + 0.5 × 0.2 = 0.6.
                return mPolarisation + (1 - mPolarisation) * (AttributePercentage * player.GetAttribute("Armour"));
            }
        }
    }
}
