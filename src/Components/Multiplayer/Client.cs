using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Shots;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Components.Space;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using Lidgren.Network;

namespace SpaceSalvagerBeta.Components.Multiplayer
{
	/// <summary>
	/// Client class for a multiplayer game.
	/// </summary>
	public class Client : Entity
	{
		#region Variables

		/// <summary>
		/// Snapshot of one discovery response; Latency is always 0 here because
		/// TranslateDiscoveryResponse never measures it.
		/// </summary>
		public struct ServerInfo
		{
			private string mName;
			private IPEndPoint mIPEndPoint;
			private int mLatency;
			private int mCurrentPopulation;
			private int mMaxPopulation;

			public string Name { get { return mName; } }
			public IPEndPoint IPEndPoint { get { return mIPEndPoint; } }
			public int Latency { get { return mLatency; } }
			public int CurrentPopulation { get { return mCurrentPopulation; } }
			public int MaxPopulation { get { return mMaxPopulation; } }

			public ServerInfo(string name, IPEndPoint ip_endpoint, int latency, int current_population, int max_population)
			{
				mName = name;
				mIPEndPoint = ip_endpoint;
				mLatency = latency;
				mCurrentPopulation = current_population;
				mMaxPopulation = max_population;
			}
		}

		enum State
		{
			Discovering,
			Connecting,
			Connected
		}

		private State mState;
		List<ServerInfo> mDiscoveredServers;

		#endregion
		#region Properties

		private NetClient NetClient
		{
			get
			{
				return Peer as NetClient;
			}
		}

		/// <summary>
		/// True between ConnectToServer and the server's approval.
		/// </summary>
		public bool Connecting { get { return mState == State.Connecting; } }

		#endregion
		#region Constructors

		public Client(SalvagerGame game, LocalPlayer player) : base(game, player)
		{
			mDiscoveredServers = new List<ServerInfo>();

			AddMessageTranslator(TranslateData, NetIncomingMessageType.Data);
			AddMessageTranslator(TranslateDiscoveryResponse, NetIncomingMessageType.DiscoveryResponse);
			AddMessageTranslator(TranslateStatusChanged, NetIncomingMessageType.StatusChanged);

			NetPeerConfiguration config = new NetPeerConfiguration(Configuration.GameTitle);
			SetPeer(new NetClient(config));

			// Automatically look for servers
			LookForServers();
		}

		#endregion
		#region Functionality

		public override void Update(GameTime gameTime)
		{
			// Flushes queued outgoing messages before this frame's work, so messages queued last
			// frame leave without waiting for the library's own send timer.
			NetClient.FlushSendQueue();

			base.Update(gameTime);

			switch (mState)
			{
				case State.Discovering:
					break;
				case State.Connecting:
					break;
				case State.Connected:
					// Transmit player ship params
					if (Player.State != LocalPlayer.PlayerState.Docked && Player.GetPlayerShip() != null)
					{
						NetOutgoingMessage msg = NetClient.CreateMessage();
						msg.Write("PLAYER_UPDATE");
						Player.GetPlayerShip().GetUpdateNetworkStream(msg);
						NetClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets a list of the discovered servers.
		/// </summary>
		/// <returns>Returns a list of discovered servers.</returns>
		public ServerInfo[] GetDiscoveredServers()
		{
			return mDiscoveredServers.ToArray();
		}

		/// <summary>
		/// Looks for servers on the network.
		/// </summary>
		public void LookForServers()
		{
			mDiscoveredServers.Clear();
			mState = State.Discovering;
			// Discovery responses are dropped by Lidgren unless this message type is enabled, so
			// it must be on before discovery starts.
			NetClient.Configuration.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
			// Broadcasts on the local network to the port in the player's settings; replies arrive
			// later through TranslateDiscoveryResponse.
			NetClient.DiscoverLocalPeers(Player.Player.Port);
		}

		/// <summary>
		/// Connects to a server.
		/// </summary>
		/// <param name="server">The info for the server to connect to.</param>
		/// <returns>Returns true if it attempted a connection.</returns>
		public bool ConnectToServer(ServerInfo server)
		{
			// Find the server
			foreach (ServerInfo info in mDiscoveredServers)
			{
				// Only servers seen during discovery that still have a free slot are joined. The
				// endpoints are compared with ==, so they must be the same IPEndPoint instance,
				// not just equal addresses.
				if (info.IPEndPoint == server.IPEndPoint && info.CurrentPopulation < info.MaxPopulation)
				{
					NetOutgoingMessage msg = NetClient.CreateMessage();
					// The hail message carries a tag then the player's station; the server has to
					// read them in this order.
					msg.Write("TEST_PLAYER");
					msg.Write(Player.Player.Station);

					// Connect only starts the handshake. mState becomes Connecting until
					// TranslateStatusChanged sees the server's approval.
					NetClient.Connect(info.IPEndPoint, msg);
					mState = State.Connecting;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Notifies the server of player change.
		/// </summary>
		/// <param name="player">The player that changed.</param>
		public void NotifyPlayerChange(LocalPlayer player)
		{
			// Send update
			NetOutgoingMessage msg = NetClient.CreateMessage();
			msg.Write("PLAYER_CHANGED");
			// The field order is tag, sector name, dock state, then the ship creation stream. The
			// server reads them in this order.
			msg.Write(player.ComponentOwner.Sector.Name);
			msg.Write(player.State == LocalPlayer.PlayerState.Docked ? "DOCKED" : "IN_SPACE");
			if (player.GetPlayerShip() != null)
				player.GetPlayerShip().GetCreationNetworkStream(msg);
			NetClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);

			// Add shot updates if not docked
			if (player.State != LocalPlayer.PlayerState.Docked)
			{
				// Removed first, so a sector entered again keeps a single handler.
				player.ComponentOwner.ObjectAdded -= SendOwnShot;
				player.ComponentOwner.ObjectAdded += SendOwnShot;
			}
		}

		private void SendOwnShot(object sender, ObjectsChangedEventArgs args)
		{
			Shot shot = args.Object as Shot;
			LaserShot lshot = args.Object as LaserShot;
			// && binds tighter than ||, so each owner check pairs with its own type
			// test.
			if (shot != null && shot.ShipOwner == Player.GetPlayerShip() ||
				lshot != null && lshot.Owner == Player.GetPlayerShip())
			{
				BroadcastAddObject(shot != null ? (GameObject)shot : lshot, (sender as Space.Space).Sector.Name);
			}
		}

		/// <summary>
		/// Requests a population of objects.
		/// </summary>
		/// <param name="type">Type of objects.</param>
		/// <param name="level">Level.</param>
		/// <param name="count">The average density to be generated.</param>
		/// <param name="sector">Sector in which these objects are found.</param>
		public void RequestPopulation(Type type, int level, float count, string sector)
		{
			// Send request
			NetOutgoingMessage msg = NetClient.CreateMessage();
			// The fields go tag, type name, sector, density, level. Count is written as a float
			// before level as an int, and the reader must match.
			msg.Write("POPULATION_REQUEST");
			msg.Write(type.Name);
			msg.Write(sector);
			msg.Write(count);
			msg.Write(level);
			NetClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}


		/// <summary>
		/// Messages that arrive before the client is Connected are dropped without being read.
		/// </summary>
		private void TranslateData(NetIncomingMessage msg)
		{
			if (mState == State.Connected)
			{
				switch (msg.ReadString())
				{
					case "ADD_OBJECT":
						ReceiveAddObject(msg);
						break;
					case "REMOVE_OBJECT":
						ReceiveRemoveObject(msg);
						break;
					case "UPDATE_OBJECT":
						ReceiveObjectUpdate(msg);
						break;
					case "FLUSH_SECTOR":
						FlushSector(msg.ReadString(), msg.ReadInt64());
						break;
					default:
						// An unknown tag throws. The game thread's queue logs the exception, so the
						// message is discarded.
						throw new NotSupportedException();
				}
			}
		}

		private void TranslateStatusChanged(NetIncomingMessage msg)
		{
			if ((NetConnectionStatus)msg.ReadByte() == NetConnectionStatus.Connected)
				mState = State.Connected;
		}

		private void TranslateDiscoveryResponse(NetIncomingMessage msg)
		{
			// Responses that arrive after discovery ends are ignored. Servers are deduplicated by
			// name, so two servers with the same name show up once.
			if (mState == State.Discovering)
			{
				string name = msg.ReadString();
				bool add = true;
				foreach (ServerInfo info in mDiscoveredServers)
				{
					if (info.Name == name)
					{
						add = false;
						break;
					}
				}
				if (add)
				{
					// The two Int32 values are read only when the server is new, so a duplicate
					// response leaves them unread.
					mDiscoveredServers.Add(new ServerInfo(name, msg.SenderEndPoint, 0, msg.ReadInt32(), msg.ReadInt32()));
				}
			}
		}


		private void ReceiveRemoveObject(NetIncomingMessage msg)
		{
			string sector = msg.ReadString();
			long identifier = msg.ReadInt64();
			// A removal for another sector, or an id that isn't tracked, is ignored.
			if (Player.ComponentOwner != null && Player.ComponentOwner.Sector.Name == sector && ObjectTracked(identifier))
			{
				GetTrackedObject(identifier).Destroy();
				RemoveTrackedObject(identifier);
			}
		}

		private void ReceiveAddObject(NetIncomingMessage msg)
		{
			string sector = msg.ReadString();
			// The id and object data are read only when the sector matches; otherwise the rest of
			// the message is left unread.
			if (Player.ComponentOwner != null && Player.ComponentOwner.Sector.Name == sector)
			{
				long identifier = msg.ReadInt64();
				GameObject created = CreateObject(msg, Player.ComponentOwner.Sector.Name);
				AddTrackedObject(created, identifier);
				Player.ComponentOwner.AddGameObject(created);
			}
		}

		private void ReceiveObjectUpdate(NetIncomingMessage msg)
		{
			long id = msg.ReadInt64();
			// This player's own ship moves by its own controls.
			if (ObjectTracked(id) && GetTrackedObject(id) != Player.GetPlayerShip())
			{
				GetTrackedObject(id).TakeUpdateNetworkStream(msg);
			}
		}

		private void BroadcastAddObject(GameObject obj, string sector)
		{
			NetOutgoingMessage msg = NetClient.CreateMessage();
			msg.Write("ADD_OBJECT");
			msg.Write(sector);
			obj.GetCreationNetworkStream(msg);
			NetClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
		}


		private void FlushSector(string sector, long identifier)
		{
			// The player's ship is tracked under the server's id for it, so that its shots name
			// their owner.
			RemoveTrackedObject(identifier);
			AddTrackedObject(Player.GetPlayerShip(), identifier);
			// Every other trackable object in the sector goes, copies kept from earlier too: the
			// server sends all of its own next. The player's own shots, untracked, stay.
			SpaceShip own = Player.GetPlayerShip();
			foreach (GameObject obj in Game.GetSpace(sector).FindObjectByType(typeof(GameObject)))
			{
				Shot shot = obj as Shot;
				LaserShot lshot = obj as LaserShot;
				if (IsOfTrackableType(obj) && obj != own && (shot == null || shot.ShipOwner != own) && (lshot == null || lshot.Owner != own))
				{
					obj.Destroy();
					RemoveTrackedObject(obj);
				}
			}
		}
		#endregion
	}
}
