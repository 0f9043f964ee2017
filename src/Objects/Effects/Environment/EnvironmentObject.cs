/*
 * Base for background objects placed at the origin. Subclasses must draw with the camera so they
 * can position themselves relative to it.
 */
using System;
using SpaceSalvagerBeta.Objects.GameObjects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;

namespace SpaceSalvagerBeta.Objects.Effects.Environment
{
    public abstract class EnvironmentObject : DrawableObject
    {
        public EnvironmentObject(SalvagerComponent owner) : base(Vector2.Zero, owner)
        {
        }
        public abstract void Draw(SpriteBatch renderer, Camera camera);
    }
}
