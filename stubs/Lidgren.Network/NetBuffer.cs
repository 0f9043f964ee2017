// A stand-in for the Lidgren.Network library, written from this game's calls: the message buffer
// and the incoming and outgoing messages built on it.
using System;
using System.IO;
using System.Net;

namespace Lidgren.Network
{
	/// <summary>
	/// Values written one after another and read back in the same order. Numbers are
	/// little-endian; a string is UTF-8 after its 7-bit encoded byte length. Reading past the end
	/// throws EndOfStreamException.
	/// </summary>
	public class NetBuffer
	{
		private MemoryStream mStream;
		private BinaryWriter mWriter;
		private BinaryReader mReader;

		internal NetBuffer(byte[] data, int offset)
		{
			mStream = new MemoryStream();
			mStream.Write(data, offset, data.Length - offset);
			mStream.Position = 0;
			mWriter = new BinaryWriter(mStream);
			mReader = new BinaryReader(mStream);
		}

		/// <summary>Gets every byte written so far.</summary>
		internal byte[] GetData()
		{
			return mStream.ToArray();
		}

		public void Write(string value) { mWriter.Write(value); }
		public void Write(float value) { mWriter.Write(value); }
		public void Write(int value) { mWriter.Write(value); }
		public void Write(long value) { mWriter.Write(value); }
		public void Write(uint value) { mWriter.Write(value); }

		public string ReadString() { return mReader.ReadString(); }
		public float ReadFloat() { return mReader.ReadSingle(); }
		public int ReadInt32() { return mReader.ReadInt32(); }
		public long ReadInt64() { return mReader.ReadInt64(); }
		public uint ReadUInt32() { return mReader.ReadUInt32(); }

		/// <summary>Reads a byte, e.g. the NetConnectionStatus that opens a StatusChanged message.</summary>
		public byte ReadByte() { return mReader.ReadByte(); }

		/// <summary>Reads the next string without moving past it.</summary>
		public string PeekString()
		{
			long position = mStream.Position;
			string value = mReader.ReadString();
			mStream.Position = position;
			return value;
		}
	}

	/// <summary>A message to send, made by NetPeer.CreateMessage.</summary>
	public class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage() : base(new byte[0], 0) { }

		/// <summary>Writes the local time in seconds as a float, at either precision.</summary>
		public void WriteTime(bool highPrecision)
		{
			Write(Environment.TickCount64 / 1000f);
		}
	}

	/// <summary>A message from NetPeer.ReadMessage: the values of one received packet.</summary>
	public class NetIncomingMessage : NetBuffer
	{
		private NetIncomingMessageType mMessageType;
		private NetConnection mSenderConnection;
		private IPEndPoint mSenderEndPoint;

		public NetIncomingMessageType MessageType { get { return mMessageType; } }
		/// <summary>The connection to the sender, or null when there is none.</summary>
		public NetConnection SenderConnection { get { return mSenderConnection; } }
		public IPEndPoint SenderEndPoint { get { return mSenderEndPoint; } }

		/// <summary>Takes the values of a packet, after its message-type byte.</summary>
		internal NetIncomingMessage(byte[] packet, NetConnection connection, IPEndPoint sender) : base(packet, 1)
		{
			mMessageType = (NetIncomingMessageType)packet[0];
			mSenderConnection = connection;
			mSenderEndPoint = sender;
		}
	}
}
