/*
 * Emits particles from a fixed pool of slots that follows an owner object. Each Update moves the
 * engine to the owner, spawns a batch of particles while its life lasts, updates every live
 * particle in place and frees slots whose particles expire. When life has run out and no particles
 * remain, the engine destroys itself. A null life is stored as float.MinValue and makes the engine
 * emit without end. Subclasses call base.Initialise first and then set the spawn ranges, and can
 * override the direction or frequency methods.
 */
using System;
using SpaceSalvagerBeta.Objects.GameObjects;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Objects.Effects.Particles
{
    public abstract class ParticleEngine : DrawableObject
    {
        #region Declarations & Properties
        public enum ParticleType { Fade, Pulse }

        //The amount of time that the particle engine will stay in play
        private float mLife;
        public float Life { get { return mLife; } set { mLife = value; } }

        //Store the object for which this particle engine is "attached" to
        private DrawableObject mOwner;
        public DrawableObject Owner { get { return mOwner; } }

        private Vector2 mOffset;
        public Vector2 Offset { get { return mOffset; } }

        //The total amount of particles permitted to be "alive" as once.
        //"Alive" means to be created ready to be drawn/fade and die
        private Particle[] mParticles;
        /// <summary>
        /// Assigning a new array resets the live count to zero whatever the array holds.
        /// </summary>
        public Particle[] Particles { get { return mParticles; } protected set { mParticles = value; mParticleCount = 0; } }
        private int mParticleCount;
        protected int ParticleCount { get { return mParticleCount; } }

        //The texture to be rendered
        private Texture2D mTexture;
        protected Texture2D Texture { get { return mTexture; } }

        //Settings for how the particles should be rendered e.g. Alpha Blending/SpriteMode etc
        private BlendState mBlendMode;
        public BlendState BlendMode { get { return mBlendMode; } set { mBlendMode = value; } }

        private int mMaxParticles;
        /// <summary>
        /// Resizing copies live particles from the old pool into the front of the new one and drops
        /// any that do not fit, e.g. shrinking to 2 with five live particles keeps the first two
        /// found.
        /// </summary>
        public int MaxParticles
        {
            get { return mMaxParticles; }
            set
            {
                mMaxParticles = value;

                Particle[] buffer = mParticles;
                mParticles = new Particle[mMaxParticles];
                if (buffer != null)
                {
                    int j = 0;
                    for(int i = 0; i < buffer.Length; ++i)
                    {
                        if (j >= mParticles.Length) break;
                        if (buffer[i].IsAlive()) mParticles[j++] = buffer[i];
                    }
                }
            }
        }

        private int mMinParticles;
        public int MinParticles { set { mMinParticles = value; } }

        private float mMaxVelocity;
        public float MaxVelocity { set { mMaxVelocity = value; } }
        private float mMinVelocity;
        public float MinVelocity { set { mMinVelocity = value; } }

        private float mMaxRotator;
        public float MaxRotator { set { mMaxRotator = value; } }
        private float mMinRotator;
        public float MinRotator { set { mMinRotator = value; } }

        private float mMaxLife;
        public float MaxLife { set { mMaxLife = value; } }
        private float mMinLife;
        public float MinLife { set { mMinLife = value; } }

        private float mMaxScale;
        /// <summary>
        /// The scale bounds read back multiplied by the constructor's scale modifier, so MaxScale 1
        /// with a modifier of 2 yields particles up to scale 2.
        /// </summary>
        public float MaxScale { private get { return mMaxScale * mScaleMod; } set { mMaxScale = value; } }
        private float mMinScale;
        public float MinScale { private get { return mMinScale * mScaleMod; } set { mMinScale = value; } }

        private float mMaxAcceleration;
        public float MaxAcceleration { set { mMaxAcceleration = value; } }
        private float mMinAcceleration;
        public float MinAcceleration { set { mMinAcceleration = value; } }

        private float mScaleMod;

        private float mMinAngle;
        public float MinAngle { set { mMinAngle = value; } }
        private float mMaxAngle;
        public float MaxAngle { set { mMaxAngle = value; } }

        private float mDepth;
        public float Depth { get { return mDepth; } set { mDepth = value; } }

        private ParticleType mParticleType;
        public ParticleType Type { get { return mParticleType; } set { mParticleType = value; } }

        private Color mColour;

        private Rectangle mSourceRectangle;
        public Rectangle SourceRectangle { get { return mSourceRectangle; } set { mSourceRectangle = value; } }

        #endregion

        #region Constructor
        /// <summary>
        /// The owner must be non-null because its position and component owner are read before the
        /// body runs.
        /// </summary>
        protected ParticleEngine(float? life, DrawableObject owner, Texture2D texture, Vector2 offset)
            : base(owner.Position, owner.ComponentOwner)
        {
            mOffset = offset;

            mTexture = texture;
            mOwner = owner;

            mScaleMod = 1f;
            mColour = Color.White;

            SetLife(life);

            return;
        }
        protected ParticleEngine(float? life, DrawableObject owner, Texture2D texture, Vector2 offset, float scaleMod)
            : base(owner.Position, owner.ComponentOwner)
        {
            mOffset = offset;

            mTexture = texture;
            mOwner = owner;

            mScaleMod = scaleMod;
            mColour = Color.White;

            SetLife(life);

            return;
        }
        protected ParticleEngine(float? life, DrawableObject owner, Texture2D texture, Vector2 offset, Color colour)
            : base(owner.Position, owner.ComponentOwner)
        {
            mOffset = offset;

            mTexture = texture;
            mOwner = owner;

            mScaleMod = 1f;
            mColour = colour;

            SetLife(life);

            return;
        }
        protected ParticleEngine(float? life, DrawableObject owner, Texture2D texture, Vector2 offset, float scaleMod, Color colour)
            : base(owner.Position, owner.ComponentOwner)
        {
            mOffset = offset;

            mTexture = texture;
            mOwner = owner;

            mScaleMod = scaleMod;
            mColour = colour;

            SetLife(life);

            return;
        }

        /// <summary>
        /// Defaults are a full-circle spread, Pulse fading, alpha blending and draw depth 0.6;
        /// setting MaxParticles here allocates the 4096-slot pool. With TickMax at 0 the rate term
        /// in GetParticleFrequency is 0, so spawning is driven by the MinParticles floor of 256.
        /// </summary>
        protected override void Initialise()
        {
            mMinAngle = 0f;
            mMaxAngle = (float)Math.PI * 2f;
            mParticleType = ParticleType.Pulse;
            mBlendMode = BlendState.AlphaBlend;
            mDepth = 0.6f;

            TickMax = 0f;
            MinParticles = 256;
            MaxParticles = 4096;

            base.Initialise();

            return;
        }
        #endregion

        #region Overrides
        protected override void Update(float delta)
        {
            // The engine follows the owner each frame, even while only fading out.
            Position = mOwner.Position;

            #region If particle engine active
            // float.MinValue minus a frame's delta rounds back to float.MinValue, so the no-life
            // sentinel survives the decrement and keeps this branch active.
            if (mLife > 0 || mLife == float.MinValue)
            {
                mLife -= delta;

                // Spawning stops early as soon as AddParticle finds no free slot, so a full pool
                // wastes no further NewParticle calls.
                int particle_count = GetParticleFrequency();
                for (int i = 0; i < particle_count; ++i)
                {
                    Particle newParticle = NewParticle();
                    if (!AddParticle(newParticle)) break;
                }

            }
            #endregion
            #region Else if all particles dead - Destroy
            else if (mParticleCount <= 0)
            {
                // When Destroy reports true the rest of the frame is skipped; otherwise the
                // remaining particles are still updated below.
                if (Destroy()) return;
            }
            #endregion

            // Every slot is visited, dead or alive; indexing the array updates each struct in
            // place.
            for (int i = 0; i < mParticles.Length; ++i)
            {
                if (Particles[i].IsAlive())
                {
                    Particles[i].Update(delta);

                    // A slot is freed in the same frame its particle expires, which lets the live
                    // count reach zero and trigger destruction.
                    if (!Particles[i].IsAlive()) RemoveParticle(i);
                }
            }

            return;
        }

        protected override void Draw(SpriteBatch renderer)
        {
            // The device blend state is saved and restored so this engine's blend mode does not
            // leak into later drawing.
            BlendState original = renderer.GraphicsDevice.BlendState;

            renderer.GraphicsDevice.BlendState = mBlendMode;
            foreach (Particle part in Particles)
            {
                if (part.IsAlive()) part.Draw(renderer, mDepth);
            }

            renderer.GraphicsDevice.BlendState = original;

            return;
        }

        protected override void OnDestroy()
        {
            mLife = 0f;
            // An empty pool makes the update and draw loops do nothing after destruction.
            mParticles = new Particle[0];
            mParticleCount = 0;

            base.OnDestroy();

            return;
        }
        #endregion

        public override float GetDepth()
        {
            return 0.3f;
        }

        /// <summary>
        /// Uses the midpoint of the life range as the average lifetime. For example, if TickMax
        /// were 0.01 with lives of 5 to 7 seconds, 4096 × 0.01 / 6 rounds to 7. The result is
        /// raised to MinParticles minus the live count when that is larger, so with 0 live
        /// particles and a floor of 256 the first frame requests 256.
        /// </summary>
        protected virtual int GetParticleFrequency()
        {
            float average_time = ((mMaxLife - mMinLife) * 0.5f) + mMinLife;
            int ret = (int)Math.Round((mMaxParticles * TickMax) / average_time);
            return ret >= mMinParticles - mParticleCount ? ret : mMinParticles - mParticleCount;
        }

        /// <summary>
        /// Linear scan for the first dead slot; returns false when the pool is full, which ends the
        /// spawn loop in Update.
        /// </summary>
        protected bool AddParticle(Particle particle)
        {
            for (int i = 0; i < mParticles.Length; ++i)
            {
                if (!mParticles[i].IsAlive())
                {
                    mParticles[i] = particle;
                    mParticleCount++;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Update calls this only for a slot that has just expired, so each decrement matches one
        /// earlier increment in AddParticle.
        /// </summary>
        protected virtual void RemoveParticle(int index)
        {
            mParticles[index].Dispose();
            mParticleCount--;

            return;
        }

        /// <summary>
        /// Interpolates between the bounds by a random fraction; with min equal to max it returns
        /// min.
        /// </summary>
        protected float RandomBetween(float min, float max)
        {
            float t = (float)Configuration.Random.NextDouble();
            return min + (t * (max - min));
        }

        /// <summary>
        /// Returns a unit vector at a random angle in radians between the configured minimum and
        /// maximum.
        /// </summary>
        protected virtual Vector2 RandomVector2()
        {
            float angle = RandomBetween(mMinAngle, mMaxAngle);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Velocity and acceleration share one random direction, and each particle starts at the
        /// owner's render rotation before spinning at its own rate.
        /// </summary>
        protected virtual Particle NewParticle()
        {
            Vector2 direction = RandomVector2();

            float velocity = RandomBetween(mMinVelocity, mMaxVelocity);

            float acceleration = RandomBetween(mMinAcceleration, mMaxAcceleration);

            float scale = RandomBetween(MinScale, MaxScale);

            float rotator = RandomBetween(mMinRotator, mMaxRotator);
            float rotation = Owner.RenderComponent.Rotation;

            float life = RandomBetween(mMinLife, mMaxLife);
            // Life in seconds becomes whole milliseconds, e.g. 5.4321 s gives a 5432 ms TimeSpan.
            TimeSpan timer = new TimeSpan(0, 0, 0, 0, (int)Math.Round(life * 1000f));


            // The offset is rotated by the owner's combined rotations before being added, e.g.
            // offset (10, 0) under a total rotation of π/2 spawns at owner + (0, 10).
            Vector2 spawn_pos = this.Owner.Position + Vector2.Transform(mOffset, Matrix.CreateRotationZ(mOwner.RenderComponent.Rotation + mOwner.Rotation));

            return new Particle(Texture, spawn_pos, direction * velocity, scale, rotation, rotator, timer, direction * acceleration, mColour, mParticleType, mSourceRectangle);
        }

        /// <summary>
        /// A null life maps to the float.MinValue sentinel that Update treats as endless emission.
        /// </summary>
        private void SetLife(float? life)
        {
            mLife = life ?? float.MinValue;
        }
    }
}
