/*
 * Runs the game under GameHost and checks it from outside. Each test starts a game, feeds it keys,
 * frames or work, and reads state back through host.Get, whose lambda is handed the game. The
 * first test follows startup from loading, through the Enter skip, to a Space join. Two more put
 * load on the UI-thread queue and the worker threads of SalvagerServices. The last two check the
 * PrintScreen file, and check through private fields read by reflection that a failed data load
 * ends on the crash screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Tests
{
	public class StartTests
	{
		/// <summary>
		/// Expects Loading to be present with no MyServices yet, then MyServices to appear and
		/// Enter to remove Loading, then the Ended state with no players until Space adds one.
		/// </summary>
		[Fact]
		public void LoadingSkipsOnEnterThenWaitsForAKeyToJoin()
		{
			using (GameHost host = GameHost.Start())
			{
				// The loading thread has the game thread add the services to the component list.
				bool? addedOnGameThread = null;
				Assert.True(host.Get(game =>
				{
					int thread = Environment.CurrentManagedThreadId;
					// ??= keeps only the first non-null answer: adding any other component yields
					// null and leaves the flag open, so the flag records whether MyServices was
					// added on the thread that ran this lambda.
					game.Components.ComponentAdded += (sender, e) => addedOnGameThread ??= e.GameComponent is MyServices ? Environment.CurrentManagedThreadId == thread : null;
					return game.Components.OfType<Loading>().Any() && game.MyServices == null;
				}));
				host.WaitFor(game => game.MyServices != null, what: "loading to finish");
				// Assert.True on a bool? also fails on null, which is the case where the handler
				// never saw MyServices being added.
				Assert.True(addedOnGameThread);
				host.Frames(5);
				host.Press(Keys.Enter);
				host.WaitFor(game => !game.Components.OfType<Loading>().Any(), what: "the skip");

				// "Press Any Key or Button" waits: nobody joins without a key.
				host.Frames(30);
				// Thirty frames without input give any unwanted join time to happen; the services
				// must still be Ended with an empty player list.
				Assert.Equal(MyServices.State.Ended, host.Get(game => game.MyServices.ServicesState));
				Assert.Empty(host.Get(game => game.MyServices.Players));
				// An idle pad reads as blank.
				Assert.True(host.Get(game => GamePadManager.IsGamePadBlank(PlayerIndex.One)));

				host.Press(Keys.Space);
				host.WaitFor(game => game.MyServices.Players.Count == 1, what: "a player to join");
				Assert.Equal(PlayerIndex.Four, host.Get(game => game.MyServices.Players[0].PlayerIndex));
			}
		}

		/// <summary>
		/// Queues two counting operations and one that throws. Every caller must get a non-null
		/// flag that is set within 10 s, so the failing operation still signals, and runs must end
		/// at exactly 2.
		/// </summary>
		[Fact]
		public void QueuedUIWorkSignalsEachCallerEvenWhenItFails()
		{
			using (GameHost host = GameHost.StartAndSkip())
			{
				int runs = 0;
				SalvagerServices.SalvagerAsyncOperation count = () => runs++;
				ManualResetEventSlim[] flags = host.Get(game => new[]
				{
					game.SalvagerServices.QueueUIThread(game.MyServices, count),
					game.SalvagerServices.QueueUIThread(game.MyServices, count),
					game.SalvagerServices.QueueUIThread(game.MyServices, () => throw new InvalidOperationException("a failing UI operation")),
				});
				Assert.All(flags, Assert.NotNull);
				Assert.All(flags, flag => Assert.True(flag.Wait(TimeSpan.FromSeconds(10))));
				Assert.Equal(2, host.Get(game => runs));
			}
		}

		/// <summary>
		/// Two threads start work through BeginThread at the same moment. Every piece must run, no
		/// more than ProcessorCount may run at once, and each must run on a thread IsManagedTask
		/// accepts.
		/// </summary>
		[Fact]
		public void WorkersNeverOutnumberTheSlotsAndQueuedWorkAllRuns()
		{
			using (GameHost host = GameHost.StartAndSkip())
			{
				SalvagerServices services = host.Get(game => game.SalvagerServices);
				int slots = Environment.ProcessorCount, running = 0, most = 0, done = 0, unknown = 0;
				SalvagerServices.SalvagerAsyncOperation work = () =>
				{
					int now = Interlocked.Increment(ref running);
					InterlockedMax(ref most, now);
					if (!services.IsManagedTask(Environment.CurrentManagedThreadId))
						Interlocked.Increment(ref unknown);
					// The short spin keeps each piece running long enough for others to overlap
					// it, so the concurrency peak can show.
					Thread.SpinWait(200);
					Interlocked.Decrement(ref running);
					Interlocked.Increment(ref done);
				};
				// Two threads start work at once, in rounds that each end with every operation run.
				const int rounds = 2000, perThread = 3;
				// Each round starts 3 pieces here and 3 on another thread, 6 in all, and waits
				// until done reaches round × 6 (18 after round 3), so no round overlaps the next.
				for (int round = 1; round <= rounds; round++)
				{
					Thread other = new Thread(() => { for (int i = 0; i < perThread; i++) services.BeginThread(null, work); });
					other.Start();
					for (int i = 0; i < perThread; i++)
						services.BeginThread(null, work);
					other.Join();
					Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref done) == round * perThread * 2, TimeSpan.FromSeconds(10)), "round " + round + " ran all its work");
				}
				// A peak of at least 1 shows that work ran; a peak above slots would mean more
				// workers ran at once than processors.
				Assert.InRange(most, 1, slots);
				Assert.Equal(0, unknown);
			}
		}

		/// <summary>
		/// Raises most to value unless most is already that high. CompareExchange writes only if
		/// most still holds seen, and on a lost race the loop rereads. Example: most is 2, value is
		/// 3, and another thread stores 4 first; the exchange fails, the reread gives 4, and 4 ≥ 3
		/// ends the loop.
		/// </summary>
		private static void InterlockedMax(ref int most, int value)
		{
			int seen;
			while ((seen = Volatile.Read(ref most)) < value && Interlocked.CompareExchange(ref most, value, seen) != seen)
			{
			}
		}

		/// <summary>
		/// Joins a player first so the game is Running, then expects PrintScreen to leave exactly
		/// one new Screenshot_*.png in the current directory, 1280 by 720.
		/// </summary>
		[Fact]
		public void PrintScreenSavesTheDisplayBesideTheLog()
		{
			using (GameHost host = GameHost.StartAndSkip())
			{
				host.Press(Keys.Space);
				host.WaitFor(game => game.MyServices.ServicesState == MyServices.State.Running, what: "a player to join");
				string[] before = Directory.GetFiles(".", "Screenshot_*.png");
				host.Press(Keys.PrintScreen);
				// Except drops the files that existed before the press, and Single fails on zero
				// or several new files.
				string shot = Directory.GetFiles(".", "Screenshot_*.png").Except(before).Single();
				using (FileStream file = File.OpenRead(shot))
				using (BinaryReader png = new BinaryReader(file))
				{
					// The first four bytes must equal this fixed value. After 12 more, bytes 16 to
					// 23 hold the width and height, stored big-endian as PNG requires.
					Assert.Equal(0x474E5089u, png.ReadUInt32());
					png.ReadBytes(12);
					Assert.Equal(1280, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.ReadBytes(4)));
					Assert.Equal(720, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.ReadBytes(4)));
				}
				File.Delete(shot);
			}
		}

		/// <summary>
		/// Runs Program.Main in a copy of the content that lacks Levels.dat and expects the crash
		/// screen. Y toggles its text between the notice and the error naming Levels.dat, and
		/// Escape ends the program.
		/// </summary>
		[Fact]
		public void AMissingDataFileEndsOnTheCrashScreen()
		{
			string folder = Path.Combine(GameHost.SaveFolder, "crash");
			// Copies every file matching *.*t under Content except Levels.dat, keeping relative
			// paths, so that one file alone is missing.
			foreach (string data in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content"), "*.*t", SearchOption.AllDirectories))
				if (Path.GetFileName(data) != "Levels.dat")
				{
					string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, data));
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(data, copy, true);
				}
			string previous = Directory.GetCurrentDirectory();
			// The program resolves its files from the current directory; the finally block
			// restores it because the current directory is shared by the whole process.
			Directory.SetCurrentDirectory(folder);
			try
			{
				MethodInfo main = typeof(SalvagerGame).Assembly.GetType("SpaceSalvagerBeta.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
				ManualResetEventSlim program = GameHost.RunOnGameThread(() => main.Invoke(null, new object[] { new string[0] }));

				PropertyInfo instance = typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);
				FieldInfo display = typeof(ExceptionGame).GetField("mDisplayMessage", BindingFlags.Instance | BindingFlags.NonPublic);
				FieldInfo error = typeof(ExceptionGame).GetField("mErrorMessage", BindingFlags.Instance | BindingFlags.NonPublic);
				FieldInfo font = typeof(ExceptionGame).GetField("mFont", BindingFlags.Instance | BindingFlags.NonPublic);
				// Polls up to 60 s for Game.Instance to be an ExceptionGame whose mFont is set,
				// which is when its font has loaded.
				SpinWait.SpinUntil(() => instance.GetValue(null) is ExceptionGame crash && font.GetValue(crash) != null, TimeSpan.FromSeconds(60));
				ExceptionGame screen = (ExceptionGame)instance.GetValue(null);
				Thread.Sleep(500);
				Assert.StartsWith("Due to an unhandled exception", (string)display.GetValue(screen));

				Key(Keys.Y);
				Assert.Contains("Levels.dat", (string)display.GetValue(screen));
				// Assert.Same checks reference identity: after Y, the shown text is the error
				// message object itself.
				Assert.Same(error.GetValue(screen), display.GetValue(screen));
				Key(Keys.Y);
				Assert.StartsWith("Due to an unhandled exception", (string)display.GetValue(screen));

				Key(Keys.Escape);
				Assert.True(program.Wait(TimeSpan.FromSeconds(30)), "Escape closes the crash screen");
			}
			finally
			{
				Directory.SetCurrentDirectory(previous);
			}
		}

		/// <summary>
		/// Sends a press and then a release through PushKey, waiting 300 ms after each so the game
		/// runs frames that see both states.
		/// </summary>
		private static void Key(Keys key)
		{
			GameHost.PushKey(0x300, key);
			Thread.Sleep(300);
			GameHost.PushKey(0x301, key);
			Thread.Sleep(300);
		}
	}
}
