/*
 * Each member is a distinct power of two, so values can be OR-ed together.
 */
using System;
using Microsoft.Xna.Framework;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Weapons
{
    public enum DamageType
    {
        Environment = 1,
        Plasma = 2,
        Mass = 4,
        Laser = 8
    }
}
