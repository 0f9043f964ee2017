using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Effects.Particles;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.OrbitalObjects.Effects
{
    /// <summary>
    /// A beam drawn from the owner Interactable to a target ship; it pulls the ship each tick until
    /// docking succeeds and then destroys itself.
    /// </summary>
    public class TractorBeam : Sprite
    {
        #region DECLARATIONS & PROPERTIES

        private SpaceShip mTarget;
        public SpaceShip Target { get { return mTarget; } }

        /// <summary>
        /// Hides the base Owner with an Interactable cast; the cast throws if a non-Interactable
        /// owner was assigned through the base type.
        /// </summary>
        public new Interactable Owner
        {
            get { return (Interactable)base.Owner; }
            set { base.Owner = value; }
        }

        private ParticleEngine mParticleEngine;

        /// <summary>
        /// Seconds since the beam was created; drives fade-in and the pulse animation.
        /// </summary>
        private float mTimeTractored;

        #endregion 

        #region TractorBeam CONSTRUCTORS

        /// <summary>
        /// A comprehensive constructor that allows the users to define the target SpaceShip, texture(by filepath), owner, colour and rotation of the TractorBeam
        ///  - This constructor handles the assignments of all the Members it inherits from Sprite
        ///  - This constructor internally calcualtes the value for the TractorBeam's depth as the value of the owner's depth + 0.0001f
        ///  - Internally, this constructor ties the effects member to a "zero" value
        ///  - Internally, this constructor adds an ExplosionEngine to the TractorBeam's owner's ComponentOwner
        /// </summary>
        /// <param name="target"></param>
        /// <param name="filepath"></param>
        /// <param name="owner"></param>
        /// <param name="colour"></param>
        /// <param name="rotation"></param>
        public TractorBeam(SpaceShip target, string filepath, Interactable owner, Color colour, float rotation) : base(filepath, owner, owner.RenderComponent.Depth + 0.0001f, Vector2.One, colour, SpriteEffects.None, rotation)
        {
            mTarget = target;
            mParticleEngine = GetParticleEffect(Owner);
            // The particle engine belongs to the owner's component list, not to the beam, so it
            // outlives the beam until its life ends.
            Owner.ComponentOwner.AddGameObject(mParticleEngine);
        }
        
        #endregion

        #region TractorBeam METHODS

        /// <summary>
        /// This method implements the logic required to resolve the attempted tractoring process of a target SpaceShip, as well as any other tasks that need to be handled by a TractorBeam object
        ///  - If the the method "Owner.AttemptShipDocking(mTarget)" call returns "false", then the following actions will be taken:
        ///   - 1) Internally, this method will apply a force to the target SpaceSHip in the same formula and/or order as it would be to apply a gravitational force imposed
        ///   - 2) Internally, this method will handle the updating of the object's logic for alpha/fade related to its target SpaceShip
        ///  -If the the method "Owner.AttemptShipDocking(mTarget)" call returns "true", then the following actions will be taken:
        ///   - 1) Internally, the TractorBeam will destroy its self, it will not do anything further
        /// </summary>
        /// <param name="delta"></param>
        protected override void Update(float delta)
        {
            mTimeTractored += delta;

            // A docking attempt is made each tick before any force, so a successful dock destroys
            // the beam without a final pull.
            if(!Owner.AttemptShipDocking(mTarget))
            {
                // Pulls toward the owner at half the ship's Power; Normalize yields NaN if both
                // positions are equal.
                mTarget.ApplyForce(
                    Vector2.Normalize(Owner.Position - mTarget.Position) * mTarget.Power * 0.5f
                    );

                // Fades in at 0.5 per second, reaching full after 2 seconds, but never exceeds the
                // target's own fade so the beam vanishes with the ship.
                float alpha = mTimeTractored * 0.5f;
                Fade = alpha < mTarget.RenderComponent.Fade? alpha : mTarget.RenderComponent.Fade;
            }
            else
                Destroy();
        }

        /// <summary>
        /// This method implements the logic required for a TractorBeam object to properly draw its self as well as any other required effects it needs to display
        /// </summary>
        /// <param name="renderer"></param>
        protected override void Draw(SpriteBatch renderer)
        {
            // Beam width is the geometric mean of the target's bounds; a 40x10 ship gives
            // sqrt(400) = 20 pixels.
            int width = (int)Math.Round(Math.Sqrt(mTarget.RenderComponent.GetBounds().Width * mTarget.RenderComponent.GetBounds().Height));

            DrawManager.DrawLine(renderer, Texture, Colour, width, mTarget.Position, Owner.Position, Source);

            Rectangle fuzzy = Rectangle.Empty;
            Texture2D fuzzyCircle = TextureManager.GetSpriteData("fuzzy_circle", out fuzzy, out fuzzy);

            Vector2 centre = new Vector2(fuzzy.Width, fuzzy.Height) * 0.5f;
            // Base scale makes the circle's half-size equal the beam width, so the circle spans
            // twice the beam width.
            Vector2 scale = new Vector2(width / centre.X, width / centre.Y);
            // Oscillates 0..1 once per second, so the scale below pulses between one and two times
            // its base.
            float amount = (float)((Math.Sin(mTimeTractored * MathHelper.TwoPi) + 1) * 0.5);
            scale *= amount + 1;

            renderer.Draw(fuzzyCircle, mTarget.Position, fuzzy, Colour, mTimeTractored * MathHelper.TwoPi, centre, scale, SpriteEffects.None, Depth);
        }

        /// <summary>
        /// This method implments any on-destroy related updates the TractorBeam will need, it needs to handle internally on destory.
        /// The only updates that will be handled by the method override are to have the Owner for the TractorBeam detach it from its "stack" of components
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The owner detaches the beam so it is no longer kept as one of its components after
            // destruction.
            Owner.DetachComponent(this);
        }

        /// <summary>
        /// This method implements any IDisposable related updates that the TractorBeam need to handle before getting garbage collected
        /// </summary>
        public override void Dispose()
        {
            // Ending the engine's life lets existing particles play out instead of vanishing with
            // the beam.
            mParticleEngine.Life = 0.0f; // This will ensure the ParticleEngine to "die off" as its natural course in its own update method
        }

        /// <summary>
        /// This method returns a newly constructed ExplosionEngine object for the TractorBeam in order to generate its "particle effects" 
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private ParticleEngine GetParticleEffect(DrawableObject target)
        {
            Rectangle source = Rectangle.Empty;
            Texture2D texture = TextureManager.GetSpriteData(@"Blank", out source, out source);
            
            ParticleEngine engine = new ExplosionEngine
            (
                    /* Initial Life */       null,
                    /* Ship */               target,
                    /* Position */           Vector2.Zero,
                    /* Resling Speed */      ( 1.0f / ( source.Width ) ) * 4.0f,
                    /* Colour */             Tools.PremultiplyAlpha(Colour, 0.9f),
                    /* Texture */            texture
            );

            engine.SourceRectangle = source;

            // Amount
            engine.MinParticles = 16;
            engine.MaxParticles = 128;

            // Velocity
            engine.MinVelocity = 8.0f;
            engine.MaxVelocity = 32.0f;

            // Acceleration
            engine.MinAcceleration = 0.0f;
            engine.MaxAcceleration = 0.0f;

            // Life
            engine.MinLife = 0.125f;
            engine.MaxLife = 0.5f;

            // Rotator
            engine.MinRotator = 1.0f;
            engine.MaxRotator = 1.0f;

            // Angle
            engine.MinAngle = 0.0f;
            engine.MaxAngle = MathHelper.TwoPi;

            // Scale
            engine.MinScale = 1.0f;
            engine.MaxScale = 1.0f;

            engine.Type = ParticleEngine.ParticleType.Fade;

            engine.BlendMode = BlendState.AlphaBlend;

            return engine;
        }

        #endregion TractorBeam METHODS
    }
}
