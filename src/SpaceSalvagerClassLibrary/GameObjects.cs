/*
 * Shared enums for damage kinds, equipment slots, game phase, HUD bars, and implant and ship
 * abilities. This DamageType is a separate type from the weapons one, with other members and
 * implicit values.
 */
using System;

namespace SpaceSalvagerClassLibrary
{
    public enum DamageType
    {
        Mass,
        Energy,
        Environment
    }
    public enum Equipment
    {
        Shield,
        Armour,
        Engine,
        EnergyWeapon,
        MassDriver,
        Ship
    }
    public enum GameState
    {
        Loading,
        Running,
        Ended
    }
    public enum HUDAttribute
    {
        Shield,
        Armour,
        Hull
    }
    /// <summary>
    /// Values are implicit and run in order from EngineOutput as 0 to XP as 15, across the
    /// commented groups.
    /// </summary>
    public enum ImplantAbility
    {
        //modifiers
        EngineOutput,//acceleration
        FireRate,
        Damage,
        ClipSize,
        OverheatTime,
        Cargo,
        ShieldPenetration,
        Acceleration,
        //setAmounts
        ShieldHP,
        ArmourHP,
        HullHP,
        //ability points
        ArmourPoints,
        ShieldPoints,
        EnginePoints,
        WeaponPoints,
        XP
    }
    /// <summary>
    /// Numbering differs from ImplantAbility, so a cast between the two types is wrong.
    /// Acceleration is 1 here but 7 there.
    /// </summary>
    public enum ShipAbility
    {
        EngineOutput,// Corresponds to ImplantAbility.EngineOutput
        Acceleration,// Corresponds to ImplantAbility.Acceleration
        FireRate,// Corresponds to ImplantAbility.FireRate
        Damage,// Corresponds to ImplantAbility.Damage
        ShieldAmount,// Corresponds to ImplantAbility.ShieldHP
        ArmourAmount,// Corresponds to ImplantAbility.ArmourHP
    }
}
