/*
 * Checks player profiles in two ways: by driving the running game, and by calling PlayerData's
 * rules directly. ProfileTests each empty the Profiles folder and start a host. They press keys
 * and read state through host.Do, Get and WaitFor, and read private fields of PlayerLoader by
 * reflection. Once the picker waits on the user, they turn off the fixed time step.
 * ProfileRuleTests share one loaded host from a class fixture and call PlayerData directly. Saves
 * go to memory streams and are read back and compared as text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.HUDLibrary;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// Join, new game, save, load and settings through PlayerLoader as the game loop drives it,
	/// with the Storage stand-in on GameHost.SaveFolder.
	/// </summary>
	public class ProfileTests
	{
		/// <summary>
		/// Every test that touches profiles deletes this folder first, so slots and settings from
		/// an earlier test never show up in the picker.
		/// </summary>
		private static readonly string Profiles = Path.Combine(GameHost.SaveFolder, "Profiles");

		[Fact]
		public void AKeyJoinsAndATrialStartsANewProfileInSpaceWithTheTutorial()
		{
			ClearProfiles();
			using (GameHost host = Start())
			{
				// A saved profile is there, but a trial skips the picker: a new game every time.
				WriteProfile(host, 0);
				LocalPlayer player = Join(host);
				host.Do(game =>
				{
					Assert.Equal(LocalPlayer.PlayerState.InSpace, player.State);
					Assert.Equal(DataManager.PresetShips[0].Name, player.GetPlayerShip().Template.Name);
					Assert.True(player.GetHUD().ContainsComponent(typeof(Tutorial)));
					Assert.Equal(PlayerData.StartingCredits, player.Player.Credits);
					// A new profile arrives with no play time; only the frames since count.
					Assert.True(player.Player.TimePlayed.TotalSeconds < 1);
				});

				// A frame in space counts its time once: 17 ms for each step of 1/60 s.
				Counter counter = host.Get(game => { Counter c = new Counter(game); game.Components.Add(c); return c; });
				// Two frames pass first, so the counter is already updating when the baseline is
				// read.
				host.Frames(2);
				Tuple<TimeSpan, int> before = host.Get(game => Tuple.Create(player.Player.TimePlayed, counter.Updates));
				host.Frames(30);
				Tuple<TimeSpan, int> after = host.Get(game => Tuple.Create(player.Player.TimePlayed, counter.Updates));
				// For example, if 30 updates ran between the reads, play time must have grown by
				// exactly 510 ms. Play time follows the count of updates, not wall-clock time.
				Assert.Equal(17 * (after.Item2 - before.Item2), (after.Item1 - before.Item1).TotalMilliseconds);
			}
		}

		[Fact]
		public void SaveWritesTheChosenSlotAndEscapeGivesThePlayerBack()
		{
			ClearProfiles();
			using (GameHost host = Start())
			{
				LocalPlayer player = Join(host);
				host.Do(game =>
				{
					// The new player starts owned by a Planetary station. It is docked there
					// before Save, so the picker later hands back a docked player.
					Planetary station = (Planetary)player.ComponentOwner;
					station.RemoveCamera(player);
					player.Dock(station);
					player.Save(null);
				});
				PlayerLoader loader = WaitForPicker(host);
				// Left from the first card wraps to the last, Right from the last back to the first.
				host.Press(Keys.Left);
				host.Press(Keys.Right);
				host.Press(Keys.Right);
				// Left, Right, Right goes from 0 to the last card, back to 0, then to 1, so the
				// active slot must end as 1.
				Assert.Equal(1, host.Get(game => Field<int>(loader, "mActiveSaveFile")));

				host.Press(Keys.Enter);
				// The settings file appears as the save completes, so the test waits on it before
				// it waits for the picker to be ready again.
				host.WaitFor(game => File.Exists(Path.Combine(Profiles, "settings.txt")), what: "the save");
				WaitForPicker(host);
				// Only the chosen slot is written. Slot 0 stays empty.
				Assert.False(File.Exists(Path.Combine(Profiles, PlayerLoader.GetProfileFilepath(0))));
				host.Do(game =>
				{
					PlayerData saved = new PlayerData(null);
					// Both files of slot 1 must parse: LoadPlayerData and LoadShips return false
					// on a bad file.
					Assert.True(saved.LoadPlayerData(File.OpenRead(Path.Combine(Profiles, PlayerLoader.GetProfileFilepath(1)))));
					Assert.True(saved.LoadShips(File.OpenRead(Path.Combine(Profiles, PlayerLoader.GetShipDataFilepath(1)))));
					Assert.Equal(player.Player.Station, saved.Station);
					Assert.Equal(player.Player.GetShips().Select(s => s.Name), saved.GetShips().Select(s => s.Name));
					// The saved profile carries the play time gathered while the player was in
					// space.
					Assert.NotEqual(TimeSpan.Zero, saved.TimePlayed);
				});

				// The station menu beneath is paused, so Escape reaches the picker.
				host.Press(Keys.Escape);
				// The picker is gone only when it has left the components and the player is
				// enabled again.
				host.WaitFor(game => !game.Components.Contains(loader) && game.Components.Contains(player) && player.Enabled, what: "the picker to close");
				Assert.Equal(LocalPlayer.PlayerState.Docked, host.Get(game => player.State));
				Assert.True(host.Get(game => player.GetStationMenu().Enabled));
			}
		}

		[Fact]
		public void LoadRestoresASavedSlotAndAnEmptySlotStartsANewProfile()
		{
			ClearProfiles();
			// With trial mode off, Space opens the picker instead of starting a new game. The
			// finally turns trial mode back on for the other tests.
			Guide.IsTrialMode = false;
			try
			{
				PlayerData saved;
				// Slot 0 saved, slot 1 empty, slot 2 unreadable.
				using (GameHost host = Start())
				{
					saved = WriteProfile(host, 0);
					// Text that is not in the save format, for both of slot 2's files.
					File.WriteAllText(Path.Combine(Profiles, PlayerLoader.GetProfileFilepath(2)), "unreadable");
					File.WriteAllText(Path.Combine(Profiles, PlayerLoader.GetShipDataFilepath(2)), "unreadable");
					host.Press(Keys.Space);
					PlayerLoader loader = WaitForPicker(host);
					// Every slot has a card, the unreadable one an empty card, and no file is left open.
					Assert.All(host.Get(game => Field<object[]>(loader, "mSaveFiles")), Assert.NotNull);
					// OpenFiles reads /proc, so this check needs Linux.
					Assert.Empty(OpenFiles(Profiles));

					// The first card, slot 0, is active, so Enter loads the written profile.
					host.Press(Keys.Enter);
					LocalPlayer player = Join(host);
					host.Do(game =>
					{
						PlayerData data = player.Player;
						Assert.Equal(LocalPlayer.PlayerState.Docked, player.State);
						Assert.NotNull(player.GetStationMenu());
						Assert.Equal(saved.Station, data.Station);
						Assert.Equal(saved.Credits, data.Credits);
						Assert.Equal(saved.XP, data.XP);
						Assert.Equal(saved.Level, data.Level);
						Assert.Equal(saved.GetResource("Iron"), data.GetResource("Iron"));
						Assert.Equal(saved.ForEachItem().Select(i => i.Name), data.ForEachItem().Select(i => i.Name));
						Assert.Equal(saved.GetShips().Select(s => s.Name), data.GetShips().Select(s => s.Name));
					});
				}
				// The folder is not cleared between hosts, so slot 0 is still saved. Right moves
				// to slot 1, which is empty.
				using (GameHost host = Start())
				{
					host.Press(Keys.Space);
					PlayerLoader loader = WaitForPicker(host);
					host.Press(Keys.Right);
					// The pad's Y, as the picker's hint says, chooses as Enter does.
					host.Do(game => GamePadManager.Player[(int)Field<LocalPlayer>(loader, "mLocalPlayer").PlayerIndex] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Y));
					LocalPlayer player = Join(host);
					Assert.Equal(LocalPlayer.PlayerState.InSpace, host.Get(game => player.State));
					// An empty slot gives a new profile, in space with the starting credits.
					Assert.Equal(PlayerData.StartingCredits, host.Get(game => player.Player.Credits));
				}
			}
			finally
			{
				Guide.IsTrialMode = true;
			}
		}

		[Fact]
		public void SettingsWrittenBySaveSettingsAreReadAtTheNextStart()
		{
			ClearProfiles();
			// The settings file is written before the host starts, so start-up is what reads it.
			Directory.CreateDirectory(Profiles);
			string settings = Path.Combine(Profiles, PlayerLoader.GetSettingsFilepath());
			try
			{
				File.WriteAllText(settings, "SETTINGS_DATA\nPORT:\t15000\nDATA_END\n");
				using (GameHost host = GameHost.Start())
				{
					// MyServices is set only once loading has finished.
					host.WaitFor(game => game.MyServices != null, what: "loading to finish");
					// A new PlayerData reports the port read at start-up, so the port is not held
					// per profile.
					Assert.Equal(15000, host.Get(game => new PlayerData(null).Port));
					// The file is deleted before SaveSettings. The second start can then find
					// 15000 only if SaveSettings wrote it.
					File.Delete(settings);
					host.Do(game => new PlayerData(null).SaveSettings());
				}
				using (GameHost host = GameHost.Start())
				{
					host.WaitFor(game => game.MyServices != null, what: "loading to finish");
					Assert.Equal(15000, host.Get(game => new PlayerData(null).Port));
				}
			}
			finally
			{
				File.Delete(settings);
			}
		}

		/// <summary>
		/// Starts with the mouse in the corner: a mouse at rest over a card of the picker selects
		/// that card on every frame.
		/// </summary>
		private static GameHost Start()
		{
			GameHost host = GameHost.StartAndSkip();
			host.Do(game => Mouse.SetPosition(0, 0));
			return host;
		}

		private static void ClearProfiles()
		{
			// Removes the folder with everything in it. A missing folder is left alone.
			if (Directory.Exists(Profiles))
				Directory.Delete(Profiles, true);
		}

		/// <summary>
		/// Joins unless a player is there, and waits until the profile has arrived.
		/// </summary>
		private static LocalPlayer Join(GameHost host)
		{
			// Space is pressed only when no player exists. After a choice in the picker the player
			// is already there and only needs to finish loading.
			if (host.Get(game => game.MyServices.Players.Count) == 0)
				host.Press(Keys.Space);
			host.WaitFor(game => game.MyServices.Players.Any(p => !p.IsLoading() && p.Enabled), what: "the profile");
			// Returns the first player, though the wait passes for any player that is loaded and
			// enabled.
			return host.Get(game => game.MyServices.Players[0]);
		}

		/// <summary>
		/// The picker renders in Update, which a game behind its fixed step runs up to 30 times
		/// between two reads of the keyboard: one update a frame here, or keys lag by seconds.
		/// </summary>
		private static PlayerLoader WaitForPicker(GameHost host)
		{
			PlayerLoader loader = null;
			// The loader is captured inside the condition, so the found instance is returned. Its
			// private state is compared by its name.
			host.WaitFor(game => (loader = game.Components.OfType<PlayerLoader>().FirstOrDefault()) != null
				&& Field<object>(loader, "mState").ToString() == "WaitingOnUser", what: "the profile picker");
			// The variable time step stays in effect for the rest of this host's life.
			host.Do(game => game.IsFixedTimeStep = false);
			return loader;
		}

		/// <summary>
		/// The files in the folder that this process holds open.
		/// </summary>
		private static string[] OpenFiles(string folder)
		{
			// Each entry in /proc/self/fd is a link to whatever the descriptor holds. Entries that
			// are not links give a null target and are dropped.
			return Directory.GetFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget).Where(target => target != null && target.StartsWith(folder)).ToArray();
		}

		/// <summary>
		/// Counts Update calls, one for each step the game runs.
		/// </summary>
		private class Counter : GameComponent
		{
			public int Updates;
			public Counter(Game game) : base(game) { }
			public override void Update(GameTime gameTime) { Updates++; }
		}

		private static T Field<T>(object owner, string name)
		{
			// Only non-public instance fields are found. T must match the field's type, or the
			// cast throws.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		/// <summary>
		/// A played profile docked at the last Planetary sector, written by its own save code.
		/// </summary>
		private static PlayerData WriteProfile(GameHost host, int slot)
		{
			// ClearProfiles may have removed the folder, and File.Create needs it.
			Directory.CreateDirectory(Profiles);
			return host.Get(game =>
			{
				PlayerData data = new PlayerData(null);
				data.Credits = 4321;
				data.IncreaseXP(300);
				data.IncreaseResource("Iron", 7);
				data.AddItem(DataManager.GetItem("Pulse Laser").Clone());
				data.AddShip((ActiveShipData)DataManager.PresetShips[1].Clone());
				// The last Planetary sector in the data, so the station differs from where a new
				// profile starts.
				data.Station = DataManager.Sectors.Last(s => s.Type == SectorData.SectorType.Planetary).Name;
				data.TimePlayed = TimeSpan.FromHours(2);
				data.SavePlayerData(File.Create(Path.Combine(Profiles, PlayerLoader.GetProfileFilepath(slot))));
				data.SaveShips(File.Create(Path.Combine(Profiles, PlayerLoader.GetShipDataFilepath(slot))));
				return data;
			});
		}
	}

	/// <summary>
	/// The rules a profile rests on, against the shipped Levels.dat and item data.
	/// </summary>
	public class ProfileRuleTests : IClassFixture<DataTests.LoadedGame>
	{
		private readonly GameHost mHost;

		/// <summary>
		/// One loaded host serves every test in this class.
		/// </summary>
		public ProfileRuleTests(DataTests.LoadedGame loaded) { mHost = loaded.Host; }

		[Fact]
		public void GradeRisesAtEachThresholdAndAttributesAndTalentsStopAtTheirCaps()
		{
			PlayerData data = mHost.Get(game => new PlayerData(null));
			for (int level = 2; level <= DataManager.GetMaxLevel(); level++)
			{
				// One XP short of the next level's total must not level up. The single point after
				// it must.
				Assert.False(data.IncreaseXP(DataManager.GetRequiredXP(level) - data.XP - 1));
				Assert.True(data.IncreaseXP(1));
				Assert.Equal(level, data.Level);
				// Each level gives one spare point, so level L has L - 1 spare.
				Assert.Equal(level - 1, data.GetAttribute("Spare"));
			}
			// Past the maximum level, XP never raises the level again.
			Assert.False(data.IncreaseXP(100000));
			Assert.Equal(DataManager.GetMaxLevel(), data.Level);

			// Nine spare points: four to reach the cap of each of the first two, then one is left.
			string[] attributes = { "Weapons", "Shield", "Armour", "Engines" };
			foreach (string attribute in attributes)
				for (int i = 0; i < PlayerData.MaxAttribute; i++)
					data.IncreaseAttribute(attribute);
			// Weapons and Shield go from 1 to 5. The last point raises Armour to 2. Engines stays
			// at 1, and Spare ends at 0.
			Assert.Equal(new[] { 5, 5, 2, 1, 0 }, attributes.Append("Spare").Select(data.GetAttribute));

			data.TimePlayed = TimeSpan.FromHours(9);
			Assert.Equal(0, data.GetTalent("Piloting"));
			// At 9 hours the Piloting talent is 0, and 10 hours is the next threshold.
			Assert.Equal(10, data.GetNextTalentThreshold("Piloting"));
			data.TimePlayed = TimeSpan.FromHours(10);
			Assert.Equal(1, data.GetTalent("Piloting"));
			data.TimePlayed = TimeSpan.FromHours(1000);
			Assert.Equal(3, data.GetTalent("Piloting"));
			// At 1000 hours the talent stays at 3, and the threshold reported is 100.
			Assert.Equal(100, data.GetNextTalentThreshold("Piloting"));
		}

		[Fact]
		public void AnItemIsUsableFromItsCertificationAndAShipFromItsGradeUp()
		{
			PlayerData fresh = mHost.Get(game => new PlayerData(null)), veteran = mHost.Get(game => new PlayerData(null));
			// The veteran is at the maximum level with two points in each attribute.
			veteran.IncreaseXP(DataManager.GetRequiredXP(DataManager.GetMaxLevel()));
			foreach (string attribute in new[] { "Weapons", "Shield", "Armour", "Engines" })
				for (int i = 0; i < 2; i++)
					veteran.IncreaseAttribute(attribute);
			// As the hangar's check and the item display have it.
			foreach (PlayerData data in new[] { fresh, veteran })
				foreach (ItemData item in DataManager.GetItems(typeof(ItemData)))
					Assert.Equal(item is TemplateShipData ? item.PointRequirement <= data.Level : data.CheckAttribute(item), item.CanUseItem(data));
		}

		[Fact]
		public void BuyingAndBuildingAreRefusedWhenShortAndTakeNothing()
		{
			PlayerData data = mHost.Get(game => new PlayerData(null));
			ItemData dear = DataManager.GetItem("Antimatter Drive");
			// The Antimatter Drive costs more than the starting credits. A refused buy changes
			// neither credits nor inventory.
			Assert.False(data.BuyItem(dear));
			Assert.Equal(PlayerData.StartingCredits, data.Credits);
			Assert.Empty(data.ForEachItem());
			Assert.True(data.BuyItem(DataManager.GetItem("Ion Thruster")));
			// The Ion Thruster costs 400.
			Assert.Equal(PlayerData.StartingCredits - 400, data.Credits);

			TemplateShipData sparrow = DataManager.Ships.First(s => s.Name == "Sparrow");
			string[] resources = { "Iron", "Aluminium", "Tungsten", "Machinery", "Electricals" };
			foreach (string metal in resources.Take(3))
				data.IncreaseResource(metal, 100);
			data.IncreaseResource("Electricals", sparrow.ElectronicRequirement);
			// Every need is met except Machinery, which is one short.
			data.IncreaseResource("Machinery", sparrow.MachineryRequirement - 1);
			int[] before = resources.Select(data.GetResource).ToArray();
			Assert.False(data.BuildShip(sparrow, 0.2f, 0.3f, 0.5f));
			// A refused build leaves every resource as it was, and only the starting ship stays.
			Assert.Equal(before, resources.Select(data.GetResource));
			Assert.Single(data.GetShips());

			data.IncreaseResource("Machinery", 1);
			Assert.True(data.BuildShip(sparrow, 0.2f, 0.3f, 0.5f));
			// The build takes metal from the resources. With 0.2 of it as Iron, Iron ends 100
			// minus half the metal requirement.
			Assert.Equal(100 - sparrow.MetalRequirement / 2, data.GetResource("Iron"));
			Assert.Equal(2, data.GetShips().Length);
		}

		[Fact]
		public void ASavedProfileReadsBackEqualAndACopiedShipKeepsItsHull()
		{
			mHost.Do(game =>
			{
				PlayerData data = new PlayerData(null);
				data.Credits = 777;
				data.IncreaseXP(1000);
				data.IncreaseAttribute("Engines");
				data.IncreaseResource("Tungsten", 3);
				data.TimePlayed = TimeSpan.FromMinutes(90);
				data.NaturalDeceleration = true;
				data.SectorVisited(DataManager.Sectors[1]);
				ArmourData armour = (ArmourData)DataManager.GetItem("Steel Plating").Clone();
				armour.CurrentHealth = 12.5f;
				data.AddItem(armour);
				data.GetShips()[0].AddCargo(DataManager.GetItem("Pulse Laser").Clone());
				data.GetShips()[0].CurrentHull = 33;

				string[] saved = Save(data);
				PlayerData copy = new PlayerData(null);
				Assert.True(copy.LoadPlayerData(new MemoryStream(Encoding.UTF8.GetBytes(saved[0]))));
				Assert.True(copy.LoadShips(new MemoryStream(Encoding.UTF8.GetBytes(saved[1]))));
				// LastPlayed survives the round trip, but each save writes a new LAST_PLAYED line.
				Assert.Equal(data.LastPlayed, copy.LastPlayed);
				string[] again = Save(copy);
				// So the profile texts are compared without that line. The ship text must match
				// exactly.
				Assert.Equal(WithoutLastPlayed(saved[0]), WithoutLastPlayed(again[0]));
				Assert.Equal(saved[1], again[1]);

				ActiveShipData ship = data.GetShips()[0], clone = (ActiveShipData)ship.Clone();
				// A cloned ship keeps its full Hull and its current hull of 33.
				Assert.Equal(new float[] { ship.Hull, 33 }, new float[] { clone.Hull, clone.CurrentHull });
			});
		}

		[Fact]
		public void AnUnreadableFileGivesFalseOrTheDefaults()
		{
			PlayerData data = mHost.Get(game => new PlayerData(null));
			string profile = mHost.Get(game => Save(data)[0]);
			// A missing DATA_END, a credits value that is not a number, and text with no header
			// each give false.
			Assert.False(Load(profile.Replace("DATA_END", "")));
			Assert.False(Load(profile.Replace("CREDITS:\t1000", "CREDITS:\tlots")));
			Assert.False(Load("not a profile"));
			// A ship file with a header and an end but no data gives false.
			Assert.False(mHost.Get(game => new PlayerData(null).LoadShips(new MemoryStream(Encoding.UTF8.GetBytes("HULL_DATA\nDATA_END\n")))));

			string settings = Path.Combine(GameHost.SaveFolder, "Profiles", PlayerLoader.GetSettingsFilepath());
			Directory.CreateDirectory(Path.GetDirectoryName(settings));
			try
			{
				File.WriteAllText(settings, "SETTINGS_DATA\nPORT:\t15000\nDATA_END\n");
				mHost.Do(game => PlayerData.LoadSettings(game));
				// LoadSettings is static, and a PlayerData made before it sees the new port, so
				// the port is shared.
				Assert.Equal(15000, data.Port);
				File.WriteAllText(settings, "SETTINGS_DATA\nPORT:\tnone\nDATA_END\n");
				mHost.Do(game => PlayerData.LoadSettings(game));
				// A port that does not parse falls back to DefaultPort.
				Assert.Equal(PlayerData.DefaultPort, data.Port);
			}
			finally
			{
				File.Delete(settings);
			}
		}

		private bool Load(string profile)
		{
			return mHost.Get(game => new PlayerData(null).LoadPlayerData(new MemoryStream(Encoding.UTF8.GetBytes(profile))));
		}

		private static string[] Save(PlayerData data)
		{
			// Each part is written to its own memory stream, and ToArray reads back everything
			// written.
			MemoryStream profile = new MemoryStream(), ships = new MemoryStream();
			data.SavePlayerData(profile);
			data.SaveShips(ships);
			return new string[] { Encoding.UTF8.GetString(profile.ToArray()), Encoding.UTF8.GetString(ships.ToArray()) };
		}

		private static string WithoutLastPlayed(string profile)
		{
			// Lines are split on '\n' only, matching the line ends the save writes.
			return string.Join("\n", profile.Split('\n').Where(line => !line.StartsWith("LAST_PLAYED:")));
		}
	}
}
