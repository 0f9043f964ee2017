using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using SpaceSalvagerBeta.Components.Services;

namespace SpaceSalvagerBeta.Games
{
	/// <summary>
	/// The desktop game: logs to a file and the console, clears the screen each frame and asks
	/// the store whether this copy is a trial.
	/// </summary>
	public class WindowsGame : SalvagerGame
	{
		/// <summary>
		/// The log file, in the working directory; screenshots are saved beside it.
		/// </summary>
		public const string LogFile = "SpaceSalvager.log";

		private static readonly object mLogLock = new object();

		public WindowsGame()
		{
		}

		protected override void Draw(GameTime gameTime)
		{
			MyServices services = MyServices;
			if (services != null)
				GraphicsDevice.Clear(services.ClearColour);
			base.Draw(gameTime);
		}

		public override void Log(string message)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
			lock (mLogLock)
			{
				Console.WriteLine(line);
				File.AppendAllText(LogFile, line + Environment.NewLine);
			}
		}

		public override bool IsTrialMode()
		{
			return Guide.IsTrialMode;
		}
	}
}
