/*
 * Holds the live state of one owned ship on top of its template stats: cargo and equipped item
 * lists, current hull and a docked-station index. Save writes the base data, then each list as a
 * count followed by that many item records, then hull and location. Load reverses this by key and
 * hands unknown keys to the base class. GetDataString reads the equipped list to build a text
 * summary. Clone copies the stats and fills the copy's lists through AddEquipment and AddCargo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
namespace SpaceSalvagerBeta.Objects.Data.Ships
{
public class ActiveShipData : TemplateShipData
{
    private List<ItemData> mCargo = new List<ItemData>( );
    private List<ItemData> mEquipped = new List<ItemData>( );
    /// <summary>
    /// -1 is a sentinel for a hull not yet set. Field initialisers run before the base constructor,
    /// so the lists and this value already exist while base(reader) runs.
    /// </summary>
    private float mCurrentHull = -1;
    public float CurrentHull
    {
        get { return mCurrentHull; }
        set { mCurrentHull = value; }
    }
    private int mStationDockedAt;

    public ActiveShipData( StreamReader reader )
        : base( reader )
    {
        // If nothing has replaced the sentinel by the end of base(reader), the ship starts at full
        // Hull, so CurrentHull is never left at -1.
        if ( this.mCurrentHull < 0 ) { this.mCurrentHull = this.Hull; }
    }

    /// <summary>
    /// User defined properties constructor.
    /// </summary>
    /// <param name="mass"></param>
    /// <param name="hull"></param>
    /// <param name="template"></param>
    public ActiveShipData( int mass, int hull, TemplateShipData template )
        : base( mass, hull, template.MaxWeapons, template.CargoCapacity, template.Name, template.SpritePath, template.MetalRequirement, template.ElectronicRequirement, template.MachineryRequirement, template.PointRequirement, template.EnginePoints, template.EngineColour, template.LightPoints, template.LightColour )
    {
        // Current hull starts at the given maximum, so the ship begins undamaged. Every other stat
        // comes from the template.
        mCurrentHull = hull;

        mCargo = new List<ItemData>( 0 );
        mEquipped = new List<ItemData>( 0 );
    }

    /// <summary>
    /// Shipyard constructor
    /// </summary>
    public ActiveShipData( TemplateShipData template )
        : base( template.Mass, template.Hull, template.MaxWeapons, template.CargoCapacity, template.Name, template.SpritePath, template.MetalRequirement, template.ElectronicRequirement, template.MachineryRequirement, template.PointRequirement, template.EnginePoints, template.EngineColour, template.LightPoints, template.LightColour )
    {
        mCurrentHull = template.Hull;

        mCargo = new List<ItemData>( 0 );
        mEquipped = new List<ItemData>( 0 );
    }

    protected override void Save( StreamWriter writer )
    {
        base.Save( writer );
        // Each list is written as a count line followed by that many item records. Load calls
        // ItemData.GetItemData once per counted item, so the count must match the records that
        // follow it.
        writer.WriteLine( "CARGO:\t" + mCargo.Count );
        foreach ( ItemData cargo in mCargo )
        {
            cargo.GetSaveData( writer );
        }

        writer.WriteLine( "EQUIPPED:\t" + mEquipped.Count );
        foreach ( ItemData e in mEquipped )
        {
            e.GetSaveData( writer );
        }

        // The key text before the tab must stay identical to the case labels in Load, or the value
        // falls through to base.Load.
        writer.WriteLine( "CURRENT_HULL:\t" + mCurrentHull );
        writer.WriteLine( "LOCATION:\t" + mStationDockedAt );
    }

    protected override void Load( string[] line, StreamReader reader )
    {
        switch ( line[0] )
        {
        case "CARGO:":
            int count = int.Parse( line[1] );
            // A count of zero or less reads no records. Each GetItemData call consumes the next
            // item record from the reader. Items are appended to whatever the list already holds.
            while ( count > 0 )
            {
                this.mCargo.Add( ItemData.GetItemData( reader ) );
                count--;
            }
            break;
        case "EQUIPPED:":
            int equippedCount = int.Parse( line[1] );
            while ( equippedCount > 0 )
            {
                this.mEquipped.Add( ItemData.GetItemData( reader ) );
                equippedCount--;
            }
            break;
        case "LOCATION:":
            this.mStationDockedAt = int.Parse( line[1] );
            break;
        case "CURRENT_HULL:":
            this.mCurrentHull = float.Parse( line[1] );
            break;

        default:
            base.Load( line, reader );
            break;
        }
    }

    public override String GetDataName()
    {
        return "ACTIVESHIP_DATA";
    }

    public override String GetDataString()
    {



        String data = String.Empty;
        data += Name + '\n';
        data += '\n';
        // "#,##0" groups thousands and drops decimals, so a mass of 12500 shows as "12,500T" under
        // a culture that uses commas.
        data += Mass.ToString( "#,##0" ) + "T" + '\n';
        data += Hull.ToString( "#,##0" ) + " Hull" + '\n';
        data += CargoCapacity.ToString( "#,##0" ) + "m" + '³' + '\n';
        data += '\n';
        data += "[Equipment]" + '\n';
        // Engine, armour and shield each show the name of the first equipped item of that type, or
        // a fallback text when none is equipped.
        String itemName = "No Engine";
        foreach ( ItemData item in ForEachEquipment() )
        {
            if ( item is EngineData )
            {
                itemName = item.Name;
                break;
            }
        }
        data += itemName + '\n';

        itemName = "No Armour";
        foreach ( ItemData item in ForEachEquipment() )
        {
            if ( item is ArmourData )
            {
                itemName = item.Name;
                break;
            }
        }
        data += itemName + '\n';

        itemName = "No Shield";
        foreach ( ItemData item in ForEachEquipment() )
        {
            if ( item is ShieldData )
            {
                itemName = item.Name;
                break;
            }
        }
        data += itemName + '\n';

        int count = 0;
        String weapons = String.Empty;
        foreach ( ItemData item in ForEachEquipment() )
        {
            if ( item is WeaponData )
            {
                count++;
                weapons += ( 10 + count ) + " - " + item.Name;
            }
        }
        data += '\n';

        // With two equipped weapons and MaxWeapons 4 this gives "[Weapons 2 / 4]". The entries
        // that follow are numbered from 11, as in "11 - name" and then "12 - name".
        data += "[Weapons " + count + " / " + this.MaxWeapons + "]" ;

        data += weapons;

        return data;
    }

    public override GameObject GetObjectFromData()
    {
        return new SpaceShip( this, "Unknown", null );
    }

    public override ItemData Clone()
    {
        // The clone is built with Mass and Hull and keeps the current hull. The docked station
        // index is not copied.
        var clonedData = new ActiveShipData( Mass, Hull, base.Clone() as TemplateShipData );
        clonedData.CurrentHull = CurrentHull;

        // Each equipped and cargo item goes through its own Clone before being added, so the copy
        // gets its own list entries.
        foreach ( ItemData item in mEquipped )
        {
            clonedData.AddEquipment( item.Clone() );
        }

        foreach ( ItemData cargo in mCargo )
        {
            clonedData.AddCargo( cargo.Clone() );
        }

        return clonedData;
    }

    public void AddCargo( ItemData item )
    {
        this.mCargo.Add( item );
    }

    public bool RemoveCargo( ItemData item )
    {
        return this.mCargo.Remove( item );
    }

    public IEnumerable<ItemData> ForEachCargo()
    {
        // The list is copied to an array when enumeration starts. Callers can then add or remove
        // cargo inside the loop without the list throwing for a modified collection.
        ItemData[] cargoArray = this.mCargo.ToArray();
        foreach ( ItemData cargo in cargoArray )
        {
            yield return cargo;
        }
    }

    public void AddEquipment( ItemData equipment )
    {
        this.mEquipped.Add( equipment );
    }

    public void RemoveEquipment( ItemData equipment )
    {
        this.mEquipped.Remove( equipment );
    }

    public IEnumerable<ItemData> ForEachEquipment()
    {
        // This uses the same snapshot as ForEachCargo, so equipment can be removed during a loop
        // like the ones in GetDataString.
        ItemData[] eqArray = this.mEquipped.ToArray();
        foreach ( ItemData equipment in eqArray )
        {
            yield return equipment;
        }
    }
}
}
