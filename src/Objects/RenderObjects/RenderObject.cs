using System;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;
using SpaceSalvagerBeta.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;
using System.Collections.Generic;

namespace SpaceSalvagerBeta.Objects.RenderObjects
{
    /// <summary>
    /// Base for anything drawn on behalf of a DrawableObject; holds depth, scale, fade and an
    /// ordered stack of RenderEffects that wrap every Draw call.
    /// </summary>
    public abstract class RenderObject : GameObject
    {
        #region DECLARATIONS & PROPERTIES

        #region Members

        private DrawableObject mOwner;
        private bool mVisible;
        
        private float mDepth;
        private float mRotation;

        private Vector2 mScale;
        private SpriteEffects mSpriteEffects;

        private Vector2 mCentre;
        private Vector2 mOffset;
        
        /// <summary>
        /// The colour as given by the caller; RenderColour is the copy actually drawn, with Fade
        /// already premultiplied in.
        /// </summary>
        private Color mColour;
        private Color mRenderColour;
        private float mFade;

        /// <summary>
        /// Effects run in attachment order for PreRender, Update and PostRender; duplicates are
        /// refused by AttachEffect.
        /// </summary>
        private List<RenderEffect> mObjectEffects;

        #endregion

        #region Accessors

        /// <summary>
        /// Setting a non-null owner also adopts its ComponentOwner; setting null keeps the previous
        /// ComponentOwner.
        /// </summary>
        public DrawableObject Owner
        {
            get { return mOwner; }
            set
            {
                mOwner = value;
                if (mOwner != null)
                    ComponentOwner = mOwner.ComponentOwner;
            }
        }
        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }
        public float Depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }
        public float Rotation
        {
            get { return mRotation; }
            set { mRotation = value; }
        }
        public Vector2 Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }
        public SpriteEffects SpriteEffects { get { return mSpriteEffects; } }
        public Vector2 Centre
        {
            get { return mCentre; }
            set { mCentre = value; }
        }
        public Vector2 Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }
        public Color Colour { get { return mColour; } }
        protected Color RenderColour { get { return mRenderColour; } }
        /// <summary>
        /// Fade is clamped to 0..1, so 1.5 stores 1 and -0.2 stores 0, and RenderColour is rebuilt
        /// at once so the next draw uses it.
        /// </summary>
        public float Fade
        {
            get { return mFade; }
            set 
            { 
                // Clamping keeps the premultiply factor in range; an out-of-range fade would scale
                // colour channels past their limits.
                mFade = MathHelper.Clamp(value, 0.0f, 1.0f);
                mRenderColour = Tools.PremultiplyAlpha(mColour, mFade);
            }
        }

        #endregion
        
        #endregion

        #region RenderObject ABSTRACT METHODS

        /// <summary>
        /// The sole purpose of this abstract method is to require classes that inherit RenderObject to have an internal draw implmentation
        /// Note: This method is never to be called outside of the class, only through the Render() method
        /// </summary>
        /// <param name="renderer"></param>
        protected abstract void Draw(SpriteBatch renderer);
        
        /// <summary>
        /// The sole purpose of this abstract method is to require classes that inherit from RenderObject to have a GetBounds() implementation
        /// </summary>
        /// <returns></returns>
        public abstract Rectangle GetBounds();

        #endregion RenderObject ABSTRACT METHODS

        #region RenderObject CONSTRUCTORS

        /// <summary>
        /// A comprehensive constructor that allows the users to define the owner, depth, scale, colour, sprite effects and roation of the object
        ///  - Internally, this constructor ties the object's OWNER & COMPONENTOWNER to the DEFINED owner's CONPONENTOWNER
        ///  - This constructor ALSO assigns the object's Visiblity to TRUE
        ///  - This constructor also assigns the object's Centre to Zero, as well as assigning a new EMPTY List of RenderEffects for the object to own
        /// </summary>
        /// <param name="owner">The DEFINED owner for the object</param>
        /// <param name="depth">The DEFINED depth for the object</param>
        /// <param name="scale">The DEFINED scale for the object</param>
        /// <param name="colour">The DEFINED colour for the object</param>
        /// <param name="effects">The DEFINED SpriteEffects the object is to use</param>
        /// <param name="rotation">The DEFINED rotaion for the object</param>
        public RenderObject(DrawableObject owner, float depth, Vector2 scale, Color colour, SpriteEffects effects, float rotation) : base(null)
        {
            // Objects start visible, so Render draws them without any extra setup.
            mVisible = true;
            mCentre = Vector2.Zero;

            mObjectEffects = new List<RenderEffect>(0);
            
            mOwner = owner;

            mDepth = depth;
            mRotation = rotation;   

            mScale = scale;

            // Fade must be set before SetColour, because SetColour premultiplies with the current
            // mFade; reversing these would premultiply with 0.
            mFade = 1.0f;
            SetColour(colour);

            mSpriteEffects = effects;

            // Null owners are allowed here, but Sprite.Draw reads Owner.Position, so a sprite
            // without an owner fails when drawn.
            if (mOwner != null)
                ComponentOwner = mOwner.ComponentOwner;
        }

        #endregion RenderObject CONSTRUCTORS

        #region RenderObject METHODS

        /// <summary>
        /// This method handles any updates the RenderObject may need to handle internally per tick
        /// The only handling this method is set to handle is the updating of a RenderObject's RenderEffects
        /// </summary>
        /// <param name="delta"></param>
        protected override void Update(float delta)
        {
            // Effects are iterated over a snapshot, so an effect may attach or detach effects
            // during its own Update without breaking the loop.
            foreach (RenderEffect effect in ForEachEffect())
                effect.Update(delta);
        }

        /// <summary>
        /// This method handles any on-destory updating the RenderObject may need to handle internally
        /// </summary>
        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// This method handles the execution of any PRE or POST "flagged" RenderEffect instructions
        /// Once any PRE RenderEffect instructions have been executed (if there are any), this method will call Draw()
        /// After the call to Draw(), any POST RenderEffect instructions are executed (if there are any)
        /// </summary>
        /// <param name="renderer"></param>
        public sealed override void Render(SpriteBatch renderer)
        {
            // Invisible objects skip their effects as well, so an effect's PreRender and
            // PostRender always run in pairs or not at all.
            if (mVisible)
            {
                foreach (RenderEffect effect in ForEachEffect())
                    effect.PreRender(renderer);

                Draw(renderer);

                foreach (RenderEffect effect in ForEachEffect())
                    effect.PostRender(renderer);
            }
        }

        /// <summary>
        /// This method will execute any RenderEffect instructions regardless of Visiblity, regardless of "flag"
        /// </summary>
        /// <param name="renderer"></param>
        public void ForceRender(SpriteBatch renderer)
        {
            // Same pre/draw/post sequence as Render but ignores Visible.
            foreach (RenderEffect effect in ForEachEffect())
                effect.PreRender(renderer);

            Draw(renderer);

            foreach (RenderEffect effect in ForEachEffect())
                effect.PostRender(renderer);
        }
        
        /// <summary>
        /// This method returns a clone of the list of the object's RenderEffects
        /// </summary>
        /// <returns>The returned value is a cloned copy of the object's current list of RenderEffects</returns>
        public IEnumerable<RenderEffect> ForEachEffect()
        {
            // Copying to an array first lets callers change mObjectEffects while iterating;
            // changes show up only on the next enumeration.
            RenderEffect[] effects = mObjectEffects.ToArray();
            foreach (RenderEffect effect in effects)
                yield return effect;
        }

        /// <summary>
        /// This generic method returns a clone of the list of the object's RenderEffects CAST to a Type of T, as defined by the user of this mehod
        /// </summary>
        /// <typeparam name="T">You can define any Type of RenderEffect</typeparam>
        /// <returns>The returned value is a cloned copy of the object's current list of RenderEffects after they're cast into a Type of T</returns>
        public IEnumerable<T> ForEachEffect<T>()
        {
            // Every effect is cast, so one effect that is not a T throws InvalidCastException
            // partway through the loop rather than being skipped.
            foreach (object effect in ForEachEffect())
                yield return (T)effect;
        }

        /// <summary>
        /// Always recomputes RenderColour with the current fade, so a later Fade change keeps the
        /// new base colour.
        /// </summary>
        public void SetColour(Color colour)
        {
            mColour = colour;
            mRenderColour = Tools.PremultiplyAlpha(colour, mFade);
        }

        /// <summary>
        /// This method handles the task of attaching a RenderEffect to an objects "stack" of RenderEffects 
        /// </summary>
        /// <param name="effect">The DEFINED RenderEffect to add to the list of RenderEffects</param>
        /// <returns>If the method succeeds (the DEFINED RenderEffect is added to the list), then the returned value will be TRUE, otherwise the will return value will be FALSE</returns>
        public bool AttachEffect(RenderEffect effect)
        {
            // Contains uses the effect's equality, so the same instance can't be stacked twice; a
            // second attach returns false and leaves order unchanged.
            if (mObjectEffects.Contains(effect))
                return false;

            mObjectEffects.Add(effect);
            return true;
        }

        /// <summary>
        /// This method handles the task of detaching a RenderEffect to the objects "stack" of RenderEffects
        /// </summary>
        /// <param name="effect"> The DEFINED RenderEffect to remove from the list of RenderEffects</param>
        /// <returns>If the method succedds (the DEFINED RenderEffect is removed from the list), then the returned value will be TRUE, otherwise the will return value will be FALSE</returns>
        public bool DetachEffect(RenderEffect effect)
        {
            if (mObjectEffects.Remove(effect))
            {
                // Shrinks the backing list after a removal; a false return means the effect was
                // not attached and nothing changed.
                mObjectEffects.TrimExcess();
                return true;
            }
            return false;
        }

        #endregion RenderObject METHODS
    }
}
