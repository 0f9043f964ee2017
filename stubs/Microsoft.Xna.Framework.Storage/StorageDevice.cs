// A stand-in for XNA 4's Microsoft.Xna.Framework.Storage, written from this game's calls: one
// device, a folder in the user's data folder (or the folder SALVAGER_SAVE_DIR names), with a real
// folder per container.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>
	/// The place saves are kept. Each Begin call does its work on a worker thread and then calls
	/// back with the same IAsyncResult, as XNA's did; each End call waits for its Begin call.
	/// </summary>
	public sealed class StorageDevice
	{
		private string mPath;

		private StorageDevice(string path)
		{
			mPath = path;
		}

		/// <summary>
		/// A folder on the local disk cannot be unplugged like a memory unit.
		/// </summary>
		public bool IsConnected { get { return true; } }

		/// <summary>
		/// No selector is shown: every player gets the one device.
		/// </summary>
		public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return Begin(callback, state, s => new StorageDevice(GetRootPath()));
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return ((Task<StorageDevice>)result).GetAwaiter().GetResult();
		}

		/// <summary>
		/// The container is the folder of that name, made if it is missing.
		/// </summary>
		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			return Begin(callback, state, s => new StorageContainer(Directory.CreateDirectory(Path.Combine(mPath, displayName)).FullName));
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return ((Task<StorageContainer>)result).GetAwaiter().GetResult();
		}

		private static Task<T> Begin<T>(AsyncCallback callback, object state, Func<object, T> work)
		{
			Task<T> task = Task.Factory.StartNew(work, state, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
			if (callback != null)
				task.ContinueWith(t => callback(t), TaskScheduler.Default);
			return task;
		}

		/// <summary>
		/// SALVAGER_SAVE_DIR, when set, replaces the user's folder (tests point it at a temporary
		/// folder). Otherwise the game's folder is named after the program, as XNA named it after
		/// the game's title.
		/// </summary>
		private static string GetRootPath()
		{
			string path = Environment.GetEnvironmentVariable("SALVAGER_SAVE_DIR");
			if (string.IsNullOrEmpty(path))
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetEntryAssembly().GetName().Name);
			return path;
		}
	}
}
