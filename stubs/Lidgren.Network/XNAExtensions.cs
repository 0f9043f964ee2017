// A stand-in for the Lidgren.Network library's XNA extensions, written from this game's calls.
using Microsoft.Xna.Framework;

namespace Lidgren.Network.Xna
{
	/// <summary>
	/// Vector2 values in a NetBuffer, as X then Y.
	/// </summary>
	public static class XNAExtensions
	{
		public static void Write(this NetBuffer buffer, Vector2 value)
		{
			buffer.Write(value.X);
			buffer.Write(value.Y);
		}

		public static Vector2 ReadVector2(this NetBuffer buffer)
		{
			float x = buffer.ReadFloat();
			return new Vector2(x, buffer.ReadFloat());
		}
	}
}
