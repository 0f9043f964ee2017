/*
 * Six resource kinds with no explicit values, numbered from Iron as 0 to Loot as 5.
 */
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Objects.ResourceObjects;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
    public enum ResourceType
    {
        //smithResources
        Iron,
        Tungsten,
        Aluminium,
        //forgeResources
        Machinery,
        Electricals,
        Loot
    }

}
