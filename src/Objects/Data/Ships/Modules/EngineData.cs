/*
 * Item data for an engine module: a thrust value added to the shared item fields. The value is
 * saved and loaded as an ENGINE_OUTPUT entry, shown in the item text, and scaled for a player in
 * GetOutput. GetObjectFromData turns the data into an Engine game object.
 */
using System;
using System.Linq;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using System.IO;
using SpaceSalvagerBeta.Managers;
namespace SpaceSalvagerBeta.Objects.Data.Ships.Modules
{
public class EngineData : ItemData
{
    /// <summary>
    /// Set by the value constructor or by Load. No other code here changes it.
    /// </summary>
    private float mEngineOutput;

    protected float EngineOutput
    {
        get { return mEngineOutput; }
    }

    //Constructors...
    public EngineData( StreamReader reader )
        :base(reader)
    {
    }

    /// <summary>
    /// Constructor for the engine data used in the station storage/shops.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="spritePath"></param>
    /// <param name="mass"></param>
    /// <param name="cost"></param>
    public EngineData( float engineOutput, string name, string spritePath, int mass, int pointReq, int cost )
        : base( name, spritePath, mass, pointReq, cost )
    {
        this.mEngineOutput = engineOutput;
    }

    protected override void Save( StreamWriter writer )
    {
        // Written before the base fields. Load picks it out by the ENGINE_OUTPUT key.
        writer.WriteLine( "ENGINE_OUTPUT:\t" + mEngineOutput );
        base.Save( writer );
    }

    /// <summary>
    /// Parses data from the text file.
    /// </summary>
    /// <param name="line">Currently read line</param>
    /// <param name="reader">File reader object</param>
    protected override void Load( string[] line, StreamReader reader )
    {
        switch ( line[0] )
        {
        case "ENGINE_OUTPUT:":
            mEngineOutput = float.Parse( line[1] );
            break;

        default:
            base.Load( line, reader );
            break;
        }
    }

    public override String GetDataName()
    {
        return "ENGINE_DATA";
    }

    public override String GetDataString()
    {
        String data = base.GetDataString();
        data += "\n\n";
        // The output is rounded to two places and grouped, so 1234.567 shows as "1,234.57N".
        data += Math.Round( mEngineOutput, 2 ).ToString( "#,##0.##" ) + "N";
        return data;

    }

    public override bool CanUseItem( PlayerData player )
    {
        // Returns true only when the player's "Engines" attribute is at least the point
        // requirement.
        return this.PointRequirement <= player.GetAttribute( "Engines" );
    }

    public override GameObject GetObjectFromData()
    {
        return new Engine( this );
    }

    public override ItemData Clone()
    {
        // Rebuilt from the constructor values, so only these six fields carry over to the copy.
        return new EngineData(mEngineOutput, this.Name, this.SpritePath, this.Mass, this.PointRequirement, this.Cost);
    }

    public override int[] SpecialisationRanks()
    {
        return new int[3]{ 1, 10, 100 };
    }

    public float GetOutput( PlayerData player )
    {
        // Without a player, the raw output is returned with no bonus.
        if(player==null)
            return mEngineOutput;
        // Output is scaled by one plus the attribute bonus and the specialisation bonus. With
        // output 100, AttributePercentage 0.02, Engines 5, SpecialisationPercentage 0.1 and level
        // 1, the result is 100 + 100 * (0.1 + 0.1) = 120.
        return this.mEngineOutput + this.mEngineOutput * ( AttributePercentage * player.GetAttribute( "Engines" ) + SpecialisationPercentage * this.SpecialisationLevel );
    }
}
}
