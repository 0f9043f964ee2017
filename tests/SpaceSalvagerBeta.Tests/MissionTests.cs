/*
 * Tests that missions behave correctly inside a running game. Each test starts a game in space and
 * works with it only through the host's Do, Get, WaitFor and Frames calls. Missions are built from
 * the player's station by New and owned by the MissionManager. Take hands them to the manager and
 * then to the player, and FlyTo jumps the player along the route to the destination. Mission
 * variables are assigned inside host lambdas and read outside them, so they start as null and are
 * set before the next host call reads them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

using Microsoft.Xna.Framework;
using Xunit;

using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Games;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;

using static SpaceSalvagerBeta.Tests.GameHost;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// Missions in a real game: taken as the Job Board takes them, flown to gate by gate, their
	/// targets removed or their time run out; then the rules beneath them.
	/// </summary>
	public class MissionTests
	{
		[Fact]
		public void OffersComeFromTheStationAndExpiredOnesAreReplaced()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game =>
				{
					MissionManager manager = game.MissionManager;
					Mission[] offers = manager.GetMissions();
					Assert.Equal(MissionManager.MaxMissions, offers.Length);
					Assert.All(offers, m => Assert.Equal(Player(game).Player.Station, m.Start.Name));
					Assert.All(offers, m => Assert.True(m.Destination != m.Start && m.Destination.InUse));

					// Lives are staggered by an eighth of an hour: after 451 s only the first expired.
					manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(451)));
					Mission[] now = manager.GetMissions();
					Assert.NotSame(offers[0], now[0]);
					Assert.Equal(offers.Skip(1), now.Skip(1));
					// The refilled first slot starts with a full hour of life.
					Assert.Equal(3600f, manager.GetMissionExpiry(now[0]));
					// The replaced offer's sector stays in use only if one of the current offers
					// still goes there.
					Assert.Equal(now.Any(m => m.Destination == offers[0].Destination), offers[0].Destination.InUse);

					// A taken offer leaves its slot, which is refilled when its time is up.
					Take(game, now[1]);
					// A taken mission leaves its slot empty (null) rather than shifting the other
					// offers.
					Assert.Null(manager.GetMissions()[1]);
					Assert.True(now[1].Destination.InUse);
					// The second slot lives 900 s (two eighths of an hour), so 451 + 450 = 901 s
					// of elapsed time expires it.
					manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(450)));
					Assert.NotNull(manager.GetMissions()[1]);
				});
			}
		}

		[Theory]
		[InlineData(typeof(SpaceShip))]
		[InlineData(typeof(Asteroid))]
		[InlineData(typeof(Salvage))]
		public void HarvestCompletesWhenTheLastTargetInTheDestinationIsDestroyed(Type target)
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Harvest_Mission mission = null;
				// The mission is taken while docked, as from the Job Board, and the ship launches
				// afterwards.
				Dock(host);
				host.Do(game => Take(game, mission = New(game, s => new Harvest_Mission(s, target))));
				host.Do(Launch);
				host.Do(game =>
				{
					Assert.Contains(mission, Player(game).GetPlayerShip().ForEachComponent<Mission>());
					// FindRoute leaves out the destination (FlyTo appends it), so the final jump
					// into the destination adds one to the count.
					int jumps = DataManager.FindRoute(Here(game).Sector, mission.Destination).Length + 1;
					Assert.Contains(Labels(game), l => l.EndsWith("\nMission [1] - " + jumps + " Jumps"));
					FlyTo(game, mission.Destination);
				});

				// The XP and credits baselines are read before any target is destroyed, so the
				// later asserts measure exactly one payout.
				int xp = host.Get(game => Player(game).Player.XP), credits = host.Get(game => Player(game).Player.Credits);
				int reward = mission.GetReward();
				// Each target destroyed there counts; the last one completes the mission.
				while (host.Get(game => Player(game).GetMissions().Length) > 0)
				{
					int left = mission.CurrentCount;
					// Targets may appear only after arrival, so the test waits for one before
					// destroying it.
					host.WaitFor(game => Targets(game, target).Length > 0, what: "a target");
					host.Do(game => Targets(game, target)[0].Destroy());
					Assert.True(mission.CurrentCount < left);
				}
				host.Do(game =>
				{
					Assert.Empty(Player(game).GetMissions());
					Assert.Equal(xp + mission.GetXP(), Player(game).Player.XP);
					Assert.Equal(credits + reward, Player(game).Player.Credits);
					Assert.Contains("Mission Complete!", Messages(game));
					Assert.Contains("+" + mission.GetXP().ToString("###,##0") + " EXP", Messages(game));
					Assert.Contains("+" + reward.ToString("###,##0") + "c", Messages(game));
				});
			}
		}

		[Fact]
		public void ExplorationCompletesWhenTheShipHasReachedTheBeaconsOneByOne()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Harvest_Mission mission = null;
				// Counts the beacons removed from the destination. It is incremented with
				// Interlocked so that each increment is atomic.
				int reached = 0;
				host.Do(game =>
				{
					Take(game, mission = New(game, s => new Harvest_Mission(s, typeof(Beacon))));
					Assert.Equal(SectorData.SectorType.Barren, mission.Destination.Type);
					// The beacons lie at random, so the ship may arrive on one or reach two at once:
					// each beacon that leaves counts once.
					game.GetSpace(mission.Destination.Name).ObjectRemoved += (sender, args) =>
					{
						if (args.Object is Beacon)
							Interlocked.Increment(ref reached);
					};
					FlyTo(game, mission.Destination);
				});
				host.WaitFor(game => Targets(game, typeof(Beacon)).Length > 0, what: "the beacons");
				while (host.Get(game => Player(game).GetMissions().Length) > 0)
				{
					// Two beacons reached at once lower the count by two, e.g. MaxUnitCount 5 with
					// two removed leaves 3.
					host.Do(game => Assert.Equal(Harvest_Mission.MaxUnitCount - reached, mission.CurrentCount));
					DrawableObject beacon = host.Get(game => Targets(game, typeof(Beacon))[0]);
					// Putting the ship on the beacon's position is what makes the game remove it.
					host.Do(game => Player(game).GetPlayerShip().Position = beacon.Position);
					host.WaitFor(game => !Here(game).ContainsObject(beacon), what: "the beacon to be reached");
				}
				host.Do(game => Assert.Empty(Player(game).GetMissions()));
				Assert.Contains("Mission Complete!", host.Get(Messages));
			}
		}

		[Fact]
		public void TransportCompletesOnceAtTheDestinationsStation()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Mission mission = null;
				int credits = 0;
				host.Do(game =>
				{
					Take(game, mission = New(game, s => new Transport_Mission(s)));
					FlyTo(game, mission.Destination);
					// The credits baseline is taken after arrival but before the ship reaches the
					// station.
					credits = Player(game).Player.Credits;
					Player(game).GetPlayerShip().Position = Station(game).Position;
				});
				host.WaitFor(game => Player(game).GetMissions().Length == 0, what: "the delivery");
				// Thirty more frames at the station must not pay the reward a second time.
				host.Frames(30);
				host.Do(game => Assert.Equal(credits + mission.GetReward(), Player(game).Player.Credits));
			}
		}

		[Fact]
		public void TheClockRunsOnlyWhileFlyingAndAMissionOutOfTimeFails()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Mission mission = null;
				host.Do(game => Take(game, mission = New(game, s => new Harvest_Mission(s, typeof(Asteroid)))));
				// The time is read just after taking; it must drop while the ship flies.
				float full = mission.TimeLeft;
				host.WaitFor(game => mission.TimeLeft < full, what: "the clock while flying");
				Dock(host);
				float docked = mission.TimeLeft;
				// During 150 frames docked, the remaining time must not move.
				host.Frames(150);
				Assert.Equal(docked, mission.TimeLeft);
				host.Do(Launch);

				// The penalty is half the reward with integer division, e.g. a reward of 1001
				// gives a penalty of 500.
				int credits = host.Get(game => Player(game).Player.Credits), penalty = mission.GetReward() / 2;
				host.Do(game =>
				{
					// Ticking by the whole remaining time runs the clock out in one step, which
					// fails the mission.
					mission.Tick(mission.TimeLeft);
					Assert.Empty(Player(game).GetMissions());
					Assert.DoesNotContain(mission, Player(game).GetPlayerShip().ForEachComponent<Mission>());
					Assert.Equal(credits - penalty, Player(game).Player.Credits);
					Assert.Contains("Mission Failed!", Messages(game));
					Assert.Contains("-" + penalty.ToString("###,##0") + "c", Messages(game));
				});
			}
		}

		[Fact]
		public void DifficultyFollowsTheDestinationsPlaceAmongPlanetarySectorsAndSetsTheReward()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game =>
				{
					SectorData[] planetary = DataManager.Sectors.Where(s => s.Type == SectorData.SectorType.Planetary).ToArray();
					int presets = DataManager.PresetShips.Length;
					foreach (Type target in new[] { typeof(SpaceShip), typeof(Asteroid), typeof(Salvage), typeof(Beacon), null })
					{
						// Destinations are random, so each kind is tried thirty times.
						for (int i = 0; i < 30; i++)
						{
							Mission m = New<Mission>(game, s => target == null ? new Transport_Mission(s) : new Harvest_Mission(s, target));
							// The destination's 1-based rank among planetary sectors, in
							// DataManager.Sectors order.
							int place = planetary.Count(p => Array.IndexOf(DataManager.Sectors, p) <= Array.IndexOf(DataManager.Sectors, m.Destination));
							// For example, rank 3 of 10 planetary sectors with 8 presets gives
							// round(2.4) = 2, so difficulty may be 1 to 3.
							int middle = (int)Math.Round((float)place / planetary.Length * presets);
							Assert.InRange(m.Difficulty, Math.Max(0, middle - 1), Math.Min(presets, middle + 1));

							int d = DataManager.FindDistance(m.Start, m.Destination);
							int bonus = target == typeof(SpaceShip) ? 1600 * m.Difficulty : target == typeof(Beacon) ? 400 : target == null ? 0 : 160;
							// Reward is distance squared times 5, plus a time term, plus a bonus
							// by target. For example, an asteroid mission at distance 3 with 3600
							// s left gives 45 + 125 + 160 = 330.
							Assert.Equal(d * d * 5 + (int)Math.Round(3600 / m.TimeLeft * 125) + bonus, m.GetReward());
							Assert.Equal(d + 500, m.GetXP());
						}
					}

					// A used sector is only picked when no sector of the types is free.
					for (int i = 0; i < 5; i++)
					{
						// Only the third planetary sector is left free, so each new mission must
						// pick it.
						Array.ForEach(planetary, p => p.InUse = p != planetary[2]);
						Assert.Same(planetary[2], New(game, s => new Transport_Mission(s)).Destination);
					}
					Assert.Contains(New(game, s => new Transport_Mission(s)).Destination, planetary.Skip(1));
				});
			}
		}

		[Fact]
		public void ADestinationStaysInUseWhileAnOfferOrATakenMissionGoesThere()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				host.Do(game =>
				{
					MissionManager manager = game.MissionManager;
					Mission offer = manager.GetMissions()[0];
					// Null when the first offer is a transport mission; the taken missions copy
					// the offer's kind.
					Harvest_Mission harvest = offer as Harvest_Mission;
					// With every sector in use any sector of the types may be picked again.
					Array.ForEach(DataManager.Sectors, s => s.InUse = true);
					Mission[] taken = new Mission[2];
					for (int i = 0; i < taken.Length; i++)
					{
						// With every sector in use, a destination may repeat, so missions are
						// created until one matches the offer's sector.
						do taken[i] = New<Mission>(game, s => harvest == null ? new Transport_Mission(s) : new Harvest_Mission(s, harvest.TargetType));
						while (taken[i].Destination != offer.Destination);
						Take(game, taken[i]);
					}
					// Other sectors free, so the offer's replacement goes elsewhere.
					Array.ForEach(DataManager.Sectors, s => s.InUse = s == offer.Destination);

					// The offer expires (the first slot lives 450 s), then the taken missions fail.
					manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(451)));
					// The offer has expired, but two taken missions still go to its sector.
					Assert.True(offer.Destination.InUse);
					taken[0].Fail();
					Assert.True(offer.Destination.InUse);
					taken[1].Fail();
					// Once nothing taken goes there, use depends only on whether a current offer
					// does.
					Assert.Equal(manager.GetMissions().Any(m => m.Destination == offer.Destination), offer.Destination.InUse);
				});
			}
		}

		[Fact]
		public void TheCountMovesOnlyForTheTargetTypeInTheDestinationWhileTheShipIsThere()
		{
			using (GameHost host = GameHost.StartInSpace())
			{
				Harvest_Mission mission = null;
				Space other = null;
				host.Do(game =>
				{
					Take(game, mission = New(game, s => new Harvest_Mission(s, typeof(Asteroid))));
					// A second asteroid-type sector, where a destroyed asteroid must not count.
					other = game.GetSpace(DataManager.Sectors.First(s => s.Type == SectorData.SectorType.Asteroids && s != mission.Destination).Name);
					// Adds debris to the destination, whose Salvage is destroyed later as a target
					// of the wrong type.
					game.GetSpace(mission.Destination.Name).AddDebris(1, false);
				});
				host.WaitFor(game => Targets(game, typeof(Asteroid)).Length > 1, what: "the asteroids");

				// The ship is not yet in the destination, so this asteroid does not count. 16 is
				// therefore the count before anything has counted.
				host.Do(game => Targets(game, typeof(Asteroid))[0].Destroy());
				Assert.Equal(16, mission.CurrentCount);
				host.Do(game =>
				{
					FlyTo(game, mission.Destination);
					Targets(game, typeof(Salvage))[0].Destroy();
					other.AddAsteroids(1, false);
					other.FindObjectByType(typeof(Asteroid)).First().Destroy();
					Assert.Equal(16, mission.CurrentCount);
					// Only this asteroid is the right type, in the destination, destroyed while
					// the ship is there.
					Targets(game, typeof(Asteroid))[0].Destroy();
					Assert.Equal(15, mission.CurrentCount);
				});
			}
		}

		/// <summary>
		/// The space that currently owns the player, which is the sector it is in.
		/// </summary>
		private static Space Here(WindowsGame game) { return (Space)Player(game).ComponentOwner; }

		/// <summary>
		/// A mission from the player's station, owned by the manager as its offers are.
		/// </summary>
		private static T New<T>(WindowsGame game, Func<SectorData, T> create) where T : Mission
		{
			T mission = create(DataManager.Sectors.First(s => s.Name == Player(game).Player.Station));
			// Gives the mission the same owner as the manager's offers.
			mission.ComponentOwner = game.MissionManager;
			return mission;
		}

		/// <summary>
		/// Takes the mission as Mission_Menu.SelectMission does.
		/// </summary>
		private static void Take(WindowsGame game, Mission mission)
		{
			game.MissionManager.TakeMission(mission);
			Player(game).AddMission(mission);
		}

		/// <summary>
		/// Jumps gate by gate along the route, as ShipJumping does at each gate.
		/// </summary>
		private static void FlyTo(WindowsGame game, SectorData destination)
		{
			// The route is computed once from the starting sector. Here is read again for each
			// jump, so each jump starts from the sector the previous one reached.
			foreach (SectorData next in DataManager.FindRoute(Here(game).Sector, destination).Append(destination))
				Here(game).JumpPlayer(Player(game), next.Name);
		}

		/// <summary>
		/// Docks as the tractor beam does when the ship reaches the station.
		/// </summary>
		private static void Dock(GameHost host)
		{
			host.Do(game =>
			{
				Player(game).GetPlayerShip().Position = Station(game).Position;
				Assert.True(Station(game).AttemptShipDocking(Player(game).GetPlayerShip()));
			});
			// Docking completes over later frames, so the test waits for the Docked state.
			host.WaitFor(game => Player(game).State == LocalPlayer.PlayerState.Docked, what: "docking");
		}

		private static DrawableObject[] Targets(WindowsGame game, Type type)
		{
			Mission mission = Player(game).GetMissions().FirstOrDefault();
			// With a mission, looks in its destination's space even when the ship is elsewhere.
			// Without one, it looks in the current space.
			Space space = mission == null ? Here(game) : game.GetSpace(mission.Destination.Name);
			// Excludes the player's own ship, which also matches SpaceShip targets.
			return space.FindObjectByType(type).Cast<DrawableObject>().Where(o => o != Player(game).GetPlayerShip()).ToArray();
		}

		/// <summary>
		/// The texts of the map's pointers; a gate on a route reads "gate\nroute label".
		/// </summary>
		private static string[] Labels(WindowsGame game)
		{
			MapDisplay map = (MapDisplay)Player(game).GetHUD().FindComponent(typeof(MapDisplay));
			// Reads MapDisplay's non-public field by name, so renaming the field breaks this
			// lookup. Pointers with null text become empty strings.
			FieldInfo pointers = typeof(MapDisplay).GetField("mMapPointers", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((System.Collections.Generic.List<MapPointer>)pointers.GetValue(map)).Select(p => p.Text ?? "").ToArray();
		}
	}
}
