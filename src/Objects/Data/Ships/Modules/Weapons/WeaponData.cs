/*
 * Holds the stats that weapon items share: rate of fire, damage type and damage. It writes them as
 * tagged, tab-separated lines after the base item data and reads them back by tag. It checks a
 * player's Weapons attribute against the item's point requirement, builds a stats summary that
 * includes damage per second, and scales damage by that attribute and the specialisation level.
 * Subclasses supply the rate-of-fire calculation.
 */
using System;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons
{
    public abstract class WeaponData : ItemData
    {
        private float mRateOfFire;
        private DamageType mDamageType;
        private float mDamage;

        protected float RateOfFire
        {
            get
            {
                return mRateOfFire;
            }
        }

        public DamageType DamageType
        {
            get
            {
                return mDamageType;
            }
        }

        protected float Damage
        {
            get
            {
                return mDamage;
            }
        }

        public WeaponData(float rof, DamageType type, int damage, string name, string spritePath, int mass, int pointReq, int cost) :
            base(name, spritePath, mass, pointReq, cost)
        {
            mRateOfFire = rof;
            mDamageType = type;
            // Damage comes in as an int but is stored as a float.
            mDamage = damage;
        }

        public WeaponData(StreamReader reader) :
            base(reader)
        {

        }

        protected override void Save(StreamWriter writer)
        {
            base.Save(writer);
            // Lines look like "ROF:" then a tab then the value; Load matches these exact tags,
            // colon included.
            writer.WriteLine("ROF:\t" + mRateOfFire);
            writer.WriteLine("TYPE:\t" + (int)mDamageType);
            writer.WriteLine("DAMAGE:\t" + mDamage);
        }

        protected override void Load(string[] line, StreamReader reader)
        {
            // line[0] is the tag and line[1] its value; any tag not handled here goes to the base
            // class.
            switch(line[0])
            {
                case "ROF:":
                mRateOfFire = float.Parse(line[1]);
                break;
                case "TYPE:":
                // The damage type is stored as its integer value, so reordering the enum would
                // change what saved files load as.
                mDamageType = (DamageType) int.Parse(line[1]);
                break;
                case "DAMAGE:":
                mDamage = float.Parse(line[1]);
                break;
                default:
                base.Load(line, reader);
                break;
            }
        }

        public override bool CanUseItem(PlayerData player)
        {
            return PointRequirement <= player.GetAttribute("Weapons");
        }

        public override string GetDataString()
        {
            string text = base.GetDataString();
            text += '\n'; 
            // The "#,##0" format shows whole numbers only, so the earlier rounding to two places
            // does not show. For example, a rate of 1.4 with damage 10 displays as 1 (ROF), 10
            // (Damage) and 14 (DPS).
            text += Math.Round(mRateOfFire, 2).ToString("#,##0") + " (ROF)" + '\n';
            text += mDamage.ToString("#,##0") + " (Damage)" + '\n';
            text += Math.Round(mDamage * mRateOfFire, 2).ToString("#,##0") + " (DPS)" + '\n';
            return text;
        }

        public override int[] SpecialisationRanks()
        {
            return new int[] { 10, 100, 1000 };
        }

        public float GetDamage(PlayerData player)
        {
            if(player == null)
            {
                return mDamage;
            }

            // Damage is scaled by one plus the attribute bonus plus the specialisation bonus. For
            // example, damage 10, Weapons attribute 5, AttributePercentage 0.02 and specialisation
            // 0 gives 10 + 10 × 0.1 = 11. A null player gets the unscaled damage.
            return mDamage + (mDamage * ((AttributePercentage * player.GetAttribute("Weapons") + (SpecialisationPercentage * this.SpecialisationLevel))));
        }

        public abstract float GetROF(PlayerData player);
    }
}
