/*
 * A mission built with the planetary sector type. While the player's ship is in the destination
 * sector, colliding with any interactable there other than a jump gate completes the mission.
 */
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
namespace SpaceSalvagerBeta.Objects.Missions
{
public class Transport_Mission : Mission
{
    public Transport_Mission(SectorData start)
        : base(start, new[] { SectorData.SectorType.Planetary })
    {
    }

    protected override void Update(float delta)
    {
        base.Update(delta);

        if (this.GetDestination().ContainsObject(Player.GetPlayerShip()))
        {
            var objects = this.GetDestination().FindObjectByType(typeof(Interactable));

            foreach (Interactable obj in objects)
            {
                // Jump gates are skipped, so touching a gate alone does not finish the mission.
                if (!(obj is JumpGate))
                {
                    if (obj.CollisionComponent.IsColliding(Player.GetPlayerShip().CollisionComponent))
                    {
                        this.Complete();
                    }
                }
            }
        }
    }
}
}
