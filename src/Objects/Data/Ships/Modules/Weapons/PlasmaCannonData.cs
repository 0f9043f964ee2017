/*
 * Describes a plasma cannon weapon item: its heat per shot plus the weapon stats held by
 * WeaponData, saved and loaded as tagged text lines, and turned into a PlasmaCannon game object or
 * a fresh copy of itself. Save writes its own HEAT_PRODUCED line before the base lines, and Load
 * handles that tag and passes every other tag on to the base.
 */
using System;

using System.IO;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons
{
	public class PlasmaCannonData : WeaponData
	{
		private Single mHeatPerShot;

		public Single HeatPerShot
		{
			get
			{
				return this.mHeatPerShot;
			}
		}
		
		public PlasmaCannonData(Single heatPerShot, Single rof, Int32 damage, String name, String spritePath, Int32 mass, Int32 pointReq, Int32 cost) 
			: base(rof, DamageType.Plasma, damage, name, spritePath, mass, pointReq, cost)
		{
			this.mHeatPerShot = heatPerShot;
		}

		public PlasmaCannonData(StreamReader reader) : base(reader) { }

		protected override void Save(StreamWriter writer)
		{
			writer.WriteLine("HEAT_PRODUCED:\t" + this.mHeatPerShot);
			base.Save(writer);
		}

		protected override void Load(String[] line, StreamReader reader)
		{
			switch (line[0])
			{
				case "HEAT_PRODUCED:":
					this.mHeatPerShot = Single.Parse(line[1]);
					break;
				default:
					base.Load(line, reader);
					break;
			}
		}

		public override String GetDataName()
		{
			return "PLASMACANNON_DATA";
		}

		public override String GetDataString()
		{
			String result = base.GetDataString();
			result += '\n';
			result += "Weapon Cert. " + this.PointRequirement + " needed";
			return result;
		}

		public override GameObject GetObjectFromData()
		{
			return new PlasmaCannon(this);
		}

		public override ItemData Clone()
		{
			// Damage is cast to Int32 to match the constructor parameter; the copy is built from
			// the current property values.
			return new PlasmaCannonData(this.mHeatPerShot, this.RateOfFire, (Int32)this.Damage, this.Name, this.SpritePath, this.Mass, this.PointRequirement, this.Cost);
		}

		public override Single GetROF(PlayerData player)
		{
			if (player == null)
			{
				return this.RateOfFire;
			}
			// Each talent point cuts the base rate by TalentPercentage of it; e.g. rate 2,
			// percentage 0.1 and 3 points gives 2 - 0.6 = 1.4.
			return this.RateOfFire - ((this.RateOfFire * TalentPercentage) * player.GetTalent("Plasma Cannons"));
		}
	}
}
