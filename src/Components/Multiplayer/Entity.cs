using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lidgren.Network;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Shots;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Components.Multiplayer
{
	/// <summary>
	/// Base class for a network participant in a multiplayer game.
	/// </summary>
	public abstract class Entity : SalvagerComponent
	{
		#region Variables

		/// <summary>
		/// Handler for one incoming message. Several handlers for the same type are combined into a
		/// multicast delegate.
		/// </summary>
		protected delegate void MessageTranslator(NetIncomingMessage msg);

		private LocalPlayer mPlayer;
		private NetPeer mPeer;
		private Type[] mTrackableTypes;
		private Dictionary<NetIncomingMessageType, MessageTranslator> mMessageTranslators;
		/// <summary>
		/// Pairs of a local object and its network id, searched linearly. Duplicate ids aren't
		/// rejected; lookups return the first match.
		/// </summary>
		private List<Tuple<GameObject, long>> mTrackedObjects;

		#endregion
		#region Properties

		public LocalPlayer Player
		{
			get
			{
				return mPlayer;
			}
		}

		public NetPeer Peer
		{
			get
			{
				return mPeer;
			}
		}

		#endregion
		#region Constructors

		public Entity(SalvagerGame game, LocalPlayer player) : base(game)
		{
			mPlayer = player;
			mMessageTranslators = new Dictionary<NetIncomingMessageType, MessageTranslator>();
			mTrackedObjects = new List<Tuple<GameObject, long>>();
			// Instances of these types or their subclasses are the ones mirrored across the
			// network. FlushSector destroys untracked ones.
			mTrackableTypes = new Type[]
			{
				typeof(Shot),
				typeof(LaserShot),
				typeof(SpaceShip),
				typeof(Resource),
				typeof(Loot),
				typeof(Beacon)
			};
		}

		#endregion
		#region Functionality

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && mPeer != null)
			{
				try
				{
					// Shutdown stops the peer, which lets MessagePump end its loop; failures are
					// logged, not thrown.
					mPeer.Shutdown("Exit");
				}
				catch (Exception e)
				{
					Game.Log(e.ToString());
				}
			}
		}

		/// <summary>
		/// Runs on a background task started by SetPeer. Translators change sectors and their
		/// objects, so each runs on the game thread, in the order the messages came; a
		/// translator's exception is logged there.
		/// </summary>
		private void MessagePump()
		{
			while (mPeer.Status != NetPeerStatus.NotRunning)
			{
				// Blocks until Lidgren signals a message. One signal can stand for several
				// messages, so every queued one is read before waiting again.
				mPeer.MessageReceivedEvent.WaitOne();
				for (NetIncomingMessage read = mPeer.ReadMessage(); read != null; read = mPeer.ReadMessage())
				{
					// A copy per message: the queued translator reads it after the loop moves on.
					NetIncomingMessage msg = read;
					if (mMessageTranslators.ContainsKey(msg.MessageType))
					{
						try
						{
							Game.SalvagerServices.QueueUIThread(this, delegate { mMessageTranslators[msg.MessageType](msg); });
						}
						catch (Exception e)
						{
							Game.Log(e.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a game object from its network creation stream.
		/// </summary>
		/// <param name="msg">The message holding the object.</param>
		/// <param name="sector">Sector in which the object is created.</param>
		/// <returns>Returns the created object.</returns>
		protected GameObject CreateObject(NetIncomingMessage msg, string sector)
		{
			Space.Space space = Game.GetSpace(sector);
			// The type tag comes first in the creation stream. Every type except SpaceShip needs
			// the sector to be a Level, or the cast throws.
			switch (msg.ReadString())
			{
				case "Shot":
					return new Shot((Level)space, msg);
				case "LaserShot":
					return new LaserShot((Level)space, msg);
				case "SpaceShip":
					return new SpaceShip(space, msg);
				case "Asteroid":
					return new Asteroid((Level)space, msg);
				case "Salvage":
					return new Salvage((Level)space, msg);
				case "Loot":
					return new Loot((Level)space, msg);
				case "Beacon":
					return new Beacon((Level)space, msg);
				default:
					throw new NotSupportedException();
			}
		}

		protected MessageTranslator GetMessageTranslator(NetIncomingMessageType type)
		{
			if (mMessageTranslators.ContainsKey(type))
				return mMessageTranslators[type];
			return null;
		}

		protected bool IsOfTrackableType(Type type)
		{
			foreach (Type trackable in mTrackableTypes)
			{
				// A type counts as trackable when Tools.CheckTypeIsSubClassOf matches it against
				// any listed type.
				if (Tools.CheckTypeIsSubClassOf(trackable, type))
					return true;
			}
			return false;
		}

		protected bool IsOfTrackableType(GameObject obj)
		{
			return IsOfTrackableType(obj.GetType());
		}

		public GameObject GetTrackedObject(long identifier)
		{
			foreach (Tuple<GameObject, long> entry in mTrackedObjects)
			{
				if (entry.Item2 == identifier)
					return entry.Item1;
			}
			return null;
		}

		public long? GetTrackedObject(GameObject obj)
		{
			foreach (Tuple<GameObject, long> entry in mTrackedObjects)
			{
				if (entry.Item1 == obj)
					return entry.Item2;
			}
			return null;
		}

		public bool ObjectTracked(GameObject obj)
		{
			foreach (Tuple<GameObject, long> entry in mTrackedObjects)
			{
				if (entry.Item1 == obj)
					return true;
			}
			return false;
		}

		public bool ObjectTracked(long identifier)
		{
			foreach (Tuple<GameObject, long> entry in mTrackedObjects)
			{
				if (entry.Item2 == identifier)
					return true;
			}
			return false;
		}

		protected void AddMessageTranslator(MessageTranslator trans, NetIncomingMessageType type)
		{
			if (mMessageTranslators.ContainsKey(type))
			{
				// Adding a second translator for a type chains the two, so both run for each
				// message.
				mMessageTranslators[type] += trans;
				return;
			}
			mMessageTranslators.Add(type, trans);
		}

		protected void SetPeer(NetPeer peer)
		{
			// A peer can be set only once. Starting it here also starts the single pump task that
			// reads it.
			if (mPeer == null)
			{
				mPeer = peer;
				mPeer.Start();
				Task pump = new Task(MessagePump);
				pump.Start();
				return;
			}
			throw new Exception("Cannot set peer twice!");
		}

		protected void AddTrackedObject(GameObject obj, long identifier)
		{
			mTrackedObjects.Add(new Tuple<GameObject, long>(obj, identifier));
		}

		protected void RemoveTrackedObject(GameObject obj)
		{
			for (int i = 0; i < mTrackedObjects.Count; i++)
			{
				if (mTrackedObjects[i].Item1 == obj)
				{
					mTrackedObjects.RemoveAt(i);
					return;
				}
			}
		}

		protected void RemoveTrackedObject(long identifier)
		{
			for (int i = 0; i < mTrackedObjects.Count; i++)
			{
				if (mTrackedObjects[i].Item2 == identifier)
				{
					mTrackedObjects.RemoveAt(i);
					return;
				}
			}
		}

		#endregion
	}
}
