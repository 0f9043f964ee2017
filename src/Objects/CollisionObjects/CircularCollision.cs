using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.CollisionObjects
{
	/// <summary>
	/// Represents an object that can detect
	/// circular collisions
	/// </summary>
	public class CircularCollision : GameObject
	{
		/// <summary>
		/// The owner
		/// </summary>
		private DrawableObject mOwner;

		/// <summary>
		/// The circular radius
		/// </summary>
		private float mCircularRadius;

		/// <summary>
		/// The centre of the circle
		/// </summary>
		private Vector2 mCentre;

		/// <summary>
		/// The types to collide with
		/// </summary>
		private Type[] mCollideWith;

		/// <summary>
		/// The collisions checked on this tick
		/// </summary>
		private List<DrawableObject> mCollisionsChecked;

		/// <summary>
		/// Gets the owner of this main hitbox
		/// </summary>
		public DrawableObject Owner
		{
			get
			{
				return this.mOwner;
			}
		}

		/// <summary>
		/// Gets or sets the radius of this circle
		/// </summary>
		public float CircularRadius
		{
			get
			{
				return this.mCircularRadius;
			}
			set
			{
				this.mCircularRadius = value;
			}
		}

		/// <summary>
		/// Gets the absolute centre point of this collider
		/// </summary>
		public Vector2 Centre
		{
			get
			{
				// The centre is the owner position cached at the last update, plus the render
				// offset read at call time.
				return this.mCentre + this.mOwner.RenderComponent.Offset;
			}
		}

		/// <summary>
		/// Gets the owner component
		/// </summary>
		public SalvagerComponent ComponentOwner
		{
			get
			{
				return this.mOwner.ComponentOwner;
			}
		}

		/// <summary>
		/// Create a new instance of a circular collider
		/// </summary>
		/// <param name="owner">The object that owns this collider</param>
		/// <param name="radius">The radius of the collider</param>
		public CircularCollision(DrawableObject owner, float radius)
			: base(owner.ComponentOwner)
		{
			this.mOwner = owner;
			this.mCircularRadius = radius;
		}
		
		/// <summary>
		/// Create a new instance of a circular collider
		/// </summary>
		/// <param name="owner">The object that owns this collider</param>
		public CircularCollision(DrawableObject owner)
			: base(owner.ComponentOwner)
		{
			this.mOwner = owner;
			// The default radius is half the diagonal of the render bounds, so the circle encloses
			// the whole rectangle. For example, bounds of 30x40 give a radius of 25.
			this.mCircularRadius = (float)Math.Sqrt(owner.RenderComponent.GetBounds().Width * owner.RenderComponent.GetBounds().Width + owner.RenderComponent.GetBounds().Height * owner.RenderComponent.GetBounds().Height) * 0.5f;
		}

		/// <summary>
		/// Initialises this collider
		/// </summary>
		protected override void Initialise()
		{
			base.Initialise();
			// A tick maximum of 0 is set for every collider.
			this.TickMax = 0.0f;
			this.mCollideWith = new Type[0];
			this.mCollisionsChecked = new List<DrawableObject>();
		}

		/// <summary>
		/// Updates the collider
		/// </summary>
		/// <param name="delta">The delta time</param>
		protected override void Update(float delta)
		{
			// The checked list is cleared every tick, so each pair is tested at most once per tick
			// from this side.
			this.mCollisionsChecked.Clear();
			this.UnsafeForceUpdate();
		}

		/// <summary>
		/// Check for collisions with another circular collider
		/// </summary>
		/// <param name="other">The circular collider</param>
		public bool IsColliding(CircularCollision other)
		{
			Vector2 position = Vector2.Zero;
			Vector2 normal = Vector2.Zero;

			// A pair is recorded before the type filter is applied, so a second call with the same
			// owner in the same tick returns false whatever the outcome of the first.
			if (this.mCollisionsChecked.Contains(other.mOwner))
			{
				return false;
			}

			this.mCollisionsChecked.Add(other.mOwner);

			//
			// Do we care about this collision?
			//
			bool care = false;

			// An empty collide-with list, which is the state after Initialise, means this collider
			// ignores everything.
			foreach (Type type in this.mCollideWith)
			{
				if (Tools.CheckTypeIsSubClassOf(type, other.Owner.GetType()))
				{
					care = true;
					break;
				}
			}

			if (!care)
			{
				return false;
			}

			if (this.CheckCollision(other, ref position, ref normal))
			{
				//
				// Make sure they don't interpolate
				//
				this.Owner.Position = this.Centre;
				other.Owner.Position = other.Centre;

				this.mOwner.Touch(other.mOwner, position, normal);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Forces an update to this object
		/// </summary>
		public void ForceUpdate()
		{
			try
			{
				this.Lock();
				UnsafeForceUpdate();
			}
			finally
			{
				this.Unlock();
			}
		}

		/// <summary>
		/// Unsafe code for a force update
		/// </summary>
		protected virtual void UnsafeForceUpdate()
		{
			this.mCentre = this.Owner.Position;
		}

		/// <summary>
		/// Runs the circular collision algorithm
		/// </summary>
		/// <param name="other">The other collider</param>
		/// <param name="position">The returned position</param>
		/// <param name="normal">The returned collision normal</param>
		/// <returns>True if a collision was discovered, false if not</returns>
		protected virtual bool CheckCollision(CircularCollision other, ref Vector2 position, ref Vector2 normal)
		{
			float minDistance = other.mCircularRadius + this.mCircularRadius;

			float distanceSquared = Vector2.DistanceSquared(other.Centre, this.Centre);
			// The overlap test compares squared distances to avoid a square root. For example,
			// radii 3 and 4 collide when the squared distance is below 49.
			if (this.Enabled && distanceSquared < minDistance * minDistance)
			{
				Vector2 centreA = this.Centre;
				Vector2 centreB = other.Centre;

				/*
				 * If we are a physics object, we will move
				 * toward our velocity, so we should alter the
				 * initial test point to check for a possible future
				 * collision to prevent fast-moving objects from
				 * overlapping at too great a velocity.
				 */
				if (this.Owner is PhysicsObject)
				{
					// Each centre is moved forward by one frame of velocity. The collision counts
					// only if the projected centres are no farther apart than they are now, so
					// objects that are already separating do not collide.
					centreA += (this.Owner as PhysicsObject).Velocity * (float)Configuration.GameTime.ElapsedGameTime.TotalSeconds;
				}
				if (other.Owner is PhysicsObject)
				{
					centreB += (other.Owner as PhysicsObject).Velocity * (float)Configuration.GameTime.ElapsedGameTime.TotalSeconds;
				}

				if (Vector2.DistanceSquared(centreA, centreB) <= distanceSquared)
				{
					// The normal points from this collider toward the other and is not normalised.
					// The contact position is the midpoint between the two surface points along
					// that direction.
					normal = other.Centre - this.Centre;

					if (normal != Vector2.Zero)
					{
						Vector2 direction = Vector2.Normalize(normal);
						position = ((this.Centre + direction * this.mCircularRadius) + (other.Centre - direction * other.mCircularRadius)) * 0.5f;
					}
					else
					{
						position = Vector2.Zero;
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks if a given position exists within this collider
		/// </summary>
		/// <param name="position">The given position</param>
		public virtual bool ContainsPosition(Vector2 position)
		{
			return Vector2.DistanceSquared(position, this.Centre) <= this.mCircularRadius * this.mCircularRadius;
		}

		/// <summary>
		/// Returns a copy of this collider's collision requirements
		/// </summary>
		public Type[] GetCollidingTypes()
		{
			Type[] array = new Type[this.mCollideWith.Length];
			this.mCollideWith.CopyTo(array, 0);
			return array;
		}
    
		/// <summary>
		/// Renders the wireframe of the object
		/// </summary>
		/// <param name="renderer">The renderer</param>
		public virtual void RenderWireframe(SpriteBatch renderer)
		{
			bool inPlay = false;

			foreach (Camera camera in (this.ComponentOwner as Level).ForEachCamera())
			{
				if (Vector2.DistanceSquared(camera.Target.Position, this.Centre) < Configuration.DefaultViewport.Width * Configuration.DefaultViewport.Width)
				{
					inPlay = true;
					break;
				}
			}

			if (inPlay)
			{
				Rectangle bounds;
				Texture2D texture = TextureManager.GetSpriteData("Blank", out bounds, out bounds);

				DrawManager.DrawCircle(renderer, texture, Color.Yellow, Tools.CalculateWidth(this.mCircularRadius), this.Centre, this.mCircularRadius, (float)Math.PI * 2.0f, 0.0f, true, bounds);
			}
		}

		/// <summary>
		/// Calculates the angular mass of this object
		/// </summary>
		/// <param name="mass">The base mass</param>
		/// <returns>The angular mass</returns>
		public virtual float CalculateAngularMass(float mass)
		{
			return mass;
		}

		/// <summary>
		/// Calculates the transformation matrix
		/// </summary>
		/// <param name="scale">The scale of the object</param>
		/// <param name="rotation">The rotation of the object</param>
		/// <param name="position">The position of the object</param>
		/// <param name="centre">The centre of the object</param>
		/// <returns>The transformation matrix required to calculate matrix-corrected bounding objects</returns>
		public static Matrix GetTransformationMatrix(Vector2 scale, float rotation, Vector2 position, Vector2 centre)
		{
			return Matrix.CreateScale(scale.X, scale.Y, 1.0f) * Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(new Vector3(position + Vector2.Transform(-centre * scale, Matrix.CreateRotationZ(rotation)), 0.0f));
		}

		/// <summary>
		/// Retrieves the edge of this object
		/// </summary>
		/// <param name="vertices">The vertices</param>
		/// <param name="index">The index of the edge</param>
		/// <returns>The edge of an object</returns>
		protected static Vector2 GetEdge(Vector2[] vertices, int index)
		{
			return vertices[(index + 1) % vertices.Length] - vertices[index];
		}

		/// <summary>
		/// Adds a type to the collide with list
		/// </summary>
		/// <param name="type">The type to add</param>
		public void AddTypeToCollideWith(Type type)
		{
			// Only types derived from DrawableObject are accepted. Any other type, and any type
			// already in the list, is ignored without an error.
			if (Tools.CheckTypeIsSubClassOf(typeof(DrawableObject), type))
			{
				foreach (Type check in mCollideWith)
				{
					if (check == type)
					{
						return;
					}
				}

				// The list is replaced by a new array rather than changed in place, so an
				// IsColliding loop that is already running keeps iterating its old array.
				List<Type> collideWith = new List<Type>(mCollideWith);
				collideWith.Add(type);
				mCollideWith = collideWith.ToArray();
			}
		}

		/// <summary>
		/// Removes a type from the collide with list
		/// </summary>
		/// <param name="type">The type to remove</param>
		public void RemoveTypeToCollideWith(Type type)
		{
			bool found = false;

			foreach (Type check in mCollideWith)
			{
				if (check == type)
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				return;
			}

			List<Type> collideWith = new List<Type>(mCollideWith);
			collideWith.Remove(type);
			mCollideWith = collideWith.ToArray();
		}
	}
}
