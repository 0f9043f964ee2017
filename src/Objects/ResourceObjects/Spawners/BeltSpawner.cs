/*
 * Spawns resources along a line through the owning space, starting at a point on the outer sphere
 * whose angle is taken from the sector's name. Initial resources are spaced evenly across the
 * diameter and shifted sideways by a spread. Later resources appear at the start point on
 * alternating sides of the line. All of them move toward the centre.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Space;

namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
    public class BeltSpawner : ResourceSpawner
    {
        #region Variable

        //loaded variables.
        private Vector2 mSpawnPosition;
        private Vector2 mSpawnNormal;

        //working variables.
        private float mMaxSpread;

        #endregion

        #region Constructors

        public BeltSpawner(ResourceGenerator generator, Space owner, int count) : base(generator, owner, count)
        {
        }

        #endregion
        protected override void Initialise()
        {
            base.Initialise();

            //Generate a position.
            char[] chars = ComponentOwner.Sector.Name.ToCharArray();
            byte[] binary = new byte[chars.Length];

            //Converted to ASCII.
            for (int i = 0; i < chars.Length; i++)
            {
                binary[i] = Convert.ToByte(chars[i]);
            }

            // Each character adds its code divided by 255, the sum is averaged, and the average is
            // scaled by 2π. A name whose codes average 127.5 gives an angle of π.
            float angle = 0;
            foreach (byte b in binary)
            {
                angle += ((float)b / 255f);
            }
            angle /= (float)binary.Length;
            angle *= MathHelper.PiOver2 * 4;

            mSpawnPosition = Vector2.Transform(new Vector2(0, 1), Matrix.CreateRotationZ(angle)) * ComponentOwner.OuterSphere.Radius;
            mSpawnNormal = Vector2.Normalize(-mSpawnPosition);
            // Turning the inward direction a quarter turn gives the sideways axis that the spread
            // is applied along.
            mSpawnNormal = Vector2.TransformNormal(mSpawnNormal, Matrix.CreateRotationZ(MathHelper.PiOver2));

            mMaxSpread = ComponentOwner.OuterSphere.Radius * 0.05f;
        }
        #region Override Methods

        protected override Resource[] SpawnInitialResources(int count)
        {
            Resource[] _resources = new Resource[count];
            for(int i = 0; i < count; i++)
            {
                _resources[i] = GetResource();
                // Resource i sits at fraction (i+1)/count of the way from the start point to the
                // opposite edge, so the last one lands at -mSpawnPosition. With count 4 the
                // fractions are 0.25, 0.5, 0.75 and 1.
                Vector2 _position = mSpawnPosition + (-mSpawnPosition * 2f) * ((i+1f)/(count));
                _position += mSpawnNormal * mMaxSpread;

                //Position resources
                _resources[i].Position = _position;
            }

            return _resources;
        }
        protected override Resource SpawnResource(Resource resource)
        {
            resource.Position = mSpawnPosition + (mSpawnNormal * mMaxSpread);
            // Flipping the sign puts the next spawned resource on the other side of the line.
            mMaxSpread = -mMaxSpread;

            return resource;
        }
        protected override Vector2 GetInitialMovement(Resource resource)
        {
            Vector2 direction = new Vector2(ComponentOwner.OuterSphere.Center.X, ComponentOwner.OuterSphere.Center.Y) - mSpawnPosition ;
            direction.Normalize();

            return direction;
        }
        #endregion
    }
}
