// A stand-in for XNA 4's Microsoft.Xna.Framework.Storage, written from this game's calls: a
// container is a real folder, and its files are plain files in it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	/// <summary>
	/// One folder of save files, opened by StorageDevice.EndOpenContainer.
	/// </summary>
	public sealed class StorageContainer : IDisposable
	{
		private string mPath;

		internal StorageContainer(string path)
		{
			mPath = path;
		}

		public bool FileExists(string file)
		{
			return File.Exists(Path.Combine(mPath, file));
		}

		/// <summary>
		/// A file may be opened again while an earlier stream on it is still open.
		/// </summary>
		public Stream OpenFile(string file, FileMode fileMode)
		{
			return File.Open(Path.Combine(mPath, file), fileMode, FileAccess.ReadWrite, FileShare.ReadWrite);
		}

		/// <summary>
		/// The streams write straight to disk, so nothing is left to commit; a disposed container
		/// opens nothing more.
		/// </summary>
		public void Dispose()
		{
			mPath = null;
		}
	}
}
