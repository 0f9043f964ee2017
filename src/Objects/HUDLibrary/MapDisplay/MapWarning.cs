/*
 * A HUD marker that stays hidden while the player ship is inside its owner's outer sphere and,
 * once the ship leaves it, points from the ship back toward the world origin. The constructor
 * fixes the marker's distance; each update recomputes visibility, and only when visible does it
 * recompute the rotation and offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using System;
using System.Linq;

namespace SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay
{
    public class MapWarning : Sprite
    {
        private float mMultiplier;
        private SpaceShip mPlayerShip;

        public MapWarning(SpaceShip player, float radius, string texture_name, DrawableObject owner, float depth) : base(texture_name, owner, depth)
        {
            mPlayerShip = player;
            // The distance is the radius plus half the sprite height, so the sprite's inner edge
            // sits on the radius: radius 100 and height 20 give 110.
            mMultiplier = radius + GetBounds().Height * 0.5f;
        }

        protected override void Initialise()
        {
            base.Initialise();

            TickMax = 1f / 30f;
            Visible = false;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            // The 2D position is lifted to z = 0. Only a Disjoint result shows the marker; any
            // intersection counts as inside.
            Visible = mPlayerShip.ComponentOwner.OuterSphere.Contains(new Vector3(mPlayerShip.Position, 0f)) == ContainmentType.Disjoint;

            if (Visible)
            {
                // Negating the position gives the direction from the ship toward the origin.
                var normal = Vector2.Normalize(-mPlayerShip.Position);

                // The angle of the direction plus a quarter turn: a direction of (1, 0) gives a
                // rotation of π/2.
                Rotation = (float)Math.Atan2(normal.Y, normal.X) + (float)(Math.PI * 0.5f);
                Offset = normal * mMultiplier;
            }
        }
    }
}
