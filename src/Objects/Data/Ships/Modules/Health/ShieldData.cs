/*
 * Describes a shield module's stats, reads and writes them as tab-separated key lines, and turns
 * them into a Shield object. It adds a recharge delay and a recharge amount to the inherited
 * health data. Save writes its two keys before handing the rest to the base class, and Load claims
 * its two keys and passes any other key down. Player data scales health by the Shield attribute
 * and decides whether the shield can be used.
 */
#region References

using System;
using System.IO;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;

#endregion

namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health
{
  public class ShieldData : HealthData
  {
    public int RechargeAmount
    {
      get
      {
        return mRechargeAmount;
      }
    }

    public ShieldData( StreamReader reader ) : base( reader ) { }
    public ShieldData( int rechargeDelay, int rechargeAmount, int health, string name, string spritePath, int mass, int pointReq, int cost )
      : base( health, name, spritePath, mass, pointReq, cost )
    {
      mRechargeDelay = rechargeDelay;
      mRechargeAmount = rechargeAmount;
    }

    protected override void Save( StreamWriter writer )
    {
      writer.WriteLine( "RECHARGE_DELAY:\t" + mRechargeDelay );
      writer.WriteLine( "RECHARGE_AMOUNT:\t" + mRechargeAmount );
      base.Save( writer );
    }

    protected override void Load( string[] line, StreamReader reader )
    {
      switch( line[0] )
      {
        case "RECHARGE_AMOUNT:":
          mRechargeAmount = Int32.Parse( line[1] );
          break;
        case "RECHARGE_DELAY:":
          mRechargeDelay = Int32.Parse( line[1] );
          break;

        default:
          base.Load( line, reader );
          break;
      }
    }

    public override string GetDataName()
    {
      return "SHIELD_DATA";
    }

    public override string GetDataString()
    {
      string s = base.GetDataString();
      s += '\n';
      s += mRechargeDelay.ToString( "#,##0" ) + "s (delay)" + '\n';
      // Total time is health divided by the amount restored per recharge, plus the delay: 100
      // health, 20 per recharge and a 3s delay give 5 + 3 = 8s. The format has no decimal places,
      // so the two-place rounding still shows whole seconds.
      s += Math.Round( (float)Health / (float)mRechargeAmount + mRechargeDelay, 2 ).ToString( "#,###,##0" ) + "s (total)";
      return s;
    }

    public override bool CanUseItem( PlayerData player )
    {
      return PointRequirement <= player.GetAttribute( "Shield" );
    }

    public override GameObject GetObjectFromData()
    {
      return new Shield( this );
    }

    public override ItemData Clone()
    {
      return new ShieldData( mRechargeDelay, mRechargeAmount, Health, Name, SpritePath, Mass, PointRequirement, Cost );
    }

    public override int GetHealth( PlayerData player )
    {
      if ( player == null )
        return Health;

      // The bonus grows linearly with the Shield attribute and is rounded to a whole number before
      // it is added to base health.
      return Health + (int)Math.Round( Health * AttributePercentage * player.GetAttribute( "Shield" ) );
    }

    public int GetRechargeDelay( PlayerData player )
    {
      if ( player == null )
        return mRechargeDelay;

      return mRechargeDelay - (int)Math.Round( mRechargeDelay * SpecialisationPercentage * SpecialisationLevel );
    }

    private int mRechargeDelay, mRechargeAmount;
  }
}
