using System;
using System.Collections.Generic;
using SpaceSalvagerBeta.Objects.Ships;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.GameObjects.Controllers
{
    /// <summary>
    /// Base for enemy controllers that look each update for ships of the tracked types that belong
    /// to another faction.
    /// </summary>
    public abstract class AIController : Controller
    {
        private Type[] mTrackableTypes;

        private float mFieldOfView;
        protected float FieldOfView
        {
            get { return mFieldOfView; }
            set { mFieldOfView = value; }
        }

        private float mViewRange;
        protected float ViewRange
        {
            get { return mViewRange; }
            set { mViewRange = value; }
        }
        protected float ViewRangeSq
        {
            get { return mViewRange * mViewRange; }
        }

        public AIController( Pawn target, int level, Type[] trackable_types )
            : base( target, level )
        {
            // Copies the array so the caller cannot change what is tracked after construction.
            mTrackableTypes = new Type[trackable_types.Length];
            trackable_types.CopyTo( mTrackableTypes, 0 );
        }

        protected override void Initialise()
        {
            base.Initialise();

            this.TickMax = 0f;

            mFieldOfView = MathHelper.TwoPi;
            // With a full circle field of view only this range limits sight; the field of view is
            // never checked.
            mViewRange = Configuration.DefaultViewport.Width; //making very far, shouldn't be relevant anyway because field of view is 360 degrees
        }

        protected override void Update( float delta )
        {
            // Resets any sleep set by the last PlayerSeen, so sleeping lasts one tick at a time.
            this.TickMax = 0f;
            this.CheckCanSeePlayer();
        }

        /// <summary>
        /// Hands back a copy so subclasses cannot edit the tracked list.
        /// </summary>
        protected Type[] GetTrackableTypes()
        {
            Type[] retval = new Type[mTrackableTypes.Length];

            mTrackableTypes.CopyTo( retval, 0 );

            return retval;
        }

        protected abstract void PlayerSeen( Pawn player );

        protected void Sleep( float time )
        {
            this.TickMax = time;
        }

        private void CheckCanSeePlayer()
        {
            Vector2 hit = Vector2.Zero;
            foreach ( Type type in mTrackableTypes )
            {
                foreach ( Pawn pawn in this.ComponentOwner.FindObjectByType( type ) )
                {
                    // Cheap squared distance and faction tests run first; the ray trace only runs
                    // for pawns that pass them, and a hit on nothing or on the pawn itself means
                    // nothing blocks the view.
                    if ( Vector2.DistanceSquared( this.Target.Position, pawn.Position ) < this.ViewRangeSq && pawn.Faction != this.Target.Faction &&
                        !( this.Target.PerformRayTrace( this.Target.CollisionComponent.GetCollidingTypes(), pawn, out hit ) is DrawableObject h && h != pawn ) )
                    {
                        this.PlayerSeen( pawn );
                        // Leaves only the inner loop, so PlayerSeen may run once more for each
                        // further tracked type.
                        break;
                    }
                }
            }
        }
    }
}
