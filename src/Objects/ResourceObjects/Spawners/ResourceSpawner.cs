/*
 * Base class for spawners that keep a fixed number of resources in a space. A generator delegate
 * creates each resource, and subclass hooks place and aim it. The constructor creates the first
 * batch, pushes apart overlapping pairs and adds the batch to the space. Update forgets resources
 * the space no longer holds and fades out the ones that leave the inner sphere. Each resource that
 * leaves gets a replacement that fades in and joins the tracked array once it is inside.
 * Destroying the spawner fades out and releases everything it tracks.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
    public abstract class ResourceSpawner : GameObject
    {
        #region Types

        /// <summary>
        /// Supplies a new resource on each call; the spawner then positions it and sets its
        /// velocity.
        /// </summary>
        public delegate Resource ResourceGenerator();

        #endregion

        #region Variables

        //Constant Variables
        private int mCount;

        //Loaded Variables
        private Resource[] mResources;
        /// <summary>
        /// Holds replacements already added to the space but not yet inside the inner sphere.
        /// </summary>
        private List<Resource> mSpawning;

        //Delegates
        private ResourceGenerator mGetResource;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base property so the owner is read as Space; a non-Space owner reads as null.
        /// </summary>
        public new Space ComponentOwner
        {
            get { return base.ComponentOwner as Space; }
            set { base.ComponentOwner = value; }
        }

        #endregion

        #region Constructors

        public ResourceSpawner(ResourceGenerator generator, Space owner, int count) : base(owner)
        {
            mCount = count;
            mSpawning = new List<Resource>();

            mGetResource = generator;

            // The abstract hook is called from this constructor, so a subclass's own constructor
            // body has not run yet when the hook executes.
            SpawnInitialResource(count);

            foreach (Resource r in mResources)
            {
                ComponentOwner.AddGameObject(r);
            }
        }

        #endregion

        #region Override Methods

        protected override void Update(float delta)
        {
            int lost = 0;
            foreach (Resource r in ForEachResource())
            {
                // A resource the space no longer holds is only dropped from the array and gets no
                // replacement.
                if (!ComponentOwner.ContainsObject(r))
                {
                    RemoveResource(r);
                    continue;
                }

                BoundingSphere sphere = ComponentOwner.InnerSphere;
                if (sphere.Contains(new Vector3(r.Position, 0)) == ContainmentType.Disjoint)
                {
                    // Only resources still in the array count as lost, so each one is replaced
                    // just once.
                    if(RemoveResource(r))
                    {
                        lost++;

                        //Get resource death effect timer.
                        // The fade lasts as long as the resource takes to reach the outer sphere
                        // at its current speed. For example, 100 units from the edge at speed 25
                        // gives 4 seconds. Zero velocity divides by zero.
                        float timeLeft = ComponentOwner.OuterSphere.Radius - Vector2.Distance(r.Position, new Vector2(ComponentOwner.OuterSphere.Center.X, ComponentOwner.OuterSphere.Center.Y));
                        timeLeft /= r.Velocity.Length();

                        //Add death Effect.
                        r.AttachComponent(new DeathFadeEffect(timeLeft, r));
                    }
                }
            }

            for(int i = 0; i < mSpawning.Count; i++)
            {
                // A replacement joins the array once it is inside or touching the inner sphere and
                // a slot is free; otherwise it is checked again next update.
                if (ComponentOwner.InnerSphere.Contains(new Vector3(mSpawning[i].Position, 0)) != ContainmentType.Disjoint)
                {
                    if (AddResource(mSpawning[i]))
                    {
                        mSpawning.RemoveAt(i);
                    }
                }
            }
            
            for (int i = 0; i < lost; i++)
            {
                Resource r = GetResource();
                
                //Spawn effect.
                // Fixed fade-in length in seconds.
                float timeSpawn = 5;
                
                r.AttachComponent(new LifeFadeEffect(timeSpawn, r));
                ComponentOwner.AddGameObject(r);

                mSpawning.Add(r);
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Pending replacements and tracked resources are released together. Array slots may be
            // null, hence the check below.
            List<Resource> resources = new List<Resource>(mSpawning.ToArray());
            resources.AddRange(mResources);
            foreach(Resource resource in resources)
            {
                if(resource != null)
                {
                    //Attach death effect.
                    resource.AttachComponent(new DeathFadeEffect(1f, resource));
                    
                    RemoveResource(resource);
                }
            }

            mSpawning.Clear();
            // A new empty array of the original size replaces the old one.
            mResources = new Resource[mCount];
        }

        #endregion

        #region Spawning Methods

        /// <summary>
        /// Spawns initial resources some within the field of this Spawner.
        /// </summary>
        /// <param name="count">The amount of resources wish to be spawned.</param>
        private void SpawnInitialResource(int count)
        {
            // Overlapping pairs are pushed apart in a single pass, each to either side of the
            // pair's midpoint.
            mResources = SpawnInitialResources(count);

            foreach(Resource one in mResources)
            {
                foreach(Resource two in mResources)
                {
                    // Each overlapping pair is visited twice, once in each order.
                    if (one != two && one.CollisionComponent.IsColliding(two.CollisionComponent))
                    {
                        float radi       = one.CollisionComponent.CircularRadius + two.CollisionComponent.CircularRadius;
                        Vector2 middle   = (one.Position + two.Position) * 0.5f;
                        // Each resource is placed 0.51 of the combined radii from the midpoint, so
                        // their centres end up just farther apart than the radii sum. Two radii of
                        // 10 give 10.2 each way, 20.4 apart.
                        Vector2 away     = Vector2.Normalize(one.Position - two.Position) * radi * 0.51f;
                        one.Position = middle + away;
                        two.Position = middle - away;
                    }
                }
            }
        }
        protected Resource GetResource()
        {
            Resource r = SpawnResource(mGetResource());
            // The subclass direction is scaled by 25, so a unit direction gives a speed of 25.
            r.Velocity = GetInitialMovement(r) * 25f;

            return r;
        }

        #endregion

        #region Management Methods
        
        protected IEnumerable<Resource> ForEachResource()
        {
            for (int i = 0; i < mResources.Length; i++)
                if (mResources[i] != null)
                    yield return mResources[i];
        }
        /// <summary>
        /// Returns false when the resource is not tracked.
        /// </summary>
        protected bool RemoveResource(Resource resource)
        {
            for (int i = 0; i < mResources.Length; i++)
            {
                if (mResources[i] == resource)
                {
                    mResources[i] = null;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills the first null slot and returns false when the array is full.
        /// </summary>
        protected bool AddResource(Resource resource)
        {
            for (int i = 0; i < mResources.Length; i++)
            {
                if (mResources[i] == null)
                {
                    mResources[i] = resource;
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Abstract Methods

        protected abstract Resource[] SpawnInitialResources(int count);
        protected abstract Resource SpawnResource(Resource resource);
        protected abstract Vector2 GetInitialMovement(Resource resource);

        #endregion
    }
}
