/*
 * Gives a drawable object simple 2D rigid-body motion. Pushes from Move, MoveToward and ApplyForce
 * pile up in mForce and mAngularForce, and each Update turns them into linear and angular
 * velocity, moves and rotates the object, then clears them. Friction then damps both velocities by
 * an amount that grows with the tick length. When Touch reports a contact, two physics objects
 * trade an impulse in ResolveCollision, while anything else just reflects this object's velocity.
 * Physics state is sent over the network as name-tagged values that TakeUpdateNetworkData matches
 * by name, handing any unknown name to the base class.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;
using Lidgren.Network.Xna;

using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components;

using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.CollisionObjects;

using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.GameObjects
{
    public class PhysicsObject : DrawableObject
    {
        /// <summary>
        /// Coefficient of restitution used by ResolveCollision; a value of 1 makes the (1 + E)
        /// factor 2, a fully elastic bounce that loses no speed along the contact normal.
        /// </summary>
        private const float E = 1.0f;

        /// <summary>
        /// Force size that Move pushes with at a full multiplier, before ApplyForce scales it by
        /// 100.
        /// </summary>
        private float mPower;
        private float mFriction;

        /// <summary>
        /// Force gathered since the last Update; Update uses it and then zeroes it, so each push
        /// acts for one tick only.
        /// </summary>
        private Vector2 mForce;
        private float mMass;

        private Vector2 mVelocity;

        private float mAngularForce;
        private float mAngularVelocity;
        /// <summary>
        /// Rotational inertia, worked out again on every Update and also sent over the network.
        /// </summary>
        private float mAngularMass;


        #region Accessors & Mutators
        public float Power
        {
            get { return mPower; }
            set { mPower = value; }
        }

        public float Friction
        {
            get { return mFriction; }
            // Negative values are stored as 0, which switches damping off in Update.
            set { mFriction = value >= 0 ? value : 0; }
        }

        public float Mass
        {
            get { return mMass; }
            // Non-positive values are stored as 0; Update and ResolveCollision both divide by this
            // mass.
            set { mMass = value > 0 ? value : 0; }
        }

        public Vector2 Velocity
        {
            get { return mVelocity; }
            set { mVelocity = value; }
        }

        public float AngularVelocity
        {
            get { return mAngularVelocity; }
            set { mAngularVelocity = value; }
        }

        public float AngularMass
        {
            get { return mAngularMass; }
        }

        /// <summary>
        /// Narrows the owner to Level; the as cast gives null if the owner is some other kind of
        /// component.
        /// </summary>
        public new Level ComponentOwner
        {
            get { return base.ComponentOwner as Level; }
            set { base.ComponentOwner = value; }
        }
        #endregion


        public PhysicsObject(float power, float mass, Vector2 position, Level owner)
            : base(position, owner)
        {
            mPower = power;
            mMass = mass;
        }

        public PhysicsObject(Level owner, NetIncomingMessage msg)
            : base(owner, msg) { }

        /// <summary>
        /// Resets all motion state and turns friction off, but leaves power and mass alone, so a
        /// subclass sets its own Friction after calling this, as Loot does.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            TickMax = 0.0f;
            mFriction = 0.0f;

            mAngularForce = 0.0f;
            mAngularVelocity = 0.0f;

            mForce = Vector2.Zero;
            mVelocity = Vector2.Zero;
        }

        protected override void Update(float delta)
        {
            // Velocity takes the gathered force before the position moves, then the force is
            // cleared. Example: force (200,0), mass 2 and delta 0.5 add (50,0) to the velocity.
            mVelocity += mForce / mMass * delta;
            mForce = Vector2.Zero;

            Position += mVelocity * delta;

            // Angular mass comes from the collision shape while one is active; otherwise it falls
            // back to the linear mass.
            if (CollisionComponent != null && CollisionComponent.Enabled)
                mAngularMass = CollisionComponent.CalculateAngularMass(mMass);
            else
                mAngularMass = Mass;

            mAngularVelocity += mAngularForce / mAngularMass * delta;
            mAngularForce = 0.0f;

            // Rotation is skipped while the angular velocity is NaN, so a bad value does not
            // spread into Rotation.
            if (mAngularVelocity != 0 && !float.IsNaN(mAngularVelocity))
                Rotation += mAngularVelocity * delta;
            // Damping removes mFriction * delta of each velocity per tick; with friction 0.9 and
            // delta 0.1, 91% of the velocity is kept.
            if (mFriction != 0.0f)
            {
                mVelocity -= mVelocity * mFriction * delta;
                mAngularVelocity -= mAngularVelocity * mFriction * delta;
            }

            // The base update runs after the physics step, so it sees this tick's new position and
            // rotation.
            base.Update(delta);
        }

        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            base.Touch(other, location, normal);

            // If the other object is a physics object we resolve collisions between the two our using (
            // after a certain point our code for determining the collision location was bad so the results
            // are somewhat wacky).
            if (other is PhysicsObject)
                ResolveCollision(this, other as PhysicsObject, location, normal);
            else
            {
                // Otherwise we just reflect our velocity off of the object

                // We add to the velocity using the velocity of the object we are colliding with because
                // using just our own velocity was highly inconsistant with regards to when we were moving
                // (sometimes the reflect wouldn't do anyting and we would appear to collide in the side
                // of the object, Thus totally destroying the illusion that the ship was bouncing off the
                // object).
                mVelocity = Vector2.Reflect(
                    mVelocity,
                    Vector2.Normalize(
                        location - Position +
                        mVelocity
                    ));
            }
        }


        #region Movement & Forcing
        public void MoveToward(DrawableObject target)
        {
            MoveToward(target.Position);
        }

        public void MoveToward(DrawableObject target, float multiplier)
        {
            MoveToward(target.Position, multiplier);
        }

        public void MoveToward(Vector2 position)
        {
            MoveToward(position, 1.0f);
        }

        /// <summary>
        /// The direction is the offset to the target; Move normalizes it, so distance does not
        /// change how hard the object pushes.
        /// </summary>
        public void MoveToward(Vector2 position, float multiplier)
        {
            Move(Vector2.Subtract(position, this.Position), multiplier);
        }

        public void Move(Vector2 direction)
        {
            Move(direction, 1.0f);
        }

        public virtual void Move(Vector2 direction, float multiplier)
        {
            // The multiplier is clamped to 0..1, so callers can throttle the push but never go
            // past mPower. Example: power 5 with multiplier 2 is clamped to 1 and gives
            // ApplyForce(5 * dir), which is stored as 500 * dir.
            multiplier = MathHelper.Clamp(multiplier, 0.0f, 1.0f);
            // A zero direction (target at our own position) has no heading and pushes nowhere;
            // normalizing it would give NaN.
            if (direction != Vector2.Zero)
                direction.Normalize();

            ApplyForce(mPower * multiplier * direction);
        }

        public virtual void ApplyForce(Vector2 force)
        {
            // Every force is scaled by 100 before it is added, so callers pass values in this
            // smaller unit.
            mForce += force * 100.0f;
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            ApplyForce(force);
            // A push away from the centre also adds spin: the cross product of the arm (Position -
            // point) with the force goes into mAngularForce, without the x100 scaling.
            mAngularForce += Tools.CrossProduct(Position - point, force);
        }

        public void ForceImmediateHalt()
        {
            mForce = Vector2.Zero;
            mVelocity = Vector2.Zero;
            mAngularForce = 0.0f;
            mAngularVelocity = 0.0f;
        }

        /// <summary>
        /// Returns the heading of the other object's velocity relative to this object's velocity.
        /// </summary>
        public float FindAngle(PhysicsObject other)
        {
            return Tools.Vector2ToRadians(other.Velocity - this.Velocity);
        }

        public float FindAttackAngle(PhysicsObject target, float speed)
        {
            return FindAttackAngle(target.Position, target.Velocity, speed);
        }

        /// <summary>
        /// Finds the heading for a shot at the given speed to meet a moving target. The target
        /// velocity is split into a part across the line of sight (TV), which the shot matches, and
        /// the rest of the speed goes along that line (SV). Example: target straight ahead on +X
        /// with velocity (0,3) and speed 5 gives TV (0,3), SV (4,0) and the heading of (4,3). If
        /// speed is below the length of TV, or the target sits at this position, the square root or
        /// the division gives NaN.
        /// </summary>
        public float FindAttackAngle(Vector2 position, Vector2 velocity, float speed)
        {
            Vector2 direction = Vector2.Subtract(position, this.Position);
            direction = direction / (float)Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);

            Vector2 TV = velocity - direction * (direction.X * velocity.X + direction.Y * velocity.Y);
            Vector2 SV = direction * (float)Math.Sqrt(speed * speed - (TV.X * TV.X + TV.Y * TV.Y));
            Vector2 AV = SV + TV; // We would subtract VM (which we are assuming is <1,1>) 

            return Tools.Vector2ToRadians(AV);
        }
        #endregion
        #region Collisions
        /// <summary>
        /// Impulse-based response between two bodies. ra and rb are the contact arms turned by 90
        /// degrees, and j is the impulse size found from the relative contact velocity along the
        /// normal. Each body then gets j/mass of linear change and an arm-weighted angular change,
        /// in opposite directions. Both bodies need a CollisionComponent to supply their angular
        /// mass.
        /// </summary>
        protected static void ResolveCollision(PhysicsObject a, PhysicsObject b, Vector2 location, Vector2 normal)
        {
            // Arms of the net force vector
            Vector2 ra = location - a.Position;
            ra = new Vector2(ra.Y, -ra.X);
            Vector2 rb = location - b.Position;
            rb = new Vector2(rb.Y, -rb.X);

            float I1 = a.CollisionComponent.CalculateAngularMass(a.mMass);
            float I2 = b.CollisionComponent.CalculateAngularMass(b.mMass);

            float j = 0.0f;

            Vector2 VA = a.mVelocity + a.mAngularVelocity * ra - (b.mVelocity + b.mAngularVelocity * rb);
            j = (-(1 + E) * Vector2.Dot(VA, normal)) / (
                Vector2.Dot(normal, normal) * (1 / a.mMass + 1 / b.mMass) +
                (float)Math.Pow(Vector2.Dot(ra, normal), 2f) / I1 +
                (float)Math.Pow(Vector2.Dot(rb, normal), 2f) / I2);

            Vector2 velocityA = a.mVelocity + normal * j / a.mMass;
            Vector2 velocityB = b.mVelocity - normal * j / b.mMass;
            float aVelocityA = a.mAngularVelocity + Vector2.Dot(ra, normal * j) / I1;
            float aVelocityB = b.mAngularVelocity - Vector2.Dot(rb, normal * j) / I2;

            // If any result is NaN, for example from 0/0 when masses are zero, both bodies keep
            // their old velocities.
            if (!float.IsNaN(velocityA.X) && !float.IsNaN(velocityA.Y) &&
                !float.IsNaN(velocityB.X) && !float.IsNaN(velocityB.Y) &&
                !float.IsNaN(aVelocityA) && !float.IsNaN(aVelocityB))
            {
                a.mVelocity = velocityA;
                b.mVelocity = velocityB;

                a.mAngularVelocity = aVelocityA;
                b.mAngularVelocity = aVelocityB;
            }
        }
        #endregion

        /// <summary>
        /// Each value is written after a name tag that TakeUpdateNetworkData matches exactly, so
        /// the tag strings must stay the same on both sides, including "POWER" having no colon.
        /// </summary>
        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            msg.Write("FORCE:");
            msg.Write(mForce);

            msg.Write("VELOCITY:");
            msg.Write(mVelocity);

            msg.Write("ANGULAR_FORCE:");
            msg.Write(mAngularForce);

            msg.Write("ANGULAR_VELOCITY:");
            msg.Write(mAngularVelocity);

            msg.Write("ANGULAR_MASS:");
            msg.Write(mAngularMass);

            msg.Write("POWER");
            msg.Write(mPower);

            base.GetUpdateNetworkData(msg);
        }

        /// <summary>
        /// Reads one tagged value; any tag this class does not handle falls through to the base
        /// class.
        /// </summary>
        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "POWER":
                    {
                        mPower = msg.ReadFloat();
                        break;
                    }
                case "FORCE:":
                    {
                        mForce = msg.ReadVector2();
                        break;
                    }
                case "VELOCITY:":
                    {
                        mVelocity = msg.ReadVector2();
                        break;
                    }
                case "ANGULAR_FORCE:":
                    {
                        mAngularForce = msg.ReadFloat();
                        break;
                    }
                case "ANGULAR_VELOCITY:":
                    {
                        mAngularVelocity = msg.ReadFloat();
                        break;
                    }
                case "ANGULAR_MASS:":
                    {
                        mAngularMass = msg.ReadFloat();
                        break;
                    }
                default:
                    {
                        base.TakeUpdateNetworkData(name, msg);
                        break;
                    }
            }
        }
    }
}
