/*
 * Sets up a resource field around a space area and tops it up over time. Initial resources are
 * placed at positions the owning space supplies at random. Each later spawn goes on the outer
 * sphere's edge at an angle that advances by a fixed step per spawn, so spawn points sweep around
 * the edge. The step is fixed once in the constructor from the inner area and the initial count.
 */
using Microsoft.Xna.Framework;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components.Space;

namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
    public class FieldSpawner : ResourceSpawner
    {
        private float mSpawnRotation;
        private float mSpawnRotationIncrement;

        public FieldSpawner(ResourceGenerator generator, Space owner, int count)
            : base(generator, owner, count)
        {
            mSpawnRotation = 0;
            // calculate resource area & divide by initial count to decide increment
            mSpawnRotationIncrement = MathHelper.Pi* owner.InnerSphere.Radius * owner.InnerSphere.Radius / count;
        }

        protected override Resource[] SpawnInitialResources(int count)
        {
            Resource[] resources = new Resource[count];

            Vector2[] positions = ComponentOwner.GetRandomPositions(count);

            for (int idx = 0; idx < count; idx++)
            {
                resources[idx] = GetResource();   
                resources[idx].Position = positions[idx];
            }

            return resources;
        }

        protected override Resource SpawnResource(Resource resource)
        {
            // Rotating the unit vector (0, 1) by the current angle gives a direction. Scaling it
            // by the outer radius puts the resource on that circle.
            resource.Position = Vector2.TransformNormal(
                                new Vector2(0, 1), Matrix.CreateRotationZ(mSpawnRotation)) * ComponentOwner.OuterSphere.Radius;

            // The area-based step is added as an angle in radians. For example, inner radius 10
            // and count 100 give π·100/100 = π, so spawns alternate between two opposite points.
            mSpawnRotation += mSpawnRotationIncrement;
            // Wrapping keeps the angle between 0 and 2π while the step is positive.
            mSpawnRotation %= MathHelper.TwoPi;
            
            return resource;
        }

        protected override Vector2 GetInitialMovement(Resource resource)
        {
            return Configuration.GetRandomVector2();
        }
    }
}
