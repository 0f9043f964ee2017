// A stand-in for the Lidgren.Network library, written from this game's calls: the peer, client,
// server and connection, carried over UDP.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// One end of the network: a UDP socket, a receive thread and a queue of incoming messages.
	/// A packet is one datagram: a NetIncomingMessageType byte, then the message's values. Sends
	/// leave at once and are never retried.
	/// </summary>
	public class NetPeer
	{
		private NetPeerConfiguration mConfiguration;
		private NetPeerStatus mStatus;
		private UdpClient mSocket;
		private ConcurrentQueue<NetIncomingMessage> mMessages;
		private AutoResetEvent mMessageReceivedEvent;
		/// <summary>Every connection, approved or not, by remote address.</summary>
		private Dictionary<IPEndPoint, NetConnection> mConnections;

		public NetPeerConfiguration Configuration { get { return mConfiguration; } }
		public NetPeerStatus Status { get { return mStatus; } }

		/// <summary>
		/// Set when a message is queued, when ReadMessage leaves messages queued, and on Shutdown.
		/// </summary>
		public AutoResetEvent MessageReceivedEvent { get { return mMessageReceivedEvent; } }

		/// <summary>The number of approved connections.</summary>
		public int ConnectionsCount { get { return GetConnected().Count; } }

		public NetPeer(NetPeerConfiguration config)
		{
			mConfiguration = config;
			mMessages = new ConcurrentQueue<NetIncomingMessage>();
			mMessageReceivedEvent = new AutoResetEvent(false);
			mConnections = new Dictionary<IPEndPoint, NetConnection>();
		}

		/// <summary>Binds the configured port on all IPv4 addresses and starts receiving.</summary>
		public void Start()
		{
			mSocket = new UdpClient(new IPEndPoint(IPAddress.Any, mConfiguration.Port));
			mSocket.EnableBroadcast = true;
			mStatus = NetPeerStatus.Running;
			Thread receiver = new Thread(ReceiveLoop);
			receiver.IsBackground = true;
			receiver.Start();
		}

		/// <summary>Tells approved connections they are Disconnected; the reason is not sent.</summary>
		public void Shutdown(string reason)
		{
			foreach (NetConnection connection in GetConnected())
				SendStatus(connection, NetConnectionStatus.Disconnected);
			mStatus = NetPeerStatus.NotRunning;
			mSocket.Close();
			mMessageReceivedEvent.Set();
		}

		/// <summary>Takes the oldest queued message, or null when none is queued.</summary>
		public NetIncomingMessage ReadMessage()
		{
			NetIncomingMessage msg;
			mMessages.TryDequeue(out msg);
			// One signal may stand for several messages, so signal again while any remain.
			if (!mMessages.IsEmpty)
				mMessageReceivedEvent.Set();
			return msg;
		}

		public NetOutgoingMessage CreateMessage()
		{
			return new NetOutgoingMessage();
		}

		/// <summary>Does nothing: SendMessage sends at once.</summary>
		public void FlushSendQueue()
		{
		}

		/// <summary>
		/// Sends a discovery request to the port at the address in SALVAGER_BROADCAST_ADDRESS,
		/// by default 255.255.255.255.
		/// </summary>
		public void DiscoverLocalPeers(int serverPort)
		{
			string address = Environment.GetEnvironmentVariable("SALVAGER_BROADCAST_ADDRESS") ?? "255.255.255.255";
			Send(NetIncomingMessageType.DiscoveryRequest, new byte[0], new IPEndPoint(IPAddress.Parse(address), serverPort));
		}

		public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
		{
			Send(NetIncomingMessageType.DiscoveryResponse, msg.GetData(), recipient);
		}

		public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
		{
			Send(NetIncomingMessageType.Data, msg.GetData(), recipient.RemoteEndPoint);
		}

		public void SendMessage(NetOutgoingMessage msg, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
		{
			byte[] data = msg.GetData();
			foreach (NetConnection recipient in recipients)
				Send(NetIncomingMessageType.Data, data, recipient.RemoteEndPoint);
		}

		/// <summary>Tells the far end its new status, as a StatusChanged message.</summary>
		internal void SendStatus(NetConnection connection, NetConnectionStatus status)
		{
			Send(NetIncomingMessageType.StatusChanged, new byte[] { (byte)status }, connection.RemoteEndPoint);
		}

		internal List<NetConnection> GetConnected()
		{
			lock (mConnections)
				return mConnections.Values.Where(c => c.Status == NetConnectionStatus.Connected).ToList();
		}

		internal void SetStatus(NetConnection connection, NetConnectionStatus status)
		{
			lock (mConnections)
			{
				connection.Status = status;
				if (status == NetConnectionStatus.Disconnected)
					mConnections.Remove(connection.RemoteEndPoint);
			}
		}

		/// <summary>Finds the connection to an address, adding one if asked.</summary>
		internal NetConnection FindConnection(IPEndPoint remoteEndPoint, bool add)
		{
			lock (mConnections)
			{
				NetConnection connection;
				if (!mConnections.TryGetValue(remoteEndPoint, out connection) && add)
				{
					connection = new NetConnection(this, remoteEndPoint);
					mConnections.Add(remoteEndPoint, connection);
				}
				return connection;
			}
		}

		internal void Send(NetIncomingMessageType type, byte[] data, IPEndPoint recipient)
		{
			byte[] packet = new byte[data.Length + 1];
			packet[0] = (byte)type;
			data.CopyTo(packet, 1);
			mSocket.Send(packet, packet.Length, recipient);
		}

		private void ReceiveLoop()
		{
			while (mStatus == NetPeerStatus.Running)
			{
				IPEndPoint sender = null;
				try
				{
					Receive(mSocket.Receive(ref sender), sender);
				}
				catch (Exception)
				{
					// Shutdown closed the socket (the loop then ends), a send was refused, or a
					// malformed packet was dropped.
				}
			}
		}

		/// <summary>
		/// Applies a packet to its connection and queues it if the application is to see it.
		/// </summary>
		private void Receive(byte[] packet, IPEndPoint sender)
		{
			NetIncomingMessageType type = (NetIncomingMessageType)packet[0];
			if (!mConfiguration.IsMessageTypeEnabled(type))
				return;
			NetConnection connection = FindConnection(sender, type == NetIncomingMessageType.ConnectionApproval);
			// Data and status come only from known connections; discovery needs none.
			if (connection == null && type <= NetIncomingMessageType.StatusChanged)
				return;
			if (type == NetIncomingMessageType.StatusChanged)
				SetStatus(connection, (NetConnectionStatus)packet[1]);
			mMessages.Enqueue(new NetIncomingMessage(packet, connection, sender));
			mMessageReceivedEvent.Set();
		}
	}

	/// <summary>A peer that joins servers.</summary>
	public class NetClient : NetPeer
	{
		public NetClient(NetPeerConfiguration config) : base(config) { }

		/// <summary>
		/// Sends the hail as the server's ConnectionApproval message. On approval a StatusChanged
		/// message arrives whose first byte (ReadByte) is NetConnectionStatus.Connected.
		/// </summary>
		public void Connect(IPEndPoint remoteEndPoint, NetOutgoingMessage hailMessage)
		{
			FindConnection(remoteEndPoint, true);
			Send(NetIncomingMessageType.ConnectionApproval, hailMessage.GetData(), remoteEndPoint);
		}

		/// <summary>Sends to the server; dropped when not connected.</summary>
		public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
		{
			SendMessage(msg, GetConnected(), method, 0);
		}
	}

	/// <summary>A peer that clients join.</summary>
	public class NetServer : NetPeer
	{
		public NetServer(NetPeerConfiguration config) : base(config) { }
	}

	/// <summary>The link between this peer and one remote address.</summary>
	public class NetConnection
	{
		private NetPeer mPeer;
		private IPEndPoint mRemoteEndPoint;
		private NetConnectionStatus mStatus;

		internal IPEndPoint RemoteEndPoint { get { return mRemoteEndPoint; } }
		internal NetConnectionStatus Status { get { return mStatus; } set { mStatus = value; } }

		internal NetConnection(NetPeer peer, IPEndPoint remoteEndPoint)
		{
			mPeer = peer;
			mRemoteEndPoint = remoteEndPoint;
		}

		/// <summary>
		/// Counts the connection and tells the remote end it is Connected; this end gets no
		/// StatusChanged message.
		/// </summary>
		public void Approve()
		{
			mPeer.SetStatus(this, NetConnectionStatus.Connected);
			mPeer.SendStatus(this, NetConnectionStatus.Connected);
		}
	}
}
