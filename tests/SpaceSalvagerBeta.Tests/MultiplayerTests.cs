using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

using Lidgren.Network;
using SpaceSalvagerBeta.Components.Multiplayer;
using SpaceSalvagerBeta.Games;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Shots;

using static SpaceSalvagerBeta.Tests.GameHost;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// LAN play over loopback: hosting and joining from the station's Hub, playing in one sector
	/// with a second game process, leaving; then the message formats. Discovery goes to 127.0.0.1.
	/// </summary>
	public class MultiplayerTests
	{
		internal const string SecondGameVariable = "SALVAGER_SECOND_GAME";
		private const string PortVariable = "SALVAGER_TEST_PORT";

		static MultiplayerTests()
		{
			Environment.SetEnvironmentVariable("SALVAGER_BROADCAST_ADDRESS", "127.0.0.1");
			// A port of this run's own, which the second game inherits; other runs keep theirs.
			if (Environment.GetEnvironmentVariable(PortVariable) == null)
				Environment.SetEnvironmentVariable(PortVariable, (20000 + Environment.ProcessId % 20000).ToString());
		}

		/// <summary>
		/// Puts the run's port in the settings that the next game loads.
		/// </summary>
		public MultiplayerTests()
		{
			string profiles = Path.Combine(GameHost.SaveFolder, "Profiles");
			Directory.CreateDirectory(profiles);
			File.WriteAllText(Path.Combine(profiles, "settings.txt"), "SETTINGS_DATA\nPORT:\t" + Port + "\nDATA_END\n");
		}

		private static int Port => int.Parse(Environment.GetEnvironmentVariable(PortVariable));

		[Fact]
		public void HostServerInTheHubServesTheProfilePort()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				DockAndOpenHub(host);
				Choose<Hub>(host, "Host Server");
				host.WaitFor(game => game.MultiplayerServer != null, 10, "the server");
				Assert.Equal(new[] { "Save Profile", "View Server" }, host.Get(Entries<Hub>));
				Assert.Equal(Port, host.Get(game => game.MultiplayerServer.Peer.Configuration.Port));
				Assert.Equal(SocketError.AddressAlreadyInUse, Assert.Throws<SocketException>(() => new UdpClient(Port)).SocketErrorCode);
			}
		}

		[Fact]
		public void JoinListsTheServerWithItsPlayersAndEnterConnects()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				JoinAHostInThisGame(host);
				Assert.Null(host.Get(Menu<Multiplayer_Selection>));
				Server.PlayerInfo player = host.Get(game => game.MultiplayerServer.ForEachPlayer().Single());
				Assert.Equal(host.Get(game => Player(game).Player.Station), player.Sector);
			}
		}

		[Fact]
		public void BothLaunchIntoOneSectorAndSeeEachOtherMoveShootAndChangeIt()
		{
			using (SecondGame other = new SecondGame())
			using (GameHost host = GameHost.StartInSpace())
			{
				// The host launches; this player docks, joins and launches into the same sector.
				other.Call("Host");
				host.Do(Dock);
				host.Do(game => game.Components.Add(new Client(game, Player(game))));
				host.WaitFor(game => game.MultiplayerClient.GetDiscoveredServers().Length == 1, 10, "the host");
				host.Do(game => game.MultiplayerClient.ConnectToServer(game.MultiplayerClient.GetDiscoveredServers()[0]));
				host.WaitFor(game => game.MultiplayerClient.Peer.ConnectionsCount == 1, 10, "joining");
				host.Do(Launch);

				// Each sees the other's ship follow its player.
				host.WaitFor(game => Others(game).Count() == 1, 30, "the host's ship");
				float x = host.Get(game => Others(game).Single().Position.X);
				other.Call("Move");
				host.WaitFor(game => Others(game).Single().Position.X > x + 200, 30, "the host's ship to move");
				float y = float.Parse(other.Call("Look").Split(' ')[1]);
				host.Do(game => Ship(game).Position += new Vector2(0, 300));
				Eventually(() => float.Parse(other.Call("Look").Split(' ')[1]) > y + 200, "this ship to move on the host");

				// Shots fly both ways.
				other.Call("Shoot");
				host.WaitFor(game => Shots(game, Others(game).Single()).Any(), 30, "the host's shots");
				Shoot(host);
				Eventually(() => other.Call("Look").Split(' ')[2] != "0", "this player's shots on the host");

				// A mission's population request fills its sector on the host; this player finds
				// the same there, and sees what the host removes.
				string sector = host.Get(game =>
				{
					Harvest_Mission mission = new Harvest_Mission(DataManager.GetSector(Player(game).Player.Station), typeof(Asteroid));
					mission.ComponentOwner = game.MissionManager;
					Player(game).AddMission(mission);
					return mission.GetDestination().Sector.Name;
				});
				Eventually(() => int.Parse(other.Call("Look " + sector).Split(' ')[3]) >= Harvest_Mission.MaxUnitCount, "the population on the host");
				host.Do(game =>
				{
					Player(game).ComponentOwner.RemoveCamera(Player(game));
					game.GetSpace(sector).AddPlayer(Player(game), null);
				});
				Func<WindowsGame, int> asteroids = game => game.GetSpace(sector).FindObjectByType(typeof(Asteroid)).Count();
				Eventually(() => host.Get(asteroids) == int.Parse(other.Call("Look " + sector).Split(' ')[3]), "the same asteroids here");
				int count = host.Get(asteroids);
				other.Call("Remove " + sector);
				host.WaitFor(game => asteroids(game) == count - 1, 30, "the removal");
				// A flush of the sector, as on entering it, keeps this player's own shots.
				Shoot(host);
				int[] shots = host.Get(game =>
				{
					int before = Shots(game, Ship(game)).Count();
					typeof(Client).GetMethod("FlushSector", BindingFlags.Instance | BindingFlags.NonPublic)
						.Invoke(game.MultiplayerClient, new object[] { Player(game).ComponentOwner.Sector.Name, game.MultiplayerClient.GetTrackedObject(Ship(game)).Value });
					return new[] { before, Shots(game, Ship(game)).Count() };
				});
				Assert.True(shots[0] > 0);
				Assert.Equal(shots[0], shots[1]);
			}
		}

		[Fact]
		public void ExitServerInTheSessionViewClosesTheClientAndTheHostKeepsServing()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				JoinAHostInThisGame(host);
				Choose<Hub>(host, "View Server");
				host.WaitFor(game => Menu<Multiplayer_View>(game) != null, 10, "the session view");
				// A left click in the view neither closes it nor asks to exit.
				MenuTests.Click(host, host.Get(game => Menu<Multiplayer_View>(game).Bounds.Center.ToVector2()), 1);
				Assert.NotNull(host.Get(Menu<Multiplayer_View>));
				Assert.Null(host.Get(Menu<YesNoMenu>));
				host.Press(Keys.E);
				host.WaitFor(game => Menu<YesNoMenu>(game) != null, 10, "Exit Server?");
				host.Press(Keys.Enter);
				host.WaitFor(game => game.MultiplayerClient == null, 10, "the client to close");
				host.WaitFor(game => !game.MultiplayerServer.ForEachPlayer().Any(), 10, "the host to drop the player");
				Assert.Equal(NetPeerStatus.Running, host.Get(game => game.MultiplayerServer.Peer.Status));
			}
		}

		/// <summary>
		/// The creation stream of each kind of object, read by the receiving side's reader and
		/// written again, gives what was written.
		/// </summary>
		[Fact]
		public void EveryCreationStreamReadsBackAsWritten()
		{
			NetPeer peer = Peer();
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game => game.Components.Add(new Server(game, Player(game))));
				Func<WindowsGame, GameObject>[] makers =
				{
					game => Ship(game),
					game => new Shot(500f, (WeaponData)DataManager.GetItem("Light Mass Driver"), Ship(game), new Objects.RenderObjects.Sprite("Mass Drivers Bullets", null, 0.5f)),
					game => Ship(game).AttachEquipment(DataManager.GetItem("Pulse Laser")) ? new LaserShot(Ship(game).ForEachComponent<Laser>().Single(), Color.Red, Ship(game)) : null,
					game => new Asteroid(new Vector2(10, 20), Player(game).ComponentOwner),
					game => new Salvage(new Vector2(30, 40), null, Player(game).ComponentOwner),
					game => new Loot(0, "MetalThumb", Color.White, new ResourceData(DataManager.GetItem("Basic Deflector")), new Vector2(5, 6), Player(game).ComponentOwner),
					game => new Beacon(new Vector2(50, 60), Player(game).ComponentOwner)
				};
				foreach (Func<WindowsGame, GameObject> make in makers)
				{
					// Written and read in one frame, so a live object does not change in between.
					byte[] written = null;
					GameObject original = host.Get(make), copy = host.Get(game =>
					{
						written = Bytes(Carry(peer, original.GetCreationNetworkStream));
						return (GameObject)typeof(Entity).GetMethod("CreateObject", BindingFlags.Instance | BindingFlags.NonPublic)
							.Invoke(game.MultiplayerServer, new object[] { Carry(peer, original.GetCreationNetworkStream), Player(game).ComponentOwner.Sector.Name });
					});
					Assert.Equal(original.GetType(), copy.GetType());
					Assert.True(written.SequenceEqual(Bytes(Carry(peer, copy.GetCreationNetworkStream))), copy.GetType().Name);
				}
			}
			peer.Shutdown("");
		}

		[Fact]
		public void AnUnknownMessageIsIgnoredAndTheNextOneRead()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				JoinAHostInThisGame(host);
				Func<WindowsGame, bool> beacons = game => game.GetSpace("Ginnung").FindObjectByType(typeof(Beacon)).Any();
				// To the host: an unknown tag, then a population request.
				host.Do(game =>
				{
					NetClient client = (NetClient)game.MultiplayerClient.Peer;
					client.SendMessage(Message(client, "NO_SUCH_MESSAGE"), NetDeliveryMethod.ReliableOrdered);
					game.MultiplayerClient.RequestPopulation(typeof(Beacon), 0, 1f, "Ginnung");
				});
				host.WaitFor(beacons, 10, "the host to populate");
				// To the client: an unknown tag, then a flush of that sector, where it tracks nothing.
				host.Do(game =>
				{
					NetServer server = (NetServer)game.MultiplayerServer.Peer;
					NetConnection client = game.MultiplayerServer.ForEachPlayer().Single().Connection;
					NetOutgoingMessage flush = Message(server, "FLUSH_SECTOR");
					flush.Write("Ginnung");
					flush.Write(-1L);
					server.SendMessage(Message(server, "NO_SUCH_MESSAGE"), client, NetDeliveryMethod.ReliableOrdered);
					server.SendMessage(flush, client, NetDeliveryMethod.ReliableOrdered);
				});
				host.WaitFor(game => !beacons(game), 10, "the client to flush");
			}
		}

		private static SpaceShip Ship(WindowsGame game) => Player(game).GetPlayerShip();

		/// <summary>The other player's ships here: a copy from the network has no controller.</summary>
		private static IEnumerable<SpaceShip> Others(WindowsGame game) =>
			Player(game).ComponentOwner.FindObjectByType(typeof(SpaceShip)).Cast<SpaceShip>().Where(s => s != Ship(game) && s.GetController() == null);

		private static IEnumerable<Shot> Shots(WindowsGame game, SpaceShip owner) =>
			Player(game).ComponentOwner.FindObjectByType(typeof(Shot)).Cast<Shot>().Where(s => s.ShipOwner == owner && s.RenderComponent != null);

		private static T Menu<T>(WindowsGame game) where T : class =>
			Player(game).GetStationMenu()?.FindObjectByType(typeof(T)).OfType<T>().FirstOrDefault();

		private static string[] Entries<T>(WindowsGame game) where T : ButtonMenu =>
			Menu<T>(game)?.GetDisplay()?.Cast<TextObject>().Where(b => b != null).Select(b => b.RenderComponent.RenderText).ToArray() ?? new string[0];

		/// <summary>Moves the focus of the open menu to the entry and selects it.</summary>
		private static void Choose<T>(GameHost host, string entry, Keys next = Keys.Down) where T : ButtonMenu
		{
			host.WaitFor(game => Entries<T>(game).Contains(entry), 10, entry);
			while (host.Get(game => ((TextObject)Menu<T>(game).GetActiveButton()).RenderComponent.RenderText) != entry)
				host.Press(next);
			host.Press(Keys.Enter);
		}

		/// <summary>Docks at the sector's station, as its handler does when the ship reaches it.</summary>
		private static void Dock(WindowsGame game) =>
			Player(game).ComponentOwner.FindObjectByType(typeof(Interactable)).OfType<Interactable>().First(i => i.GetType() == typeof(Interactable)).OnDock(Ship(game), null);

		private static void Shoot(GameHost host)
		{
			host.Hold(Keys.Space);
			host.Frames(5);
			host.Release(Keys.Space);
		}

		private static void DockAndOpenHub(GameHost host)
		{
			host.Do(Dock);
			Choose<Navigation_Bar>(host, "Hub", Keys.Left);
			host.WaitFor(game => Menu<Hub>(game) != null, 10, "the Hub");
		}

		/// <summary>
		/// Docked, opens Join and starts a server in this game, as the Hub's host entry does; the
		/// list finds it on R, and Enter joins it.
		/// </summary>
		private static void JoinAHostInThisGame(GameHost host)
		{
			DockAndOpenHub(host);
			Choose<Hub>(host, "Join Server");
			host.WaitFor(game => Menu<Multiplayer_Selection>(game) != null, 10, "the server list");
			host.Do(game => game.Components.Add(new Server(game, Player(game))));
			host.Press(Keys.R);
			host.WaitFor(game => Entries<Multiplayer_Selection>(game).SequenceEqual(new[] { Configuration.GameTitle }), 10, "the server in the list");
			Client.ServerInfo found = host.Get(game => game.MultiplayerClient.GetDiscoveredServers().Single());
			Assert.Equal(new[] { 1, 64, Port }, new[] { found.CurrentPopulation, found.MaxPopulation, found.IPEndPoint.Port });
			host.Press(Keys.Enter);
			host.WaitFor(game => game.MultiplayerServer.ForEachPlayer().Any() && game.MultiplayerClient.Peer.ConnectionsCount == 1, 10, "joining");
		}

		private static void Eventually(Func<bool> condition, string what)
		{
			for (DateTime end = DateTime.Now.AddSeconds(30); !condition(); System.Threading.Thread.Sleep(200))
				if (DateTime.Now > end)
					throw new TimeoutException("Timed out waiting for " + what);
		}

		private static NetOutgoingMessage Message(NetPeer peer, string tag)
		{
			NetOutgoingMessage msg = peer.CreateMessage();
			msg.Write(tag);
			return msg;
		}

		/// <summary>A started peer of the test's own, on a free port.</summary>
		private static NetPeer Peer()
		{
			NetPeerConfiguration config = new NetPeerConfiguration(Configuration.GameTitle);
			using (UdpClient free = new UdpClient(0))
				config.Port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
			config.EnableMessageType(NetIncomingMessageType.DiscoveryResponse);
			NetPeer peer = new NetPeer(config);
			peer.Start();
			return peer;
		}

		/// <summary>Sends what is written to the peer itself, which receives it as a message.</summary>
		private static NetIncomingMessage Carry(NetPeer peer, Action<NetOutgoingMessage> write)
		{
			NetOutgoingMessage msg = peer.CreateMessage();
			write(msg);
			peer.SendDiscoveryResponse(msg, new IPEndPoint(IPAddress.Loopback, peer.Configuration.Port));
			Assert.True(peer.MessageReceivedEvent.WaitOne(5000));
			return peer.ReadMessage();
		}

		private static byte[] Bytes(NetIncomingMessage msg)
		{
			List<byte> bytes = new List<byte>();
			try
			{
				while (true)
					bytes.Add(msg.ReadByte());
			}
			catch (EndOfStreamException)
			{
				return bytes.ToArray();
			}
		}

		/// <summary>
		/// A second game, as a second player on this machine: this assembly again in a process of
		/// its own, where StartupHook runs a game and answers the calls written to its input.
		/// </summary>
		internal sealed class SecondGame : IDisposable
		{
			private const string Answer = "=> ";
			private readonly Process mProcess;

			public SecondGame()
			{
				// On a display of its own, as on a second machine.
				string assembly = typeof(MultiplayerTests).Assembly.Location;
				ProcessStartInfo start = new ProcessStartInfo("xvfb-run", "-a -s \"-screen 0 1280x720x24\" dotnet \"" + assembly + "\"");
				start.Environment["DOTNET_STARTUP_HOOKS"] = assembly;
				start.Environment[SecondGameVariable] = "1";
				start.RedirectStandardInput = start.RedirectStandardOutput = true;
				mProcess = Process.Start(start);
			}

			public string Call(string call)
			{
				mProcess.StandardInput.WriteLine(call);
				for (DateTime end = DateTime.Now.AddMinutes(2); DateTime.Now < end;)
				{
					Task<string> line = mProcess.StandardOutput.ReadLineAsync();
					if (!line.Wait(end - DateTime.Now) || line.Result == null)
						break;
					if (line.Result.StartsWith(Answer))
						return line.Result.Substring(Answer.Length);
				}
				throw new TimeoutException("The second game did not answer " + call);
			}

			public void Dispose()
			{
				mProcess.StandardInput.Close();
				if (!mProcess.WaitForExit(60000))
					mProcess.Kill(true);
			}

			/// <summary>
			/// In the second game's process: hosts on "Host", moves on "Move", shoots on "Shoot",
			/// removes an asteroid on "Remove sector", and otherwise answers where the other
			/// player's ship is (x y), its shots here and the asteroids in the sector named.
			/// </summary>
			internal static void Run()
			{
				new MultiplayerTests();
				using (GameHost host = GameHost.StartInSpace())
					for (string line; (line = Console.ReadLine()) != null;)
					{
						string[] call = line.Split(' ');
						string sector = call.Length > 1 ? call[1] : null;
						switch (call[0])
						{
							case "Host":
								host.Do(Dock);
								host.Do(game => game.Components.Add(new Server(game, Player(game))));
								host.Do(Launch);
								break;
							case "Move":
								host.Do(game => Ship(game).Position += new Vector2(300, 0));
								break;
							case "Shoot":
								Shoot(host);
								break;
							case "Remove":
								host.Do(game => game.GetSpace(sector).FindObjectByType(typeof(Asteroid)).First().Destroy());
								break;
						}
						Console.WriteLine(Answer + host.Get(game =>
						{
							SpaceShip other = Others(game).FirstOrDefault();
							return string.Join(" ", other?.Position.X ?? float.NaN, other?.Position.Y ?? float.NaN, other == null ? 0 : Shots(game, other).Count(),
								sector == null ? 0 : game.GetSpace(sector).FindObjectByType(typeof(Asteroid)).Count());
						}));
					}
				Environment.Exit(0);
			}
		}
	}
}

/// <summary>
/// Runs before Main when DOTNET_STARTUP_HOOKS names this assembly: in the second game's process,
/// the game and its calls, then the end of the process.
/// </summary>
internal class StartupHook
{
	public static void Initialize()
	{
		if (Environment.GetEnvironmentVariable(SpaceSalvagerBeta.Tests.MultiplayerTests.SecondGameVariable) != null)
			SpaceSalvagerBeta.Tests.MultiplayerTests.SecondGame.Run();
	}
}
