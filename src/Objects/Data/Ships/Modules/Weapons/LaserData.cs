/*
 * Holds a laser weapon's stats, extending the inherited weapon data with the heat each shot
 * produces and fixing the damage type to Laser. Save writes HEAT_PRODUCED before the base keys,
 * Load reads that key and passes any other key down, and GetObjectFromData builds a Laser from
 * this data.
 */
#region References

using System;
using System.IO;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

#endregion

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons
{
  public class LaserData : WeaponData
  {
    public LaserData( float heatPerShot, float rof, int damage, string name, string spritePath, int mass, int pointReq, int cost )
      : base( rof, DamageType.Laser, damage, name, spritePath, mass, pointReq, cost )
    {
      mHeatPerShot = heatPerShot;
    }

    public LaserData( StreamReader reader ) : base( reader )
    {
    }

    protected override void Save( StreamWriter writer )
    {
      writer.WriteLine( "HEAT_PRODUCED:\t" + mHeatPerShot );
      base.Save( writer );
    }

    protected override void Load( string[] line, StreamReader reader )
    {
      switch( line[0] )
      {
        case "HEAT_PRODUCED:":
          mHeatPerShot = Single.Parse( line[1] );
          break;

        default:
          base.Load( line, reader );
          break;
      }
    }

    public override string GetDataName()
    {
      return "LASER_DATA";
    }

    public override string GetDataString()
    {
      string s = base.GetDataString();
      s += '\n';
      s += "Weapon Cert. " + PointRequirement + " needed";
      return s;
    }

    public override GameObject GetObjectFromData()
    {
      return new Laser( this );
    }

    public override ItemData Clone()
    {
      // Damage is cast back to int because the constructor takes an int.
      return new LaserData( mHeatPerShot, RateOfFire, (int)Damage, Name, SpritePath, Mass, PointRequirement, Cost );
    }

    public override float GetROF( PlayerData player )
    {
      return RateOfFire;
    }
    public float GetHeatPerShot( PlayerData player )
    {
      if ( player == null )
        return mHeatPerShot;

      // Heat drops linearly with the Lasers talent, and a null player means no reduction. Rate of
      // fire ignores the player.
      return mHeatPerShot - ( mHeatPerShot * TalentPercentage * player.GetTalent( "Lasers" ) );
    }

    private float mHeatPerShot;
  }
}
