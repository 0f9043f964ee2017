/*
 * Drawable object whose render component is a Text built from the given string, font and depth,
 * drawn in white.
 */
using SpaceSalvagerBeta.Objects.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Items
{
    public class TextObject : DrawableObject
    {
        /// <summary>
        /// Gives a typed view over the base render component. The getter casts directly, so a
        /// render component of another type would make it throw.
        /// </summary>
        public new Objects.RenderObjects.Text RenderComponent 
        {
            get{ return (Objects.RenderObjects.Text)base.RenderComponent;}
            set{ base.RenderComponent = value;}
        }

        public TextObject(string text, SpriteFont font, float depth, Vector2 position, SalvagerComponent owner)
            : base(position, owner)
        {
            RenderComponent = new Objects.RenderObjects.Text(font, text, this, depth, Vector2.One, Color.White, SpriteEffects.None, 0f);
        }
    }
}
