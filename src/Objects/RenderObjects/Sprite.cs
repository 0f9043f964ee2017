using System;
using SpaceSalvagerBeta.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    /// <summary>
    /// A RenderObject that draws one texture region around its owner's position, rotated together
    /// with the owner.
    /// </summary>
    public class Sprite : RenderObject
    {
        #region DECLARATIONS & PROPERTIES

        private Texture2D mTexture;
        private Rectangle mSource;

        public Texture2D Texture { get { return mTexture; } }
        public Rectangle Source 
        { 
            get { return mSource; }
            set 
            { 
                mSource = value;
                // The origin follows the source size; a 64x32 source gives Centre (32,16), so
                // rotation and scale pivot on the middle of the region.
                Centre = new Vector2(mSource.Width, mSource.Height) * 0.5f; 
            }
        }

        #endregion 

        #region Sprite CONSTRUCTORS

        /// <summary>
        /// A comprehensive constructor that allows the users to define the texture, owner, source rectangle, depth, scale, colour, sprite effects and roation of the object
        ///  - This constructor handles the assignments of all the Members it inherits from RenderObject
        ///  - Internally, this constructor assigns the sprite's origin point/centre the the CENTER of the source rectangle
        /// </summary>
        /// <param name="texture">The DEFINED texture for the object</param>
        /// <param name="owner">The DEFINED owner for the object</param>
        /// <param name="source">The DEFINED source rectangle of the object on the defined texture</param>
        /// <param name="depth">The DEFINED depth for the object</param>
        /// <param name="scale">The DEFINED scale for the object</param>
        /// <param name="colour">The DEFINED colour for the object</param>
        /// <param name="effects">The DEFINED SpriteEffects the object is to use</param>
        /// <param name="rotation">The DEFINED rotaion for the object</param>
        public Sprite(Texture2D texture, DrawableObject owner, Rectangle? source, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation) : base(owner, depth, scale, colour, effects, rotation)
        {
            mTexture = texture;
            // Without a source the whole texture is used; the setter also recentres, so the origin
            // tracks the chosen region.
            Source = source.HasValue ? source.Value : texture.Bounds;
        }

        /// <summary>
        /// A streamlined overload a comprehensive constructor that allows the users to define the texture, owner, source rectangle and depth of the object
        ///  - This constructor handles the 1:1 assignments of all the arguments to the Members it inherits from RenderObject
        ///  - Internally, this constructor assigns the sprite's origin point/centre the the CENTER of the source rectangle
        /// </summary>
        /// <param name="texture">The DEFINED texture for the object</param>
        /// <param name="owner">The DEFINED owner for the object</param>
        /// <param name="source">The DEFINED source rectangle of the object on the defined texture</param>
        /// <param name="depth">The DEFINED depth for the object</param>
        public Sprite(Texture2D texture, DrawableObject owner, Rectangle? source, float depth) : base(owner, depth, Vector2.One, Color.White, SpriteEffects.None, 0.0f)
        {
            mTexture = texture;
            Source = source.HasValue ? source.Value : texture.Bounds;
        }

        /// <summary>
        /// A comprehensive constructor that allows the users to define the texture by filepath, owner, source rectangle, depth, scale, colour, sprite effects and roation of the object 
        ///  - This constructor handles the assignments of all the Members it inherits from RenderObject
        ///  - Internally, this constructor attempts to retrieve the defined texture from the texture manager via the defiend filepath
        ///  - Internally, this constructor assigns the sprite's origin point/centre the the CENTER of the source rectangle
        /// </summary>
        /// <param name="filepath">The DEFINED filepath of the texture for the object</param>
        /// <param name="owner">The DEFINED owner for the object</param>
        /// <param name="depth">The DEFINED depth for the object</param>
        /// <param name="scale">The DEFINED scale for the object</param>
        /// <param name="colour">The DEFINED colour for the object</param>
        /// <param name="effects">The DEFINED SpriteEffects the object is to use</param>
        /// <param name="rotation">The DEFINED rotaion for the object</param>
        public Sprite(string filepath, DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation) : base(owner, depth, scale, colour, effects, rotation)
        {
            // Both out arguments fill mSource; Source is then reassigned through the setter so
            // Centre is derived from it.
            mTexture = TextureManager.GetSpriteData(filepath, out mSource, out mSource);

            Source = mSource;
        }

        /// <summary>
        /// A streamlined overload a comprehensive constructor that allows the users to define the texture by filepath, owner and depth of the object 
        ///  - This constructor handles the 1:1 assignments of all the arguments to the Members it inherits from RenderObject
        ///  - Internally, this constructor attempts to retrieve the defined texture from the texture manager via the defiend filepath
        ///  - Internally, this constructor assigns the sprite's origin point/centre the the CENTER of the source rectangle
        /// </summary>
        /// <param name="filepath">The DEFINED filepath of the texture for the object</param>
        /// <param name="owner">The DEFINED owner for the object</param>
        /// <param name="depth">The DEFINED depth for the object</param>
        public Sprite(string filepath, DrawableObject owner, float depth) : base(owner, depth, Vector2.One, Color.White, SpriteEffects.None, 0.0f)
        {
            mTexture = TextureManager.GetSpriteData(filepath, out mSource, out mSource);

            Source = mSource;
        }

        #endregion

        #region Sprite METHODS

        /// <summary>
        /// The only gaurenteed action to be executed with a call to this method is that the sprite's owner's PostionWithOffset value will be DRAWN
        /// This is the override for Draw() created by Sprite, it runs whatever calculations the object needs to before invoking the Texture2D.Draw() method
        /// </summary>
        /// <param name="renderer"></param>
        protected override void Draw(SpriteBatch renderer)
        {
            // Offset is rotated by the owner's rotation so attached parts stay in place as the
            // owner turns; offset (10,0) at a quarter turn lands near (0,10) from the owner.
            renderer.Draw(
                /* The texture to use */             mTexture,
                /* The destination rectangle */      Owner.Position + Vector2.Transform(Offset, Matrix.CreateRotationZ(Owner.Rotation)),
                /* The source rectangle */           mSource,
                /* The colour of the sprite */       RenderColour,
                /* The rotation of the sprite */     Rotation + Owner.Rotation,
                /* The sprite's point of origin */   Centre,
                /* The scale of the sprite */        Scale,
                /* The effects of the sprite */      SpriteEffects,
                /* The depth layer of the sprite */  Depth
                );
        }

        /// <summary>
        /// This method returns the individual rectangle of the sprite after the sprites' scale is factored in
        /// </summary>
        /// <returns></returns>
        public override Rectangle GetBounds()
        {
            // Only width and height are filled; X and Y stay 0, so this gives size rather than
            // on-screen placement.
            Rectangle bounds = Rectangle.Empty;
            // Rounds up so a partial pixel still counts; 10 wide at scale 1.25 gives 13.
            bounds.Width = (int)Math.Ceiling(mSource.Width * Scale.X);
            bounds.Height = (int)Math.Ceiling(mSource.Height * Scale.Y);
            return bounds;
        }

        #endregion Sprite METHODS
    }
}
