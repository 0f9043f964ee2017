using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

using SpaceSalvagerBeta.Games;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics;
using SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;

using static SpaceSalvagerBeta.Tests.GameHost;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// The station and player menus in one new profile docked at Asgard, driven by the arrow keys,
	/// Enter, Escape and the mouse. Each test starts at the station's navigation bar and sets up
	/// what it needs itself, so the tests share the game but not their outcome.
	/// </summary>
	public class MenuTests : IClassFixture<MenuTests.DockedGame>
	{
		public class DockedGame : IDisposable
		{
			public GameHost Host = GameHost.StartInSpace();
			public void Dispose() { Host.Dispose(); }
		}

		private readonly GameHost mHost;

		public MenuTests(DockedGame docked)
		{
			mHost = docked.Host;
			Dock(mHost);
		}

		[Fact]
		public void HangarBayPicksAShipFitsAndStripsItsSlotsAndLaunchesIt()
		{
			ActiveShipData ship = (ActiveShipData)DataManager.PresetShips[1].Clone();
			ItemData spare = DataManager.GetItem("Basic Deflector").Clone();
			mHost.Do(game =>
			{
				Data(game).AddShip(ship);
				Data(game).AddItem(spare);
			});
			Choose(mHost, "Hangar Bay");
			Assert.Equal(mHost.Get(game => Data(game).GetShips().Select(s => s.Name).ToArray()), mHost.Get(game => Labels(Focused(game))));
			while (mHost.Get(game => ((Item_Display)Focused(game)).GetItem() != ship))
				mHost.Press(Keys.Down);
			mHost.Press(Keys.Enter);
			Hangar_Bay hangar = mHost.Get(Hangar);
			Assert.Same(ship, hangar.Ship);

			// A click on the shield slot lists the inventory's shields; Enter fits the focused one
			// and the old shield goes to the inventory.
			ItemData old = mHost.Get(game => ship.ForEachEquipment().OfType<ShieldData>().Single());
			Click(mHost, Slot(hangar, "Shield"), 1);
			Choose(mHost, "Basic Deflector");
			mHost.Do(game =>
			{
				Assert.Same(spare, ship.ForEachEquipment().OfType<ShieldData>().Single());
				Assert.Contains(old, Data(game).ForEachItem());
				Assert.DoesNotContain(spare, Data(game).ForEachItem());
			});

			// A right click on the second weapon's slot strips it to the inventory.
			ItemData weapon = mHost.Get(game => ship.ForEachEquipment().OfType<WeaponData>().ElementAt(1));
			Click(mHost, Slot(hangar, "Weapon_1"), 3);
			mHost.Do(game =>
			{
				Assert.DoesNotContain(weapon, ship.ForEachEquipment());
				Assert.Contains(weapon, Data(game).ForEachItem());
			});

			Choose(mHost, "Launch");
			mHost.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.InSpace, 30, "the launch");
			Assert.True(mHost.Get(game => Player(game).GetPlayerShip().Template == ship && Player(game).GetStationMenu() == null));
		}

		[Fact]
		public void MarketPlaceListsEachCategoryAndBuysForTheAskedPrice()
		{
			mHost.Do(game => Data(game).Credits = 5000);
			Choose(mHost, "Market Place");
			Assert.Equal(new[] { "Engines", "Shields", "Armours", "Mass Drivers", "Lasers", "Plasma Cannons" }, mHost.Get(game => Labels(Focused(game))));

			// The plasma cannons, which the category grid once left out, list their data and are
			// bought like the rest.
			int items = mHost.Get(game => Data(game).ForEachItem().Count());
			Choose(mHost, "Plasma Cannons");
			Assert.Equal(DataManager.GetItems(typeof(PlasmaCannonData)).Select(i => i.Name).ToArray(), mHost.Get(game => ((List_Display)Focused(game)).ForEachItem().Select(i => i.Name).ToArray()));
			Assert.NotNull(mHost.Get(game => Focused(game).ForEachComponent<Data_Display>().Single().ItemFocus));
			Choose(mHost, "Plasma Cannon");
			Assert.Contains("Purchase for 1,800c ?", mHost.Get(game => Texts(Focused(game))));
			mHost.Press(Keys.Enter);
			Assert.Equal(3200, mHost.Get(game => Data(game).Credits));
			Assert.Equal("Plasma Cannon", mHost.Get(game => Data(game).ForEachItem().Skip(items).Single().Name));
		}

		[Fact]
		public void JobBoardAssignsTheFocusedOfferWhichActiveJobsThenLists()
		{
			Mission[] held = mHost.Get(game => Player(game).GetMissions());
			Choose(mHost, "Job Board");
			Mission[] offers = mHost.Get(game => game.MissionManager.GetMissions());
			mHost.Press(Keys.Enter);
			Mission offer = mHost.Get(game => Player(game).GetMissions().Except(held).Single());
			mHost.Do(game =>
			{
				Assert.Contains("Assigned", Labels(Focused(game)));
				Assert.Null(game.MissionManager.GetMissions()[Array.IndexOf(offers, offer)]);
			});

			ToPlayerMenu(mHost);
			Choose(mHost, "Active Jobs");
			Assert.Contains(offer.Destination.Name, mHost.Get(game => Labels(Focused(game))));
		}

		[Fact]
		public void ManufacturingShiftsTheMetalSharesAndBuildsTheDesign()
		{
			string[] resources = { "Aluminium", "Iron", "Tungsten", "Machinery", "Electricals" };
			int[] before = mHost.Get(game =>
			{
				foreach (string resource in resources)
					Data(game).IncreaseResource(resource, 50);
				return resources.Select(Data(game).GetResource).ToArray();
			});
			int ships = mHost.Get(game => Data(game).GetShips().Length);
			Choose(mHost, "Manufacturing");
			Choose(mHost, "Sparrow");
			Choose(mHost, "+Aluminium");
			Choose(mHost, "Manufacture");

			// 40 t of metal: 43% aluminium, 28% iron and 28% tungsten; 10 of machinery and electricals.
			Assert.Equal(new[] { 17, 11, 11, 10, 10 }, mHost.Get(game => resources.Select(r => before[Array.IndexOf(resources, r)] - Data(game).GetResource(r)).ToArray()));
			Assert.Equal("Sparrow", mHost.Get(game => Data(game).GetShips().Skip(ships).Single().Name));
			Assert.IsType<Item_Display>(mHost.Get(Focused));
		}

		[Fact]
		public void HubSaveProfileOpensTheSavePickerAndEscapeReturns()
		{
			Choose(mHost, "Hub");
			Choose(mHost, "Save Profile");
			PlayerLoader loader = null;
			mHost.WaitFor(game => (loader = game.Components.OfType<PlayerLoader>().FirstOrDefault()) != null && Field(loader, "mState").ToString() == "WaitingOnUser", 30, "the save picker");
			Assert.False(mHost.Get(game => Player(game).GetStationMenu().Enabled));
			mHost.Press(Keys.Escape);
			mHost.WaitFor(game => !game.Components.Contains(loader) && Player(game).GetStationMenu().Enabled, 30, "the picker to close");
			Assert.IsType<Hub>(mHost.Get(Focused));
		}

		[Fact]
		public void PilotLicenceSpendsASparePointAndAssetsSellsAnItemForAQuarter()
		{
			string[] attributes = { "Weapons", "Shield", "Armour", "Engines" };
			mHost.Do(game =>
			{
				Data(game).IncreaseXP(DataManager.GetRequiredXP(Data(game).Level + 1) - Data(game).XP);
				Data(game).AddItem(DataManager.GetItem("Pulse Laser").Clone());
			});
			ToPlayerMenu(mHost);
			Choose(mHost, "Pilot Licence");
			Assert.Contains("Pilot Grade " + mHost.Get(game => Data(game).Level), mHost.Get(game => Texts(Focused(game))));
			// The sheet's text is centred on the screen: as far from its top as from its bottom.
			Rectangle[] boxes = mHost.Get(game => Focused(game).ForEachComponent<TextObject>().Select(t => t.GetBoundingBox()).ToArray());
			Assert.InRange(boxes.Min(b => b.Top) + boxes.Max(b => b.Bottom), 719, 721);
			string attribute = attributes[mHost.Get(game => Focused(game).GetFocus().Y)];
			int[] points = mHost.Get(game => new[] { Data(game).GetAttribute(attribute), Data(game).GetAttribute("Spare") });
			mHost.Press(Keys.Enter);
			Assert.Equal(new[] { points[0] + 1, points[1] - 1 }, mHost.Get(game => new[] { Data(game).GetAttribute(attribute), Data(game).GetAttribute("Spare") }));

			ToPlayerMenu(mHost);
			Choose(mHost, "Assets");
			Assert.Contains("Miscellaneous", mHost.Get(game => Labels(Focused(game))));
			Choose(mHost, "Lasers");
			ItemData laser = mHost.Get(game => ((Item_Display)Focused(game)).GetItem());
			int credits = mHost.Get(game => Data(game).Credits);
			Click(mHost, mHost.Get(game => Focused(game).GetActiveButton().Position), 3);
			Assert.Contains("Sell for 150c ?", mHost.Get(game => Texts(Focused(game))));
			mHost.Press(Keys.Enter);
			Assert.Equal(credits + 150, mHost.Get(game => Data(game).Credits));
			Assert.DoesNotContain(laser, mHost.Get(game => Data(game).ForEachItem().ToArray()));
			// Leaving the list built again after the sale returns to the categories.
			Assert.IsType<Item_Display>(mHost.Get(Focused));
			mHost.Press(Keys.Escape);
			Assert.IsType<Assets_Menu>(mHost.Get(Focused));
		}

		[Fact]
		public void FocusSkipsTheEmptyCellsOfTheMapAndOfTheLicencesMaxedAttribute()
		{
			ToPlayerMenu(mHost);
			Choose(mHost, "Constellation Map");
			Choose(mHost, "Inner Ring");
			// Alfheim (2, 1), Muspel (4, 1), Midgard (4, 3) and the Outer Ring (6, 4) have empty
			// cells between them.
			Assert.Equal("Alfheim", mHost.Get(game => Label(Focused(game).GetActiveButton())));
			foreach (Tuple<Keys, string> step in new[] { Tuple.Create(Keys.Right, "Muspel"), Tuple.Create(Keys.Down, "Midgard"), Tuple.Create(Keys.Right, "Outer Ring") })
			{
				mHost.Press(step.Item1);
				Assert.Equal(step.Item2, mHost.Get(game => Label(Focused(game).GetActiveButton())));
			}

			// Armour at its cap leaves its "+5% Increase" cell empty while points are spare.
			mHost.Do(game =>
			{
				while (Data(game).GetAttribute("Armour") < PlayerData.MaxAttribute || Data(game).GetAttribute("Spare") == 0)
					if (Data(game).GetAttribute("Spare") == 0)
						Data(game).IncreaseXP(DataManager.GetRequiredXP(Data(game).Level + 1) - Data(game).XP);
					else
						Data(game).IncreaseAttribute("Armour");
			});
			ToPlayerMenu(mHost);
			Choose(mHost, "Pilot Licence");
			Assert.Null(mHost.Get(game => Focused(game).GetDisplay()[0, 2]));
			mHost.Press(Keys.Down);
			mHost.Press(Keys.Down);
			Assert.Equal(new Point(0, 3), mHost.Get(game => Focused(game).GetFocus()));
			mHost.Press(Keys.Up);
			Assert.Equal(new Point(0, 1), mHost.Get(game => Focused(game).GetFocus()));
		}

		[Fact]
		public void TooFewCreditsOnlyBeepAtTheMarketAndAtTheRepairPrompt()
		{
			int items = mHost.Get(game => { Data(game).Credits = 0; return Data(game).ForEachItem().Count(); });
			Choose(mHost, "Market Place");
			Choose(mHost, "Engines");
			mHost.Press(Keys.Enter);
			Assert.IsType<List_Display>(mHost.Get(Focused));
			Assert.Equal(items, mHost.Get(game => Data(game).ForEachItem().Count()));
			mHost.Press(Keys.Escape);
			mHost.Press(Keys.Escape);

			ActiveShipData ship = OpenHangar(mHost).Ship;
			mHost.Do(game => ship.CurrentHull = ship.Hull - 20);
			Choose(mHost, "Fix Hull");
			mHost.Press(Keys.Enter);
			Assert.Equal(new float[] { 0, ship.Hull - 20 }, mHost.Get(game => new float[] { Data(game).Credits, ship.CurrentHull }));
		}

		[Fact]
		public void AFittingRefusedByItsAttributeCheckStaysInTheInventory()
		{
			mHost.Do(game => Data(game).AddItem(DataManager.GetItem("Heavy Deflector").Clone()));
			Hangar_Bay hangar = OpenHangar(mHost);
			ItemData old = mHost.Get(game => hangar.Ship.ForEachEquipment().OfType<ShieldData>().Single());
			Click(mHost, Slot(hangar, "Shield"), 1);
			Choose(mHost, "Heavy Deflector");
			// The old shield stays fitted, the refused one in the inventory, and the list stays open.
			mHost.Do(game =>
			{
				Assert.Same(old, hangar.Ship.ForEachEquipment().OfType<ShieldData>().Single());
				Assert.Contains("Heavy Deflector", Data(game).ForEachItem().Select(i => i.Name));
				Assert.Contains("Heavy Deflector", Labels(Focused(game)));
			});
		}

		[Fact]
		public void RepairsChargeTwoAnArmourPointAndFiveAHullPointAndRestoreAndEmptyWeaponSlotsShowTheirNumber()
		{
			Hangar_Bay hangar = OpenHangar(mHost);
			ActiveShipData ship = hangar.Ship;
			ArmourData armour = mHost.Get(game =>
			{
				Data(game).Credits = 1000;
				ship.CurrentHull = ship.Hull - 20;
				ArmourData fitted = ship.ForEachEquipment().OfType<ArmourData>().Single();
				fitted.CurrentHealth = fitted.GetHealth(Data(game)) - 30;
				return fitted;
			});
			Choose(mHost, "Fix Armour");
			Assert.Contains("Fix for 60c ?", mHost.Get(game => Texts(Focused(game))));
			mHost.Press(Keys.Enter);
			Assert.Equal(new float[] { 940, armour.GetHealth(mHost.Get(Data)) }, mHost.Get(game => new float[] { Data(game).Credits, armour.CurrentHealth }));
			Choose(mHost, "Fix Hull");
			Assert.Contains("Fix for 100c ?", mHost.Get(game => Texts(Focused(game))));
			mHost.Press(Keys.Enter);
			Assert.Equal(new float[] { 840, ship.Hull }, mHost.Get(game => new float[] { Data(game).Credits, ship.CurrentHull }));

			Dictionary<string, DrawableObject> slots = (Dictionary<string, DrawableObject>)Field(hangar, "mSlots");
			int fitted = mHost.Get(game => ship.ForEachEquipment().OfType<WeaponData>().Count());
			Assert.True(fitted < ship.MaxWeapons);
			for (int i = fitted; i < ship.MaxWeapons; i++)
				Assert.Equal((i + 1).ToString(), mHost.Get(game => Label(slots["Weapon_" + i])));
		}

		[Fact]
		public void SwitchProfileIsOfferedOnlyOutsideTheTrial()
		{
			ToPlayerMenu(mHost);
			Assert.DoesNotContain("Switch Profile", mHost.Get(game => Labels(Focused(game))));
			mHost.Press(Keys.Escape);
			Guide.IsTrialMode = false;
			try
			{
				ToPlayerMenu(mHost);
				Assert.Contains("Switch Profile", mHost.Get(game => Labels(Focused(game))));
			}
			finally
			{
				Guide.IsTrialMode = true;
			}
		}

		/// <summary>
		/// Docks by holding Left Alt by the station if in space, then closes with Escape whatever an
		/// earlier test left open, down to the station's navigation bar.
		/// </summary>
		private static void Dock(GameHost host)
		{
			if (host.Get(game => Player(game).State == LocalPlayer.PlayerState.InSpace))
			{
				host.Do(game => Player(game).GetPlayerShip().Position = Station(game).Position + new Vector2(100, 0));
				host.Hold(Keys.LeftAlt);
				host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.Docked, 90, "docking");
				host.Release(Keys.LeftAlt);
			}
			for (int i = 0; i < 10 && host.Get(game => game.Components.OfType<PlayerLoader>().Any() || Player(game).GetPlayerMenu() != null || Player(game).GetStationMenu().IsInMenu()); i++)
				host.Press(Keys.Escape);
			Assert.IsType<SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics.Navigation_Bar>(host.Get(Focused));
		}

		/// <summary>
		/// Escape until the player menu's bar takes the keys: it opens the menu and leaves the
		/// sub-menus one by one.
		/// </summary>
		internal static void ToPlayerMenu(GameHost host)
		{
			for (int i = 0; i < 6 && !host.Get(game => Player(game).GetPlayerMenu() != null && Focused(game) is SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics.Navigation_Bar); i++)
				host.Press(Keys.Escape);
		}

		/// <summary>
		/// Opens the Hangar Bay on the first ship, through the ship picker when there are several.
		/// </summary>
		private static Hangar_Bay OpenHangar(GameHost host)
		{
			Choose(host, "Hangar Bay");
			if (host.Get(game => Focused(game) is Item_Display))
				host.Press(Keys.Enter);
			return host.Get(Hangar);
		}

		private static Hangar_Bay Hangar(WindowsGame game) => Focused(game).ForEachComponent<Hangar_Bay>().Single();

		private static Vector2 Slot(Hangar_Bay hangar, string name) => ((Dictionary<string, DrawableObject>)Field(hangar, "mSlots"))[name].Position;

		/// <summary>
		/// Moves the pointer over the point and clicks the button there (1 left, 3 right) through the
		/// X server, as a player's mouse does.
		/// </summary>
		internal static void Click(GameHost host, Vector2 at, int button)
		{
			Point point = new Point((int)Math.Round(at.X), (int)Math.Round(at.Y));
			host.Do(game => Mouse.SetPosition(point.X, point.Y));
			host.WaitFor(game => GamePadManager.MouseState.Position == point, 10, "the pointer");
			foreach (string action in new[] { "mousedown", "mouseup" })
			{
				Process.Start("xdotool", action + " " + button).WaitForExit();
				ButtonState state = action == "mousedown" ? ButtonState.Pressed : ButtonState.Released;
				host.WaitFor(game => (button == 1 ? GamePadManager.MouseState.LeftButton : GamePadManager.MouseState.RightButton) == state, 10, action);
				host.Frames(2);
			}
		}

		/// <summary>
		/// Moves the focus of the menu the keys reach onto the button with this label with the arrow
		/// keys and presses Enter.
		/// </summary>
		internal static void Choose(GameHost host, string label)
		{
			for (int i = 0; i < 12; i++)
			{
				Keys key = host.Get(game =>
				{
					ButtonMenu menu = Focused(game);
					DrawableObject[,] display = menu.GetDisplay();
					if (Label(menu.GetActiveButton()) == label)
						return Keys.Enter;
					for (int y = 0; y < display.GetLength(1); y++)
						for (int x = 0; x < display.GetLength(0); x++)
							if (Label(display[x, y]) == label)
								return x > menu.GetFocus().X ? Keys.Right : x < menu.GetFocus().X ? Keys.Left : y > menu.GetFocus().Y ? Keys.Down : Keys.Up;
					throw new Exception(label + " is not offered by " + menu.GetType().Name);
				});
				host.Press(key);
				if (key == Keys.Enter)
					return;
			}
			throw new Exception("The focus did not reach " + label);
		}

		/// <summary>
		/// The button menu the keys reach: the newest enabled one of the player menu while it is
		/// open, otherwise of the station menu.
		/// </summary>
		internal static ButtonMenu Focused(WindowsGame game)
		{
			RootMenu root = (RootMenu)Player(game).GetPlayerMenu() ?? Player(game).GetStationMenu();
			return root?.FindObjectByType(typeof(ButtonMenu)).Cast<ButtonMenu>().LastOrDefault(m => m.Enabled);
		}

		/// <summary>
		/// A button's text, or the first name written on an icon.
		/// </summary>
		private static string Label(DrawableObject button) => button?.ForEachComponent<Text>().Select(t => t.RenderText).FirstOrDefault();

		internal static string[] Labels(ButtonMenu menu) => menu.GetDisplay().Cast<DrawableObject>().Where(b => b != null).Select(Label).ToArray();

		private static string[] Texts(ButtonMenu menu) => menu.ForEachComponent<TextObject>().Select(Label).ToArray();

		private static PlayerData Data(WindowsGame game) => Player(game).Player;

		private static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	/// <summary>
	/// The player menu opened with Escape in space; Exit Game ends the game, so it has its own.
	/// </summary>
	public class InSpaceMenuTests
	{
		[Fact]
		public void EscapeInSpaceShowsTheShipFlownSetsADestinationTheHudFollowsAndExitGameQuits()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				MenuTests.ToPlayerMenu(host);
				Assert.False(host.Get(game => Player(game).GetHUD().Visible));
				MenuTests.Choose(host, "Ship Panel");
				Assert.True(host.Get(game => Player(game).GetPlayerMenu().FindObjectByType(typeof(Hangar_Bay)).Cast<Hangar_Bay>().Single().Ship == Player(game).GetPlayerShip().Template));

				// The destination's route shows on the HUD, hidden while the menu is open.
				MenuTests.ToPlayerMenu(host);
				MenuTests.Choose(host, "Constellation Map");
				MenuTests.Choose(host, "Outer Ring");
				MenuTests.Choose(host, "Vanaheim");
				Assert.Equal("Vanaheim", host.Get(game => Player(game).Destination));
				Assert.Contains(host.Get(game => ((List<MapPointer>)typeof(MapDisplay).GetField("mMapPointers", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(Player(game).GetHUD().FindComponent(typeof(MapDisplay)))).Select(p => p.Text).ToArray()), t => t != null && t.EndsWith("Destination - Vanaheim"));

				// Yes quits: Enter is let go as the game exits, before SDL closes.
				MenuTests.ToPlayerMenu(host);
				MenuTests.Choose(host, "Exit Game");
				Assert.Contains("Are you sure?", host.Get(game => MenuTests.Focused(game).ForEachComponent<TextObject>().Select(t => t.RenderComponent.RenderText).ToArray()));
				ManualResetEventSlim exited = new ManualResetEventSlim();
				host.Do(game => game.Exiting += (sender, args) => { GameHost.PushKey(0x301, Keys.Enter); exited.Set(); });
				GameHost.PushKey(0x300, Keys.Enter);
				Assert.True(exited.Wait(TimeSpan.FromSeconds(30)), "Exit Game quits");
			}
		}
	}
}
