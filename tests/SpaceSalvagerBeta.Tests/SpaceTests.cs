using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Games;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.GameObjects.Controllers;
using SpaceSalvagerBeta.Objects.HUDLibrary;
using SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay;
using SpaceSalvagerBeta.Objects.Menus.StationMenu;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;

using static SpaceSalvagerBeta.Tests.GameHost;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// The jobs in space, each from a new profile in its first ship in Asgard, and the rules they
	/// rest on. Mouse and keys reach the controllers through GamePadManager's state or SDL.
	/// </summary>
	public class SpaceTests
	{
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		private static SpaceShip Ship(WindowsGame game) => Player(game).GetPlayerShip();
		private static Space Sector(WindowsGame game) => Player(game).ComponentOwner;
		private static T Find<T>(WindowsGame game) where T : class => Sector(game).FindObjectByType(typeof(T)).OfType<T>().FirstOrDefault();
		private static JumpGate Gate(WindowsGame game, string to) => Sector(game).FindObjectByType(typeof(JumpGate)).Cast<JumpGate>().Single(g => g.Destination == to);
		private static object Field(object owner, string name) => (owner as Type ?? owner.GetType()).GetField(name, Private).GetValue(owner is Type ? null : owner);

		/// <summary>
		/// The music tracks fading in or playing.
		/// </summary>
		private static string[] Music()
		{
			var tracks = (Dictionary<string, SoundEffectInstance>)Field(typeof(SoundManager), "mMusic");
			return ((IList)Field(typeof(SoundManager), "mMusicEffector")).Cast<object>()
				.Where(e => (float)e.GetType().GetProperty("TargetVolume").GetValue(e) > 0)
				.Select(e => tracks.First(t => t.Value == e.GetType().GetProperty("SoundEffect").GetValue(e)).Key).ToArray();
		}

		/// <summary>
		/// Hands the controllers this mouse and these keys for the given frames, as GamePadManager
		/// would read them; the wheel turns by wheelStep each frame.
		/// </summary>
		private static void Input(GameHost host, int frames, Point mouse, bool left = false, bool right = false, int wheelStep = 0, params Keys[] keys)
		{
			FieldInfo state = typeof(GamePadManager).GetField("mMouseState", Private);
			for (int i = 1; i <= frames; i++)
			{
				int wheel = wheelStep * i;
				host.Do(game =>
				{
					state.SetValue(null, new MouseState(mouse.X, mouse.Y, wheel, left ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
						right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released));
					GamePadManager.KeyboardState = new KeyboardState(keys);
				});
			}
		}

		/// <summary>
		/// Jumps the player by the program's own call, as a finished jump effect does.
		/// </summary>
		private static void JumpTo(GameHost host, string sector)
		{
			host.Do(game => Sector(game).JumpPlayer(Player(game), sector));
			Assert.Equal(sector, host.Get(game => Sector(game).Sector.Name));
		}

		[Fact]
		public void FlyTurnsTowardTheMouseThrustsBoostsTogglesDeceleratorsAndZooms()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// The real pointer, which the game also reads each frame, rests on the ship.
				host.Do(game => Mouse.SetPosition(640, 360));
				host.WaitFor(game => Mouse.GetState().Position == new Point(640, 360));
				// The mouse above the centre of the screen with the left button: the ship turns up
				// and thrusts.
				Input(host, 30, new Point(640, 100), left: true);
				Assert.Equal(Tools.Vector2ToRadians(new Vector2(0, -1)), host.Get(game => Ship(game).TargetRotation), 3);
				Assert.True(host.Get(game => Ship(game).Rotation < -0.1f && Ship(game).Velocity.Length() > 1), "the ship turns and moves");
				// The pointer right on the ship gives no new heading: the ship keeps the one it had.
				Input(host, 5, new Point(640, 360), left: true);
				Assert.Equal(Tools.Vector2ToRadians(new Vector2(0, -1)), host.Get(game => Ship(game).TargetRotation), 3);

				// The right button boosts: two and a half times the engine's power, paid from the
				// shield.
				float shield = host.Get(game => Ship(game).GetEquipment<Shield>().Health);
				Input(host, 5, new Point(640, 100), left: true, right: true);
				Assert.True(host.Get(game => Ship(game).Power == Ship(game).GetEquipment<Engine>().EngineOutput * 2.5f));
				Assert.True(host.Get(game => Ship(game).GetEquipment<Shield>().Health) < shield - 20, "boost drains the shield");

				host.Press(Keys.LeftShift);
				Assert.True(host.Get(game => Player(game).Player.NaturalDeceleration && Ship(game).Friction == 0f));
				Assert.Contains("Decelerators Disengaged", host.Get(Messages));
				host.Press(Keys.LeftShift);
				Assert.True(host.Get(game => !Player(game).Player.NaturalDeceleration && Ship(game).Friction == 0.99f));
				Assert.Contains("Decelerators Engaged", host.Get(Messages));

				// '-' and the wheel turned back zoom out, '+' and the wheel turned forward zoom in,
				// between a half and one.
				Func<WindowsGame, float> zoom = game => Sector(game).ForEachCamera().First().Zoom;
				Assert.Equal(1f, host.Get(zoom));
				Input(host, 12, new Point(640, 100), keys: Keys.OemMinus);
				float outByKey = host.Get(zoom);
				Assert.InRange(outByKey, 0.5f, 0.9f);
				Input(host, 6, new Point(640, 100), wheelStep: -120);
				Assert.InRange(host.Get(zoom), 0.5f, outByKey - 0.05f);
				Input(host, 6, new Point(640, 100), wheelStep: 120);
				Input(host, 60, new Point(640, 100), keys: Keys.OemPlus);
				Assert.Equal(1f, host.Get(zoom));
			}
		}

		[Fact]
		public void TutorialPromptsFollowEachOtherToCallibrationComplete()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Func<WindowsGame, string> prompt = game =>
				{
					HUDComponent tutorial = Player(game).GetHUD()?.FindComponent(typeof(Tutorial));
					if (tutorial == null)
						return null;
					object steps = Field(tutorial, "mTutorialData");
					object step = steps.GetType().GetMethod("Peek").Invoke(steps, null);
					return (string)step.GetType().GetProperty("Message").GetValue(step);
				};
				Action<string> next = expected => host.WaitFor(game => prompt(game) == expected, 20, expected);

				Assert.Equal("Press R", host.Get(prompt));
				host.Press(Keys.R);
				next("Press Left-Shift");
				host.Press(Keys.LeftShift);
				next("Press Left-Shift Again");
				host.Press(Keys.LeftShift);
				next("Press R Again");
				host.Press(Keys.R);
				next("Press Space");
				host.Press(Keys.Space);
				next("Press Escape");
				host.Press(Keys.Escape);
				next("Press R Again");
				Assert.NotNull(host.Get(game => Player(game).GetPlayerMenu()));
				host.Press(Keys.Escape);
				host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.InSpace, 20, "the menu to close");
				host.Press(Keys.R);
				next("Fly to Station (Left Button)");

				// Inside the station's reach, but far enough that the tractor beam does not dock the
				// ship at once.
				host.Do(game => Ship(game).Position = Station(game).Position + new Vector2(500, 0));
				next("Press and Hold Left-Alt");
				host.Hold(Keys.LeftAlt);
				host.WaitFor(game => prompt(game) == null, 20, "the tutorial to end");
				Assert.Contains("Callibration Complete", host.Get(Messages));
				host.Release(Keys.LeftAlt);
			}
		}

		[Fact]
		public void PiratesAttackShotsHitAndKillsGiveExpAndLevelUp()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// Two pirates as a Pirates sector spawns them (here at once, on the game thread): one
				// held still 300 ahead, the other let loose 400 behind.
				SpaceShip[] pirates = host.Get(game =>
				{
					Sector(game).AddFighters(2, 0, false);
					SpaceShip[] p = Sector(game).FindObjectByType(typeof(SpaceShip)).Cast<SpaceShip>().Where(s => s.GetController() is AIController).ToArray();
					p[0].GetController().Enabled = false;
					p[0].Position = Ship(game).Position + new Vector2(300, 0);
					p[1].Position = Ship(game).Position - new Vector2(400, 0);
					return p;
				});
				// Aiming leads a target crossing the line: shots at 500 against 300 across go 400 along it.
				Assert.Equal((float)Math.Atan2(300, 400), host.Get(game => pirates[0].FindAttackAngle(pirates[0].Position + new Vector2(300, 0), new Vector2(0, 300), 500)), 3);
				Vector3 health = host.Get(game => pirates[0].GetHealth());
				float shield = host.Get(game => Ship(game).GetEquipment<Shield>().Health);

				// With the pointer on the one ahead, held Space fires the fitted mass driver at it; the
				// one behind attacks.
				host.Do(game => Mouse.SetPosition(940, 360));
				host.WaitFor(game => GamePadManager.MouseState.Position == new Point(940, 360), 10, "the pointer");
				host.Hold(Keys.Space);
				host.WaitFor(game => pirates[0].GetHealth().Length() < health.Length(), 60, "the shots to hit");
				host.Release(Keys.Space);
				host.WaitFor(game => Ship(game).GetEquipment<Shield>().Health < shield, 60, "the pirate to attack");
				Assert.Contains("Low_Action", host.Get(game => Music()));

				// A kill gives its XP; one that reaches the next grade's total gives a level.
				int[] gained = host.Get(game =>
				{
					PlayerData data = Player(game).Player;
					int xp = data.XP;
					pirates[0].Damage(100000, DamageType.Mass, pirates[0].Position, Ship(game));
					return new[] { data.XP - xp, data.Level };
				});
				Assert.True(gained[0] > 0);
				Assert.Contains("+" + gained[0] + " EXP", host.Get(Messages));
				bool levelled = host.Get(game =>
				{
					PlayerData data = Player(game).Player;
					data.IncreaseXP(DataManager.GetRequiredXP(data.Level + 1) - data.XP - 1);
					pirates[1].Damage(100000, DamageType.Mass, pirates[1].Position, Ship(game));
					return data.Level == gained[1] + 1 && Messages(game).Contains("Level Up!");
				});
				Assert.True(levelled, "Level Up!");
			}
		}

		[Fact]
		public void RTogglesPointersAndRingsThatNameTheRouteAndRadiationWarnsOutsideTheSector()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Func<WindowsGame, bool[]> shown = game => new[] { Player(game).GetHUD().FindComponent(typeof(MapDisplay)).Visible, Player(game).GetHUD().FindComponent(typeof(CentralOverlay)).Visible };
				Func<WindowsGame, List<MapPointer>> pointers = game => (List<MapPointer>)Field(Player(game).GetHUD().FindComponent(typeof(MapDisplay)), "mMapPointers");
				Func<WindowsGame, string[]> named = game => pointers(game).Select(p => p.Text).Where(t => t != "").OrderBy(t => t).ToArray();
				Assert.Equal(new[] { false, false }, host.Get(shown));
				host.Press(Keys.R);
				Assert.Equal(new[] { true, true }, host.Get(shown));
				Assert.Equal(new[] { "Alfheim", "Ginnung", "Midgard", "Station" }, host.Get(named));

				// Away from the station the gates on the routes say where they lead, one pointer an
				// object.
				host.Do(game => Player(game).SetDestination(DataManager.GetSector("Muspel")));
				JumpTo(host, "Alfheim");
				Assert.Equal(new[] { "Asgard\nStation - Asgard", "Muspel\nDestination - Muspel" }, host.Get(named));
				Assert.True(host.Get(game => pointers(game).GroupBy(p => p.Target).All(g => g.Count() == 1)));

				// Outside the sector's sphere: the warning replaces the pointers and radiation eats
				// the shield.
				float shield = host.Get(game => { Ship(game).Position = new Vector2(Sector(game).OuterSphere.Radius + 500, 0); return Ship(game).GetEquipment<Shield>().Health; });
				host.WaitFor(game => ((MapWarning)Field(Player(game).GetHUD().FindComponent(typeof(MapDisplay)), "mRadiationWarning")).Visible, 20, "the warning");
				host.WaitFor(game => Ship(game).GetEquipment<Shield>().Health < shield, 20, "radiation damage");
				host.Do(game => Ship(game).Position = Vector2.Zero);

				host.Press(Keys.R);
				Assert.Equal(new[] { false, false }, host.Get(shown));
			}
		}

		[Fact]
		public void ShotAsteroidDropsLootThatFillsResourcesAndCargoWhichDockingMovesToTheInventory()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// An asteroid just ahead of the ship, shot with Space until it drops metal.
				host.Do(game =>
				{
					Asteroid rock = new Asteroid(Ship(game).Position + new Vector2(250, 0), Sector(game));
					Sector(game).AddGameObject(rock);
				});
				Input(host, 120, new Point(940, 360), keys: Keys.Space);
				host.WaitFor(game => Find<Loot>(game) != null, 30, "loot");

				// Flying over each drop collects it.
				int[] before = host.Get(game => new[] { "Iron", "Aluminium", "Tungsten" }.Select(Player(game).Player.GetResource).ToArray());
				host.WaitFor(game =>
				{
					Loot loot = Find<Loot>(game);
					// Just ahead of the drifting loot, which then runs into the ship.
					if (loot != null)
						Ship(game).Position = loot.Position + loot.Velocity * 0.1f;
					return loot == null;
				}, 30, "the loot to be collected");
				int[] after = host.Get(game => new[] { "Iron", "Aluminium", "Tungsten" }.Select(Player(game).Player.GetResource).ToArray());
				Assert.True(after.Sum() > before.Sum(), "metal in the resources");

				// An item drop goes into the cargo, and docking moves it to the inventory.
				host.Do(game => Sector(game).AddGameObject(new Loot(0, "MetalThumb", Color.White, new ResourceData(DataManager.GetItem("Basic Deflector")), Ship(game).Position, Sector(game))));
				host.WaitFor(game => Ship(game).GetCargo().Any(i => i.Name == "Basic Deflector"), 30, "the cargo");
				Assert.Contains("+Basic Deflector", host.Get(Messages));
				host.Do(game => Ship(game).Position = Station(game).Position);
				host.Hold(Keys.LeftAlt);
				host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.Docked, 30, "docking");
				host.Release(Keys.LeftAlt);
				Assert.Equal(new[] { "Basic Deflector" }, host.Get(game => Player(game).Player.ForEachItem().Select(i => i.Name).ToArray()));
				Assert.Empty(host.Get(game => Player(game).Player.GetShips()[0].ForEachCargo().ToArray()));
			}
		}

		[Fact]
		public void HoldingLeftAltByTheStationDocksIntoTheStationMenuWithMenuMusic()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game => Ship(game).Position = Station(game).Position + new Vector2(100, 0));
				host.Hold(Keys.LeftAlt);
				host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.Docked, 90, "docking");
				host.Release(Keys.LeftAlt);
				Assert.True(host.Get(game => Player(game).GetStationMenu() != null && Player(game).GetHUD() == null && Player(game).GetPlayerShip() == null));
				Assert.Equal("Asgard", host.Get(game => Player(game).Player.Station));
				Assert.Equal(new[] { "Menu_Music" }, host.Get(game => Music()));
			}
		}

		[Fact]
		public void HoldingLeftAltAtAGateJumpsToTheGateLeadingBackAndTakesTheFeeToTheNearestStation()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Action<string, string> jump = (to, from) =>
				{
					// Left Alt held, at rest by the gate (a ship drifting away from it is not caught by
					// the beam), until the gate takes the fee.
					Func<WindowsGame, int> hold = game =>
					{
						Ship(game).Position = Gate(game, to).Position + new Vector2(4, 0);
						Ship(game).ForceImmediateHalt();
						GamePadManager.KeyboardState = new KeyboardState(Keys.LeftAlt);
						return Player(game).Player.Credits;
					};
					int credits = host.Get(game => Player(game).Player.Credits);
					host.WaitFor(game => hold(game) != credits, 30, "the jump to start");
					host.WaitFor(game => Sector(game).Sector.Name == to, 90, "the jump");
					Assert.True(host.Get(game => Vector2.Distance(Ship(game).Position, Gate(game, from).Position) < 100), "arrives at the gate back");
					Assert.True(host.Get(game => Ship(game).GetController().Enabled && Ship(game).RenderComponent.Fade == 1));
				};

				// Ymir's nearest station, Vanaheim, is two jumps away: 10. Jotunheim is next to it: 5.
				foreach (string sector in new[] { "Midgard", "Vanaheim", "Jotunheim", "Ymir" })
					JumpTo(host, sector);
				Assert.Equal(1000, host.Get(game => Player(game).Player.Credits));
				jump("Jotunheim", "Ymir");
				Assert.Equal(990, host.Get(game => Player(game).Player.Credits));
				jump("Vanaheim", "Jotunheim");
				Assert.Equal(985, host.Get(game => Player(game).Player.Credits));
			}
		}

		[Fact]
		public void ExitWhileASectorsPiratesAreBeingMadeDisposesTheGame()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// Arriving in Muspel, a Pirates sector, makes its pirates on a worker; the game ends
				// before they are all there.
				JumpTo(host, "Alfheim");
				JumpTo(host, "Muspel");
				Assert.True(host.Get(game =>
				{
					game.Exit();
					return Sector(game).FindObjectByType(typeof(SpaceShip)).Count(s => ((SpaceShip)s).GetController() is AIController) < (int)typeof(Space).GetMethod("GetObjectCount", Private).Invoke(Sector(game), null);
				}), "pirates still being made");
				Assert.True(host.Ended(10), "Run returned and Dispose completed");
			}
		}

		[Fact]
		public void DeathDocksWithTheShipsLeftThenRestartsToTheJoinPrompt()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Func<WindowsGame, string> text = game => (string)Field(Player(game), "mDisplayText");
				Action<WindowsGame> die = game => Ship(game).Damage(100000, DamageType.Mass, Ship(game).Position, Ship(game));
				host.Do(game => Player(game).Player.AddShip((ActiveShipData)DataManager.PresetShips[0].Clone()));
				SpaceShip lost = host.Get(game => { Sector(game).AddFighters(1, 0, false); return Ship(game); });

				host.Do(die);
				Assert.Equal(LocalPlayer.PlayerState.Ended, host.Get(game => Player(game).State));
				Assert.StartsWith("To Station (Press Enter", host.Get(text));

				// A shot still flying from the lost ship kills a pirate: the kill counts, with no HUD to
				// show it.
				int xp = host.Get(game => Player(game).Player.XP);
				host.Do(game =>
				{
					SpaceShip pirate = Sector(game).FindObjectByType(typeof(SpaceShip)).Cast<SpaceShip>().First(s => s.GetController() is AIController);
					pirate.Damage(100000, DamageType.Mass, pirate.Position, lost);
				});
				Assert.True(host.Get(game => Player(game).Player.XP) > xp);
				host.Press(Keys.Enter);
				host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.Docked && Player(game).GetStationMenu() != null, 30, "the station");
				Assert.Single(host.Get(game => Player(game).Player.GetShips()));

				host.Do(Launch);
				host.Do(die);
				Assert.StartsWith("Re-Start (Press Enter", host.Get(text));
				host.Press(Keys.Enter);
				host.WaitFor(game => game.MyServices.Players.Count == 0, 30, "the join prompt");
			}
		}

		[Fact]
		public void AnOffCentreHitSpinsTwoBodiesOppositeWaysAPushWithNoDirectionLeavesOneStillAndOrbitsCircleTheirCentre()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// Two asteroids in view (only objects on screen are updated), apart from each other and
				// the ship.
				Asteroid[] rocks = host.Get(game => new[] { -300, 300 }.Select(x =>
				{
					Asteroid rock = new Asteroid(Ship(game).Position + new Vector2(x, 200), Sector(game));
					Sector(game).AddGameObject(rock);
					return rock;
				}).ToArray());
				host.WaitFor(game => rocks.All(r => r.CollisionComponent.Enabled), 20, "the shapes");

				// The first, moving, meets the second still one at a point above the line between them.
				float[] spins = host.Get(game =>
				{
					foreach (Asteroid rock in rocks)
						rock.ForceImmediateHalt();
					rocks[0].Velocity = new Vector2(100, 0);
					rocks[0].Touch(rocks[1], (rocks[0].Position + rocks[1].Position) * 0.5f + new Vector2(0, -30), new Vector2(1, 0));
					return new[] { rocks[0].AngularVelocity, rocks[1].AngularVelocity };
				});
				Assert.True(spins[0] != 0 && Math.Sign(spins[0]) == -Math.Sign(spins[1]), "spins " + spins[0] + " and " + spins[1]);

				// A drop told to move toward its own position gets no force and stays where it is.
				Loot drop = host.Get(game =>
				{
					Loot loot = new Loot(0, "MetalThumb", Color.White, new ResourceData(ResourceType.Iron, 7), Ship(game).Position + new Vector2(0, -250), Sector(game));
					Sector(game).AddGameObject(loot);
					return loot;
				});
				Vector2 at = host.Get(game =>
				{
					drop.ForceImmediateHalt();
					drop.MoveToward(drop.Position);
					return drop.Position;
				});
				host.Frames(3);
				Assert.Equal(at, host.Get(game => drop.Position));

				// A quarter of the way round an orbit of 100 about (5000, 0) is 100 below that centre.
				Vector2 orbit = host.Get(game =>
				{
					Interactable body = new Interactable(100, new Vector2(5000, 0), 0.1f, 0, Sector(game), Color.Green);
					body.ForceCycle(0.25f);
					return body.Position;
				});
				Assert.Equal(5000, orbit.X, 2);
				Assert.Equal(100, orbit.Y, 2);
			}
		}

		[Fact]
		public void AResourcesCollisionCoversItsLargestFrameAndKeepsItsShapeThroughAnEmptyFrame()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// An asteroid drawn from a sheet of three 32-pixel frames: a small square, a full one,
				// nothing, in view. Its long frame time holds the first frame until the test moves it on.
				Asteroid rock = host.Get(game =>
				{
					Texture2D sheet = new Texture2D(game.GraphicsDevice, 96, 32) { Name = "three_frames" };
					sheet.SetData(Enumerable.Range(0, 96 * 32).Select(i => (i % 96 < 32 ? i % 96 >= 12 && i % 96 < 20 && i / 96 >= 12 && i / 96 < 20 : i % 96 < 64) ? Color.White : Color.Transparent).ToArray());
					Asteroid r = new Asteroid(Ship(game).Position + new Vector2(0, 250), Sector(game));
					r.RenderComponent = new SpriteAnimation(1000f, sheet, r, new Rectangle(0, 0, 96, 32), new Rectangle(0, 0, 32, 32), 0.5f, Vector2.One, Color.White, SpriteEffects.None, 0f);
					Sector(game).AddGameObject(r);
					return r;
				});
				host.WaitFor(game => rock.CollisionComponent.Enabled, 20, "the shape");

				// The broad-phase circle is the full square's (20), not the small one's (8).
				float radius = host.Get(game => rock.CollisionComponent.CircularRadius);
				Assert.InRange(radius, 19f, 21f);

				// The empty frame keeps the shape and circle the asteroid had, and its update throws
				// nothing (the game logs what a tick throws, and makes its log at the first line).
				Func<int> thrown = () => File.Exists(WindowsGame.LogFile) ? File.ReadLines(WindowsGame.LogFile).Count(line => line.Contains("KeyNotFoundException")) : 0;
				int before = thrown();
				host.Do(game => ((SpriteAnimation)rock.RenderComponent).Source = new Rectangle(64, 0, 32, 32));
				host.Frames(3);
				Assert.Equal(radius, host.Get(game => rock.CollisionComponent.CircularRadius));
				Assert.Equal(before, thrown());
			}
		}

		[Fact]
		public void DamagePassesShieldThenArmourThenHullWithOnlyTheRestOfTheHit()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				// Shield 80, armour 100 (polarisation 0.1, double from mass), hull 150.
				float[] Hit(WindowsGame game, float shield, float armour, float damage, DamageType type)
				{
					SpaceShip ship = Ship(game);
					ship.GetEquipment<Shield>().Health = shield;
					ship.GetEquipment<Armour>().Health = armour;
					ship.GetEquipment<Hull>().Health = 150;
					ship.Damage(damage, type, ship.Position, ship);
					return new[] { ship.GetEquipment<Shield>().Health, ship.GetEquipment<Armour>().Health, ship.GetEquipment<Hull>().Health, ship.Template.CurrentHull };
				}
				Assert.Equal(new float[] { 50, 100, 150, 150 }, host.Get(game => Hit(game, 80, 100, 30, DamageType.Mass)));
				// 50 against a 20 shield: the 30 left, doubled by the armour, takes 60.
				Assert.Equal(new float[] { 0, 40, 150, 150 }, host.Get(game => Hit(game, 20, 100, 50, DamageType.Mass)));
				// Lasers lose the polarised share on the armour: 100 past the shield does 90.
				Assert.Equal(new float[] { 0, 10, 150, 150 }, host.Get(game => Hit(game, 0, 100, 100, DamageType.Laser)));
				// 30 past a 10 shield, 20 past 10 armour: the hull takes the 20 at face value.
				Assert.Equal(new float[] { 0, 0, 130, 130 }, host.Get(game => Hit(game, 10, 10, 40, DamageType.Environment)));
				// 50 against 20 armour, which mass doubles: 10 of the hit empties it, the hull takes 40.
				Assert.Equal(new float[] { 0, 0, 110, 110 }, host.Get(game => Hit(game, 0, 20, 50, DamageType.Mass)));
				// Through all three: the ship is destroyed.
				Assert.Equal(new float[] { 0, 0, 0, 0 }, host.Get(game => Hit(game, 0, 0, 500, DamageType.Plasma)));
				Assert.Equal(LocalPlayer.PlayerState.Ended, host.Get(game => Player(game).State));
			}
		}

		[Fact]
		public void ShieldRechargesOnlyAfterItsDelayAndNeverPastItsMaximum()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				float[] health = host.Get(game =>
				{
					Shield shield = Ship(game).GetEquipment<Shield>();
					ShieldData data = (ShieldData)shield.TemplateData;
					int delay = data.GetRechargeDelay(Player(game).Player);
					shield.Damage(60, DamageType.Mass);
					float hit = shield.Health;
					shield.Tick(delay - 0.1f);
					float waiting = shield.Health;
					shield.Tick(0.2f);
					shield.Tick(0.5f);
					float recharged = shield.Health;
					shield.Tick(1000);
					return new[] { shield.MaxHealth, hit, waiting, recharged - hit, data.RechargeAmount * 0.5f, shield.Health };
				});
				Assert.Equal(health[0] - 60, health[1]);
				Assert.Equal(health[1], health[2]);
				Assert.Equal(health[4], health[3], 3);
				Assert.Equal(health[0], health[5]);
			}
		}

		[Fact]
		public void LootGoesToTheResourcesOrToACargoBayCountedInCubicMetres()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				string[] result = host.Get(game =>
				{
					SpaceShip ship = Ship(game);
					PlayerData data = Player(game).Player;
					Func<ResourceData, bool> touch = resource =>
					{
						Loot loot = new Loot(0, "MetalThumb", Color.White, resource, ship.Position + new Vector2(5000, 0), Sector(game));
						Sector(game).AddGameObject(loot);
						loot.Touch(ship, loot.Position, Vector2.Zero);
						return !Sector(game).ContainsObject(loot);
					};
					List<string> r = new List<string>();
					foreach (ResourceType type in new[] { ResourceType.Iron, ResourceType.Aluminium, ResourceType.Tungsten, ResourceType.Machinery, ResourceType.Electricals })
						r.Add(touch(new ResourceData(type, 7)) + " " + data.GetResource(type.ToString()));

					// A 100 m³ bay, ten m³ a tonne: with a 5 t deflector (50 m³) aboard, a 6 t drive
					// (60 m³) does not fit, a second deflector does, and then nothing more.
					foreach (string item in new[] { "Heavy Deflector", "Fusion Drive", "Heavy Deflector", "Ion Thruster" })
						r.Add(touch(new ResourceData(DataManager.GetItem(item))) + " " + ship.CargoUsed());
					return r.ToArray();
				});
				Assert.Equal(new[] { "True 7", "True 7", "True 7", "True 7", "True 7", "True 50", "False 50", "True 100", "False 100" }, result);
			}
		}

		[Fact]
		public void PartsDrawInDepthOrderAndRectanglesAndHalfLightsPivotOnTheirCentres()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game =>
				{
					// A low part attached after two higher ones is drawn before them.
					DrawableObject holder = new DrawableObject(Vector2.Zero, Sector(game));
					foreach (float depth in new[] { 0.5f, 0.7f, 0.1f })
						holder.AttachComponent(new Sprite("Blank", holder, depth));
					Assert.Equal(new[] { 0.1f, 0.5f, 0.7f }, holder.ForEachComponent<Sprite>().Select(part => part.Depth));

					// A half light's camera puts its owner at the middle of the light map.
					Light light = new Light(holder, Light.Shape.Half, new Vector2(64), ShadowEngine.ShadowSize.Size64);
					Assert.Equal(new Vector2(light.Texture.Width, light.Texture.Height) * 0.5f, Vector2.Transform(light.GetActualPosition(), light.GetCamera()));
					light.Texture.Dispose();
				});

				// A 20x10 rectangle on an owner at (32,32) turned a quarter: it stands 10x20 on the
				// owner, at half strength.
				Color[] pixels = host.Get(game =>
				{
					DrawableObject owner = new DrawableObject(new Vector2(32), Sector(game));
					owner.Rotation = MathHelper.PiOver2;
					Rectangular rectangle = new Rectangular(new Rectangle(0, 0, 20, 10), "Blank", owner, 0f, Color.White, SpriteEffects.None);
					rectangle.Fade = 0.5f;
					Color[] drawn = new Color[64 * 64];
					SalvagerGame.GraphicsLock.Lock();
					try
					{
						using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 64, 64))
						using (SpriteBatch batch = new SpriteBatch(game.GraphicsDevice))
						{
							game.GraphicsDevice.SetRenderTarget(target);
							game.GraphicsDevice.Clear(Color.Transparent);
							batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
							rectangle.Render(batch);
							batch.End();
							game.GraphicsDevice.SetRenderTarget(null);
							target.GetData(drawn);
						}
					}
					finally
					{
						SalvagerGame.GraphicsLock.Unlock();
					}
					return drawn;
				});
				Assert.InRange(pixels[24 * 64 + 32].A, 120, 135);
				Assert.InRange(pixels[40 * 64 + 32].A, 120, 135);
				Assert.Equal(0, pixels[32 * 64 + 20].A);
			}
		}
	}
}
