/*
 * Holds a world object's position and rotation plus a list of attached component objects, which it
 * ticks on Update and draws in list order on Render while holding the object's lock. The render
 * and collision components live in their own fields and are also kept in that list through
 * AttachComponent and DetachComponent. AttachComponent keeps render parts last, in ascending
 * depth. Network update data carries position and rotation as tagged values. The ray-trace methods
 * search the owner's objects of given types for the closest one whose collision circle contains a
 * probe point along a direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;
using SpaceSalvagerBeta.Utilities;
using Lidgren.Network;
using Lidgren.Network.Xna;

namespace SpaceSalvagerBeta.Objects.GameObjects
{
    /// <summary>
    /// Object that exists in the game's world.
    /// </summary>
    public class DrawableObject : GameObject, IComparable
    {
        #region Members
        Vector2 mPosition;
        RenderObject mRenderComponent;
        CircularCollision mCollisionComponent;
        float mRotation;

        bool mRenderShadows;

        /// <summary>
        /// Attached components. The list is built in Initialise, which the GameObject constructor
        /// calls, so it exists before any constructor body here runs; AttachComponent keeps its
        /// order.
        /// </summary>
        List<GameObject> mComponents;
        #endregion

        #region Properties
        public Vector2 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }
        /// <summary>
        /// Swapping the render component detaches the old one from the component list, sets the new
        /// one's Owner to this object and attaches it, so the draw order is sorted again by its
        /// depth. Assigning null only removes the old one.
        /// </summary>
        public RenderObject RenderComponent
        {
            get { return mRenderComponent; }
            set 
            {
                if (mRenderComponent != null)
                {
                    DetachComponent(mRenderComponent);
                }

                mRenderComponent = value; 

                if (mRenderComponent != null)
                {
                    mRenderComponent.Owner = this;
                    AttachComponent(mRenderComponent); 
                }
            }
        }
        /// <summary>
        /// Like RenderComponent, this keeps the collision component in the component list too, so
        /// it is ticked along with the others. Unlike RenderComponent, no Owner is set here.
        /// </summary>
        public CircularCollision CollisionComponent
        {
            get { return mCollisionComponent; }
            set 
            {
                if (mCollisionComponent != null)
                {
                    DetachComponent(mCollisionComponent);
                }
                
                mCollisionComponent = value;

                if (mCollisionComponent != null)
                {
                    AttachComponent(mCollisionComponent);
                }
            }
        }
        public float Rotation
        {
            get { return mRotation; }
            set { mRotation = value; }
        }

        public bool RenderShadows
        {
            get { return mRenderShadows; }
            set { mRenderShadows = value; }
        }
        #endregion

        #region Constructors
        public DrawableObject(Vector2 position, SalvagerComponent owner)
            : base(owner)
        {
            mPosition = position;
        }
        /// <summary>
        /// The GameObject base constructor runs Initialise and then reads tagged creation values up
        /// to the end tag. By default these reach TakeUpdateNetworkData below, so position and
        /// rotation are set before this body runs.
        /// </summary>
        public DrawableObject(SalvagerComponent owner, NetIncomingMessage msg)
            : base(owner, msg)
        {
        }
        #endregion

        #region Intialisation methods
        /// <summary>
        /// Initialise the object.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            mComponents = new List<GameObject>(0);
            mRenderShadows = false;
        }
        #endregion

        #region Updating/Rendering methods
        /// <summary>
        /// Update the state of the object.
        /// </summary>
        protected override void Update(float delta)
        {
            // Each component gets the same delta and applies its own throttle. GameObject.Tick
            // adds delta to its counter and runs Update only once the counter reaches its TickMax
            // (1/30 s by default), so components may update less often than this object.
            foreach (GameObject go in ForEachComponent())
            {
                go.Tick(delta);
            }
        }

        /// <summary>
        /// Draw the object to the screen.
        /// </summary>
        public sealed override void Render(SpriteBatch renderer)
        {
            // Sealed so every draw goes through the lock; subclasses change drawing by overriding
            // Draw. Unlock sits in finally so an exception from Draw does not leave the object
            // locked.
            try
            {
                Lock();
                Draw(renderer);
            }
            finally
            {
                Unlock();
            }
        }

        protected override void OnDestroy()
        {
        }
        #endregion

        #region Collision methods
        /// <summary>
        /// Collide the object with another.
        /// </summary>
        /// <param name="other">The other object</param>
        public virtual void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
        }
        #endregion

        #region Rendering methods
        /// <summary>
        /// Draw the game object to the specified surface.
        /// </summary>
        /// <param name="renderer">The surface to draw this game object to.</param>
        protected virtual void Draw(SpriteBatch renderer)
        {
            // Components draw in list order, which AttachComponent keeps as non-render parts first
            // and render parts by ascending depth.
            foreach (GameObject go in ForEachComponent())
            {
                go.Render(renderer);
            }
        }

        /// <summary>
        /// Draw the game object as a target.
        /// </summary>
        /// <param name="renderer">The surface to draw on.</param>
        /// <param name="colour">The colour to draw with.</param>
        /// <param name="rotation">The rotation of the target.</param>
        public void RenderTarget(SpriteBatch renderer, Color colour, float rotation)
        {
            try
            {
                // Same lock pattern as Render, wrapped around DrawTarget.
                Lock();
                DrawTarget(renderer, colour, rotation);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Draw the game object as a target.
        /// </summary>
        /// <param name="renderer">The surface to draw on.</param>
        /// <param name="colour">The colour to draw with.</param>
        /// <param name="rotation">The rotation of the target.</param>
        protected virtual void DrawTarget(SpriteBatch renderer, Color colour, float rotation)
        {
            Matrix Transform = CircularCollision.GetTransformationMatrix(RenderComponent.Scale, RenderComponent.Rotation, Position, RenderComponent.Centre);
            Rectangle Bounds = BoxCollision.CalculateBoundingBox((RenderComponent as Sprite).Source, Transform);
            Texture2D Target = null;
            float fMaxBound = 0.0f;
            Vector2 scale = new Vector2((float)Bounds.Width / (float)Target.Width * 0.25f, (float)Bounds.Height / (float)Target.Height * 0.25f);

            if (scale.X > scale.Y)
            {
                scale.X = scale.X;
            }
            else
            {
                scale.X = scale.Y;
            }

            // fMaxBound is half the larger side of the bounding box; bounds of 80×40 give 40.
            if (Bounds.Width > Bounds.Height)
            {
                fMaxBound = (float)Bounds.Width * 0.5f;
            }
            else
            {
                fMaxBound = (float)Bounds.Height * 0.5f;
            }

            // Each of the four passes turns a further quarter turn, so the markers land at the
            // four corners of a square with half-side fMaxBound around Position, each rotated with
            // its corner.
            for (int i = 0; i < 4; i++)
            {
                renderer.Draw(Target,
                    Position + Vector2.Transform(new Vector2(-fMaxBound), Matrix.CreateRotationZ(rotation)),
                    null,
                    colour,
                    rotation,
                    Vector2.Zero,
                    scale.X,
                    SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally,
                    RenderComponent.Depth + 0.00001f);

                rotation += (float)Math.PI / 2.0f;
            }
        }
        #endregion

        #region Component methods
        /// <summary>
        /// Enumerate the components of this object.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GameObject> ForEachComponent()
        {
            GameObject[] components = new GameObject[0];

            // The method is an iterator, so this snapshot is taken under a lock on the list when
            // enumeration begins, not at call time. Components attached or detached inside a
            // caller's foreach do not change the items already being yielded.
            lock (mComponents)
            {
                components = mComponents.ToArray();
            }

            foreach (GameObject go in components)
            {
                yield return go;
            }
        }
        /// <summary>
        /// Enumerate the components of this object, of a specified type.
        /// </summary>
        /// <typeparam name="T">The type of component to retrieve.</typeparam>
        /// <returns></returns>
        public IEnumerable<T> ForEachComponent<T>()
        {
            foreach (GameObject go in ForEachComponent())
            {
                if (go is T)
                {
                    // T has no constraint, so the cast goes through object. The is check filters
                    // first, so the cast does not fail.
                    yield return (T)(object)go;
                }
            }
        }

        /// <summary>
        /// Retrieve the bounding box for the object.
        /// </summary>
        /// <returns>The object's bounding box.</returns>
        public Rectangle GetBoundingBox()
        {
            if (mRenderComponent != null)
            {
                // Transforms the render bounds by scale, rotation, Position plus Offset, and
                // Centre, then takes the box that encloses the result.
                Matrix Transform = CircularCollision.GetTransformationMatrix(RenderComponent.Scale, RenderComponent.Rotation, Position + RenderComponent.Offset, RenderComponent.Centre);
                Rectangle Bounds = RenderComponent.GetBounds();

                return BoxCollision.CalculateBoundingBox(Bounds,
                    Transform);
            }

            // With no render component the result is an empty rectangle at the rounded position:
            // Position (10.6, 3.2) gives (11, 3, 0, 0).
            return new Rectangle((int)Math.Round((double)Position.X), (int)Math.Round((double)Position.Y), 0, 0);
        }

        /// <summary>
        /// Objects without a render component report depth 1.0. GameObject.CompareTo orders greater
        /// depth first, so such objects sort ahead of rendered ones with a smaller depth.
        /// </summary>
        public override float GetDepth()
        {
            if (mRenderComponent != null)
            {
                return mRenderComponent.Depth;
            }
            return 1.0f;
        }
        #endregion

        #region Network methods
        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            // Each value follows a string tag that TakeUpdateNetworkData matches exactly,
            // including the colon. GameObject.GetUpdateNetworkStream appends the end tag after
            // this.
            msg.Write("POSITION:");
            msg.Write(mPosition);

            msg.Write("ROTATION:");
            msg.Write(mRotation);
        }
        #endregion

        #region Virtual components methods
        /// <summary>
        /// Add a component to this object.
        /// </summary>
        /// <param name="obj">The component to add.</param>
        public virtual void AttachComponent(GameObject obj)
        {
            if (obj != null)
            {
                // Null is ignored. The same object added twice is stored twice, and
                // DetachComponent removes one copy per call.
                mComponents.Add(obj);
                // Exchange sort after each add. Render parts move past parts that are not render
                // parts toward the end, and go in ascending depth. The loop runs until a full pass
                // makes no swap.
                mComponents.TrimExcess();

                bool bSwapped = true;

                while (bSwapped)
                {
                    bSwapped = false;

                    for (int i = 0; i < mComponents.Count - 1; i++)
                    {
                        RenderObject a = mComponents[i] as RenderObject;
                        RenderObject b = mComponents[i + 1] as RenderObject;

                        // Trace with A (render, depth 0.5), N (not render), B (render, depth 0.2).
                        // The first pass swaps A past N, then past B, giving N, B, A. The second
                        // pass makes no swap, so the loop ends.
                        if (a != null && (b == null || a.Depth > b.Depth))
                        {
                            GameObject tmp = mComponents[i];
                            mComponents[i] = mComponents[i + 1];
                            mComponents[i + 1] = tmp;
                            bSwapped = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Remove a component from this object.
        /// </summary>
        /// <param name="obj">The component to remove.</param>
        /// <returns>Whether the removal was a success or not.</returns>
        public virtual bool DetachComponent(GameObject obj)
        {
            // Returns false for null or for a component not in the list. TrimExcess shrinks the
            // list's capacity only after a successful removal.
            if (obj != null && mComponents.Remove(obj))
            {
                mComponents.TrimExcess();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check to see if this object contains a component.
        /// </summary>
        /// <param name="obj">Component to check against.</param>
        /// <returns>Whether this object contains a specified component.</returns>
        public virtual bool ContainsComponent(GameObject obj)
        {
            return mComponents.Contains(obj);
        }
        #endregion

        #region Network readers
        /// <summary>
        /// Reads happen in the order the sender wrote the tags. Each case must read exactly the
        /// type that GetUpdateNetworkData wrote after that tag.
        /// </summary>
        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "POSITION:":
                    mPosition = msg.ReadVector2();
                    break;
                case "ROTATION:":
                    mRotation = msg.ReadFloat();
                    break;
            }
        }
        #endregion

        #region Ray trace methods
        public float FindDistanceSquared(DrawableObject other)
        {
            return Vector2.DistanceSquared(other.Position, Position);
        }
        /// <summary>
        /// Returns the vector from other to this object, not normalised: this at (5,0) and other at
        /// (2,0) give (3,0).
        /// </summary>
        public Vector2 FindDirectionAway(DrawableObject other)
        {
            return Vector2.Subtract(Position, other.Position);
        }

        public DrawableObject PerformRayTrace(Type type, Vector2 direction, float range, out Vector2 hit)
        {
            return PerformRayTrace(new Type[] { type }, direction, range, out hit);
        }
        /// <summary>
        /// Collects every object of each listed type from the owner. An object matching two types
        /// appears twice, which only repeats the tests.
        /// </summary>
        public DrawableObject PerformRayTrace(Type[] types, Vector2 direction, float range, out Vector2 hit)
        {
            hit = Vector2.Zero;

            DrawableObject first = null;
            List<DrawableObject> objects = new List<DrawableObject>();

            foreach (Type type in types)
            {
                foreach (DrawableObject o in ComponentOwner.FindObjectByType(type))
                {
                    objects.Add(o);
                }
            }

            // Range is squared once here so it compares with squared distances; a range of 100
            // becomes 10000.
            range *= range;

            foreach (DrawableObject o in objects)
            {
                if (o.CollisionComponent != null
                    && o != this)
                {
                    float r = o.CollisionComponent.CircularRadius;
                    r *= r;

                    // An object passes when its squared centre distance minus its squared radius
                    // is under the squared range. Range 100, radius 20 and distance 90 give 8100 -
                    // 400 = 7700 < 10000.
                    if ((FindDistanceSquared(o) - r) < range)
                    {
                        // The probe point lies along direction at the same distance as the
                        // object's centre, so it reaches that distance only when direction is a
                        // unit vector. The object counts as hit if its collision contains that
                        // point.
                        Vector2 target = mPosition + Vector2.Distance(mPosition, o.mPosition) * direction;
                        // Only objects closer than the current best are tested, so the result is
                        // the nearest object whose collision contains its probe. When none does,
                        // hit stays zero and null is returned.
                        if (first == null || (FindDistanceSquared(o) < FindDistanceSquared(first)))
                        {
                            if (o.mCollisionComponent.ContainsPosition(target))
                            {
                                first = o;
                                hit = target;
                            }
                        }
                    }
                }
            }
            return first;
        }

        public DrawableObject PerformRayTrace(Type type, float direction, float range, out Vector2 hit)
        {
            // The angle is in radians and is turned into a direction by Tools.RadiansToVector2.
            return PerformRayTrace(type, Tools.RadiansToVector2(direction), range, out hit);
        }
        public DrawableObject PerformRayTrace(Type[] types, float direction, float range, out Vector2 hit)
        {
            return PerformRayTrace(types, Tools.RadiansToVector2(direction), range, out hit);
        }

        public DrawableObject PerformRayTrace(Type type, Vector2 position, out Vector2 hit)
        {
            return PerformRayTrace(new Type[] { type }, position, out hit);
        }
        public DrawableObject PerformRayTrace(Type[] types, Vector2 position, out Vector2 hit)
        {
            // The range is the distance to the point and the direction is normalised, so the
            // search runs up to that point.
            float distance = Vector2.Distance(position, this.Position);
            Vector2 direction = position - this.Position;

            return PerformRayTrace(types, Vector2.Normalize(direction), distance, out hit);
        }

        public DrawableObject PerformRayTrace(Type type, DrawableObject obj, out Vector2 hit)
        {
            return PerformRayTrace(new Type[] { type }, obj, out hit);
        }
        public DrawableObject PerformRayTrace(Type[] types, DrawableObject obj, out Vector2 hit)
        {
            // Aims at obj's current position. obj itself is among the candidates if its type is
            // listed.
            return PerformRayTrace(types, obj.Position, out hit);
        }
        #endregion
    }
}
