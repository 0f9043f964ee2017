using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using SpaceSalvagerBeta.Games;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Menus.StationMenu;
using SpaceSalvagerBeta.Objects.OrbitalObjects;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// Runs a real WindowsGame (under Xvfb where there is no display) on a thread of its own, as
	/// Program.Main would, and lets a test run code on that thread between frames, wait for a
	/// condition and press keys through SDL's own event queue, which the game reads as a player's
	/// keyboard. One game at a time: tests do not run in parallel.
	/// </summary>
	public sealed class GameHost : IDisposable
	{
		private readonly ConcurrentQueue<Action> mActions = new ConcurrentQueue<Action>();
		private Exception mFailure;
		private volatile bool mRunning = true;

		public WindowsGame Game { get; private set; }

		public static LocalPlayer Player(WindowsGame game) => game.MyServices.Players[0];

		/// <summary>
		/// The station of the player's sector: its first interactable that is not a gate.
		/// </summary>
		public static Interactable Station(WindowsGame game) => Player(game).ComponentOwner.FindObjectByType(typeof(Interactable)).Cast<Interactable>().First(i => !(i is JumpGate));

		/// <summary>
		/// The HUD's floating and big messages now on screen.
		/// </summary>
		public static string[] Messages(WindowsGame game) => Player(game).GetHUD().FindObjectByType(typeof(FadingMessage)).Cast<FadingMessage>().Select(m => m.RenderComponent.RenderText).ToArray();

		/// <summary>
		/// Launches the first ship as the Hangar Bay's Launch does: undocks, then closes the station
		/// menu.
		/// </summary>
		public static void Launch(WindowsGame game)
		{
			StationMenu menu = Player(game).GetStationMenu();
			Xunit.Assert.True(Player(game).Undock(Player(game).Player.GetShips()[0]));
			game.Components.Remove(menu);
			menu.Dispose();
		}

		/// <summary>
		/// The folder the game runs in (beside its Content) and where it keeps its saves.
		/// </summary>
		public static string SaveFolder { get; } = Path.Combine(Path.GetTempPath(), "salvager-tests-" + Environment.ProcessId);

		/// <summary>
		/// MonoGame and OpenGL belong to the thread that first made a game, so every game of the
		/// test run is made and run on this one thread, one after another.
		/// </summary>
		private static readonly System.Collections.Concurrent.BlockingCollection<Action> mGameThreadWork = StartGameThread();

		private static System.Collections.Concurrent.BlockingCollection<Action> StartGameThread()
		{
			System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();
			Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
			thread.IsBackground = true;
			thread.Start();
			return work;
		}

		/// <summary>
		/// Runs the action on the game thread and returns once it has started.
		/// </summary>
		public static ManualResetEventSlim RunOnGameThread(Action action)
		{
			ManualResetEventSlim finished = new ManualResetEventSlim();
			mGameThreadWork.Add(() =>
			{
				try { action(); }
				finally
				{
					// Disposing a game shuts MonoGame's sound down for good; the next game of the
					// test run starts it again.
					System.Reflection.FieldInfo sound = typeof(Microsoft.Xna.Framework.Audio.SoundEffect).GetField("_systemState", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
					sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
					finished.Set();
				}
			});
			return finished;
		}

		private readonly ManualResetEventSlim mFinished;

		private GameHost()
		{
			ManualResetEventSlim started = new ManualResetEventSlim();
			mFinished = RunOnGameThread(() =>
			{
				try
				{
					Game = new WindowsGame();
					Game.Components.Add(new Driver(Game, this));
					started.Set();
					Game.Run();
				}
				catch (Exception e)
				{
					mFailure = e;
					started.Set();
				}
				finally
				{
					mRunning = false;
					Game?.Dispose();
				}
			});
			started.Wait();
			if (mFailure != null)
				throw new Exception("The game failed to start", mFailure);
		}

		/// <summary>
		/// Starts a game and waits until it has loaded, then skips the loading screen.
		/// </summary>
		public static GameHost StartAndSkip()
		{
			GameHost host = Start();
			host.WaitFor(game => game.MyServices != null, what: "loading to finish");
			host.Frames(5);
			host.Press(Keys.Enter);
			host.WaitFor(game => game.MyServices.ServicesState == SpaceSalvagerBeta.Components.Services.MyServices.State.Ended, what: "the skip");
			return host;
		}

		/// <summary>
		/// Starts a game, skips the loading screen and joins with a key; the new profile arrives
		/// in space in its first ship, with the tutorial. Waits until the player is there.
		/// </summary>
		public static GameHost StartInSpace()
		{
			GameHost host = StartAndSkip();
			host.Press(Keys.Space);
			host.WaitFor(game => game.MyServices.Players.Count == 1 && game.MyServices.Players[0].State == SpaceSalvagerBeta.Objects.LocalPlayer.PlayerState.InSpace, what: "the player in space");
			return host;
		}

		public static GameHost Start()
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Environment.SetEnvironmentVariable("SALVAGER_SAVE_DIR", SaveFolder);
			return new GameHost();
		}

		/// <summary>
		/// Runs the action on the game thread at the next update and waits for it.
		/// </summary>
		public T Get<T>(Func<WindowsGame, T> function, double seconds = 30)
		{
			T result = default(T);
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			mActions.Enqueue(() =>
			{
				try { result = function(Game); }
				catch (Exception e) { error = e; }
				done.Set();
			});
			while (!done.Wait(50))
			{
				if (!mRunning)
					throw new Exception("The game stopped", mFailure);
				if ((seconds -= 0.05) < 0)
					throw new TimeoutException("The game thread did not answer");
			}
			if (error != null)
				throw new Exception("Failed on the game thread", error);
			return result;
		}

		public void Do(Action<WindowsGame> action)
		{
			Get<bool>(game => { action(game); return true; });
		}

		/// <summary>
		/// Waits, frame by frame, until the condition holds on the game thread.
		/// </summary>
		public void WaitFor(Func<WindowsGame, bool> condition, double seconds = 60, string what = null)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!Get(condition))
			{
				if (DateTime.Now > end)
					throw new TimeoutException("Timed out waiting for " + (what ?? "the condition"));
			}
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; ++i)
				Do(game => { });
		}

		/// <summary>
		/// Pushes the key down and waits until the game's keyboard shows it, then two frames more
		/// so that every reader of the keyboard has seen it.
		/// </summary>
		public void Hold(Keys key)
		{
			PushKey(0x300, key);
			WaitFor(game => Keyboard.GetState().IsKeyDown(key), 10, key + " down");
			Frames(2);
		}

		public void Release(Keys key)
		{
			PushKey(0x301, key);
			WaitFor(game => Keyboard.GetState().IsKeyUp(key), 10, key + " up");
			Frames(2);
		}

		public void Press(Keys key) { Hold(key); Release(key); }

		/// <summary>
		/// Whether, within the time, Run has returned and the game is disposed, as Program.Main
		/// disposes it.
		/// </summary>
		public bool Ended(double seconds) => mFinished.Wait(TimeSpan.FromSeconds(seconds));

		public void Dispose()
		{
			if (mRunning)
				mActions.Enqueue(() => Game.Exit());
			mFinished.Wait(TimeSpan.FromSeconds(30));
		}

		/// <summary>
		/// Puts an SDL key event into SDL's queue; the game's event loop turns it into its
		/// keyboard state.
		/// </summary>
		internal static void PushKey(uint type, Keys key)
		{
			byte[] e = new byte[56];
			BitConverter.GetBytes(type).CopyTo(e, 0);
			e[12] = (byte)(type == 0x300 ? 1 : 0);
			int code = SdlKeyCode(key);
			BitConverter.GetBytes(SdlScanCode(key, code)).CopyTo(e, 16);
			BitConverter.GetBytes(code).CopyTo(e, 20);
			if (SDL_PushEvent(e) != 1)
				throw new Exception("SDL_PushEvent failed");
		}

		private static int SdlScanCode(Keys key, int code)
		{
			if (key >= Keys.A && key <= Keys.Z)
				return 4 + (key - Keys.A);
			if (key >= Keys.D1 && key <= Keys.D9)
				return 30 + (key - Keys.D1);
			switch (key)
			{
				case Keys.D0: return 39;
				case Keys.Enter: return 40;
				case Keys.Escape: return 41;
				case Keys.Space: return 44;
				default: return code & ~0x40000000;
			}
		}

		private static int SdlKeyCode(Keys key)
		{
			if (key >= Keys.A && key <= Keys.Z)
				return 'a' + (key - Keys.A);
			if (key >= Keys.D0 && key <= Keys.D9)
				return '0' + (key - Keys.D0);
			switch (key)
			{
				case Keys.Enter: return 13;
				case Keys.Escape: return 27;
				case Keys.Space: return 32;
				case Keys.Right: return 0x4000004F;
				case Keys.Left: return 0x40000050;
				case Keys.Down: return 0x40000051;
				case Keys.Up: return 0x40000052;
				case Keys.PrintScreen: return 0x40000046;
				case Keys.LeftShift: return 0x400000E1;
				case Keys.LeftAlt: return 0x400000E2;
				default: throw new NotSupportedException(key.ToString());
			}
		}

		[DllImport("libSDL2-2.0.so.0")]
		private static extern int SDL_PushEvent(byte[] sdlEvent);

		private class Driver : GameComponent
		{
			private readonly GameHost mHost;

			public Driver(Microsoft.Xna.Framework.Game game, GameHost host) : base(game)
			{
				mHost = host;
				UpdateOrder = int.MaxValue;
			}

			public override void Update(GameTime gameTime)
			{
				Action action;
				while (mHost.mActions.TryDequeue(out action))
					action();
			}
		}
	}
}
