// A stand-in for the Lidgren.Network library, written from this game's calls: the peer settings
// and the enumerations.
using System;

namespace Lidgren.Network
{
	/// <summary>Settings of a NetPeer; message types may be enabled after it starts.</summary>
	public class NetPeerConfiguration
	{
		private string mAppIdentifier;
		private int mPort;
		private int mMaximumConnections;
		private bool mEnableUPnP;
		private bool[] mEnabledTypes;

		public string AppIdentifier { get { return mAppIdentifier; } }

		/// <summary>The UDP port to bind; 0 (the default) takes any free port.</summary>
		public int Port { get { return mPort; } set { mPort = value; } }

		/// <summary>Defaults to 32. Only reported; requests beyond it are not refused.</summary>
		public int MaximumConnections { get { return mMaximumConnections; } set { mMaximumConnections = value; } }

		/// <summary>Kept for the callers; no port forwarding is requested.</summary>
		public bool EnableUPnP { get { return mEnableUPnP; } set { mEnableUPnP = value; } }

		public NetPeerConfiguration(string appIdentifier)
		{
			mAppIdentifier = appIdentifier;
			mMaximumConnections = 32;
			mEnabledTypes = new bool[Enum.GetValues<NetIncomingMessageType>().Length];
			mEnabledTypes[(int)NetIncomingMessageType.Data] = true;
			mEnabledTypes[(int)NetIncomingMessageType.StatusChanged] = true;
		}

		/// <summary>
		/// Delivers messages of this type to the application. Data and StatusChanged always are;
		/// connection requests go unanswered without ConnectionApproval.
		/// </summary>
		public void EnableMessageType(NetIncomingMessageType type)
		{
			mEnabledTypes[(int)type] = true;
		}

		internal bool IsMessageTypeEnabled(NetIncomingMessageType type)
		{
			return mEnabledTypes[(int)type];
		}
	}

	/// <summary>
	/// The kind of an incoming message and the first byte of every packet. Data, ConnectionApproval
	/// and StatusChanged come over a connection; the two discovery types need none.
	/// </summary>
	public enum NetIncomingMessageType
	{
		Data,
		ConnectionApproval,
		StatusChanged,
		DiscoveryRequest,
		DiscoveryResponse
	}

	/// <summary>Kept for the callers: every message is one UDP datagram, never resent.</summary>
	public enum NetDeliveryMethod
	{
		ReliableUnordered,
		ReliableOrdered
	}

	public enum NetPeerStatus
	{
		NotRunning,
		Running
	}

	/// <summary>A NetConnection is None until approved, then Connected, then Disconnected.</summary>
	public enum NetConnectionStatus : byte
	{
		None,
		Connected,
		Disconnected
	}
}
