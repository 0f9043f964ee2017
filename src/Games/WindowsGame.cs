using System;
using System.IO;
using System.Reflection;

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

		/// <summary>
		/// MonoGame shuts SDL down when a game is disposed, and the next game in the same process
		/// (the crash screen that Program.Main opens) then crashes inside the OpenGL driver. SDL's
		/// shutdown is skipped instead; the process ends after the last game anyway.
		/// </summary>
		static WindowsGame()
		{
			FieldInfo quit = typeof(Game).Assembly.GetType("Sdl").GetField("Quit", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			quit.SetValue(null, Delegate.CreateDelegate(quit.FieldType, typeof(WindowsGame).GetMethod(nameof(KeepSdlRunning), BindingFlags.Static | BindingFlags.NonPublic)));
		}

		/// <summary>
		/// MonoGame, unlike XNA, has a worker that makes a graphics resource wait until the game
		/// thread makes it, which the game loop does each frame; this runs that work outside the loop.
		/// </summary>
		private static readonly Action mRunGraphicsWork = (Action)Delegate.CreateDelegate(typeof(Action),
			typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic));

		private static void KeepSdlRunning()
		{
			// Stands in for SDL_Quit: SDL stays initialised for the next game.
		}

		public WindowsGame()
		{
			// The game lays itself out on Configuration's 1280x720 default viewport.
			GraphicsDeviceManager.PreferredBackBufferWidth = 1280;
			GraphicsDeviceManager.PreferredBackBufferHeight = 720;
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

		public override void RunWorkersGraphics()
		{
			mRunGraphicsWork();
		}

		public override bool IsTrialMode()
		{
			return Guide.IsTrialMode;
		}
	}
}
