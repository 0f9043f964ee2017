// COMPILE-ONLY SKELETON (temporary). Replaced by stubs/Microsoft.Xna.Framework.Storage and stubs/Microsoft.Xna.Framework.GamerServices.
using System; using System.IO;
namespace Microsoft.Xna.Framework.GamerServices
{
	public class Gamer { }
	public class SignedInGamer : Gamer { public PlayerIndex PlayerIndex { get; set; } }
	public class SignedInEventArgs : EventArgs { public SignedInGamer Gamer { get; set; } }
	public static class Guide { public static bool IsVisible { get { return false; } } public static bool IsTrialMode { get { return true; } } }
}
namespace Microsoft.Xna.Framework.Storage
{
	public class StorageDevice
	{
		public bool IsConnected { get { return true; } }
		public static IAsyncResult BeginShowSelector(PlayerIndex p, AsyncCallback c, object s) { return null; }
		public static StorageDevice EndShowSelector(IAsyncResult r) { return null; }
		public IAsyncResult BeginOpenContainer(string n, AsyncCallback c, object s) { return null; }
		public StorageContainer EndOpenContainer(IAsyncResult r) { return null; }
	}
	public class StorageContainer : IDisposable
	{
		public bool FileExists(string f) { return false; }
		public Stream OpenFile(string f, FileMode m) { return null; }
		public void Dispose() { }
	}
}
