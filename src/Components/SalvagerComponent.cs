using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Components
{
	/// <summary>
	/// Represents a component for the Space Salvager game.
	/// A component allows related objects to perform together, but in a different
	/// 'world' to the entire game.
	/// Essentially, you could render independent menu systems and a game together,
	/// but they will not interfere with one another
	/// </summary>
	public abstract class SalvagerComponent : DrawableGameComponent
	{
		public delegate void GameObjectUpdater(GameObject obj);

		/// <summary>
		/// The maximum amount of threads we want to use
		/// for the XBox.
		/// </summary>
		private const int XBoxMaxThreads = 1;

		/// <summary>
		/// List of objects in the game world
		/// </summary>
		private List<GameObject> mObjects;

		/// <summary>
		/// The game objects as an array.
		/// </summary>
		private GameObject[] mObjectArray;

		/// <summary>
		/// The lock for mObjects
		/// </summary>
		private ThreadLock mObjectsLock;

		/// <summary>
		/// Handler for when an item is to be added to the game
		/// </summary>
		private EventHandler<ObjectsChangedEventArgs> mObjectAdded;
		/// <summary>
		/// Handler for when an item is to be removed from the game
		/// </summary>
		private EventHandler<ObjectsChangedEventArgs> mObjectRemoved;

		/// <summary>
		/// The sprite batch used to draw items to the screen
		/// </summary>
		private SpriteBatch mSpriteBatch;
		/// <summary>
		/// Handler for when an item is to be added to the game
		/// </summary>
		public EventHandler<ObjectsChangedEventArgs> ObjectAdded { get { return mObjectAdded; } set { mObjectAdded = value; } }

		/// <summary>
		/// Raised once this component has been disposed, as XNA's GameComponent did.
		/// </summary>
		public event EventHandler<EventArgs> Disposed;
		/// <summary>
		/// Handler for when an item is to be removed from the game
		/// </summary>
		public EventHandler<ObjectsChangedEventArgs> ObjectRemoved { get { return mObjectRemoved; } set { mObjectRemoved = value; } }
		/// <summary>
		/// Gets the sprite batch used to draw the items
		/// </summary>
		protected SpriteBatch SpriteBatch
		{
			get
			{
				return this.mSpriteBatch;
			}
		}
		/// <summary>
		/// Gets the game this component
		/// belongs to
		/// </summary>
		public SalvagerGame Game
		{
			get
			{
				return (SalvagerGame)base.Game;
			}
		}

		/// <summary>
		/// Event args for an objects changed event
		/// </summary>
		public class ObjectsChangedEventArgs : EventArgs
		{
			private GameObject mObject;

			/// <summary>
			/// The object added or removed
			/// </summary>
			public GameObject Object
			{
				get
				{
					return this.mObject;
				}
			}

			/// <summary>
			/// Creates a new instance of ObjectsChangedEventArgs
			/// </summary>
			/// <param name="obj">The object added or removed</param>
			public ObjectsChangedEventArgs(GameObject obj)
			{
				this.mObject = obj;
			}
		}

		/// <summary>
		/// Creates a new instance of a <see cref="SalvagerComponent"/>
		/// </summary>
		/// <param name="game">The game this component belongs to</param>
		public SalvagerComponent(SalvagerGame game)
			: base(game)
		{
			// Objects are held twice: the sorted list is the master copy, and the array is a
			// snapshot of it that readers and parallel updates iterate. The array starts empty, so
			// nothing ticks or renders until the first add or remove.
			this.mObjects = new List<GameObject>();
			this.mObjectArray = new GameObject[0];
			this.mObjectsLock = new ThreadLock();
			this.mObjectsLock.Initialise(mObjects);

			this.mSpriteBatch = new SpriteBatch(this.Game.GraphicsDevice);

			// Both events share one handler that rebuilds the snapshot. Replacing ObjectAdded or
			// ObjectRemoved drops that rebuild, and later changes to the list will never reach
			// ticking or drawing.
			EventHandler<ObjectsChangedEventArgs> objChanged =
				(object sender, ObjectsChangedEventArgs args) =>
				{
					try
					{
						this.mObjectsLock.Lock();
						this.mObjectArray = this.mObjects.ToArray();
					}
					catch (Exception ex)
					{
						this.Game.Log(ex.ToString());
					}
					finally
					{
						this.mObjectsLock.Unlock();
					}
				};

			this.ObjectAdded = objChanged;
			this.ObjectRemoved = objChanged;
		}

		/// <summary>
		/// Update the component logic
		/// </summary>
		/// <param name="gameTime">The game time elapsed</param>
		public override void Update(GameTime gameTime)
		{
			// The delta is read once, so every object ticked in parallel during this frame gets
			// the same step.
			float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
			base.Update(gameTime);

			// Ticks run across threads in no set order, so depth ordering does not apply here.
			// Tick code must not assume another object has or has not been ticked this frame.
			ExecuteObjectsInParallel(typeof(GameObject), (GameObject obj) =>
			{
				obj.Tick(delta);
			});
		}

		/// <summary>
		/// Disposes of this component and all objects contained
		/// within it
		/// </summary>
		/// <param name="disposing">Whether or not we're disposing</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The null check guards against a Dispose that runs after a constructor failed before
			// the list was created.
			if (disposing && this.mObjects != null)
			{
				this.mObjects.Clear();
				this.mObjectArray = new GameObject[0];
			}
			if (disposing && Disposed != null)
				Disposed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Add a given game object to the world
		/// </summary>
		/// <param name="obj">The game object to be added</param>
		/// <returns>Whether or not the game object was added</returns>
		public virtual bool AddGameObject(GameObject obj)
		{
			// A duplicate returns false before taking the lock. The check and the insert are
			// separate locked steps, so two threads adding the same object at once can both pass
			// the check.
			if (this.ContainsObject(obj))
			{
				return false;
			}

			try
			{
				this.mObjectsLock.Lock();

				float depth = obj.GetDepth();

				// Insertion keeps the list sorted by ascending depth. A new object goes before the
				// first deeper one, so an object at an equal depth lands after the existing ones.
				// For example, adding depth 0.5 to depths [0.2, 0.5, 0.9] gives [0.2, 0.5,
				// 0.5(new), 0.9].
				for (int i = 0, max = mObjects.Count; i < max; i++)
				{
					if (this.mObjects[i].GetDepth() > depth)
					{
						this.mObjects.Insert(i, obj);
						return true;
					}
				}

				this.mObjects.Add(obj);
				return true;
			}
			catch (Exception e)
			{
				this.Game.Log(e.ToString());
				return false;
			}
			finally
			{
				// The finally block also runs after a failed insert. The owner is still set and
				// the added event still fires, which rebuilds the snapshot from whatever the list
				// holds.
				this.mObjectsLock.Unlock();

				// Ownership is assigned after the lock is released, so the event handler's own
				// locking cannot clash with this method's lock.
				obj.ComponentOwner = this;

				if (this.mObjectAdded != null)
				{
					this.mObjectAdded(this, new ObjectsChangedEventArgs(obj));
				}
			}
		}

		/// <summary>
		/// Remove a given game object from the world
		/// </summary>
		/// <param name="obj">The game object to be removed</param>
		/// <returns>Whether or not the game object was removed</returns>
		public virtual bool RemoveGameObject(GameObject obj)
		{
			try
			{
				this.mObjectsLock.Lock();
				// RemoveAll compares by reference and removes every copy. Removing an object that
				// is not present returns false, but the removed event still fires.
				return this.mObjects.RemoveAll((GameObject compare) =>
				{
					return obj == compare;
				}) > 0;
			}
			catch (Exception e)
			{
				this.Game.Log(e.ToString());
				return false;
			}
			finally
			{
				this.mObjectsLock.Unlock();

				if (this.mObjectRemoved != null)
				{
					this.mObjectRemoved(this, new ObjectsChangedEventArgs(obj));
				}
			}
		}

		/// <summary>
		/// Check whether or not a given game object
		/// exists within this component
		/// </summary>
		/// <param name="obj">The game object</param>
		/// <returns>True if the game object exists, false if not</returns>
		public bool ContainsObject(GameObject obj)
		{
			try
			{
				this.mObjectsLock.Lock();
				return mObjects.Contains(obj);
			}
			catch (Exception e)
			{
				this.Game.Log(e.ToString());
				return false;
			}
			finally
			{
				this.mObjectsLock.Unlock();
			}
		}

		/// <summary>
		/// Returns all game objects of a given type
		/// </summary>
		/// <param name="type">The type to search for</param>
		/// <returns>All game objects of a given type</returns>
		public IEnumerable<GameObject> FindObjectByType(Type type)
		{
			// This iterates a snapshot, so objects added or removed while the enumeration is
			// running do not affect it.
			foreach (GameObject obj in this.GetObjectsAsArray())
			{
				if (Tools.CheckTypeIsSubClassOf(type, obj.GetType()))
				{
					yield return obj;
				}
			}
		}

		/// <summary>
		/// Invokes an update routine to perform in parallel (if possible) to object updates
		/// </summary>
		/// <param name="type">The type to search for</param>
		/// <param name="updater">The logic of your update routine</param>
		public void ExecuteObjectsInParallel(Type type, GameObjectUpdater updater)
		{
			GameObject[] objects = this.GetObjectsAsArray();

			// Parallel.For returns only after every index is done. An empty snapshot does nothing.
			// MonoGame, unlike XNA, makes the graphics resources that a tick asks for (the lights
			// of a new ship or sector) on the game thread alone, so that thread makes them until
			// the ticks are done.
			Task ticks = Task.Run(() => Parallel.For(0, objects.Length, (i) =>
			{
				if (Tools.CheckTypeIsSubClassOf(type, objects[i].GetType()))
				{
					updater(objects[i]);
				}
			}));
			while (Task.WaitAny(new[] { ticks }, 1) < 0)
				this.Game.RunWorkersGraphics();
			ticks.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Get the objects within this component as an array
		/// </summary>
		protected GameObject[] GetObjectsAsArray()
		{
			try
			{
				this.mObjectsLock.Lock();
				// The array is only ever replaced, never modified in place, so a caller can keep
				// iterating the returned reference after the lock is released.
				return this.mObjectArray;
			}
			catch (Exception e)
			{
				this.Game.Log(e.ToString());
				return new GameObject[0];
			}
			finally
			{
				this.mObjectsLock.Unlock();
			}
		}
	}
}
