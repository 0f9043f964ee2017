using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Miscellaneous;

namespace SpaceSalvagerBeta.Tests
{
	/// <summary>
	/// The shipped data and sprite sheets as the game's own loaders read them at start-up.
	/// </summary>
	public class DataTests : IClassFixture<DataTests.LoadedGame>
	{
		public class LoadedGame : IDisposable
		{
			public GameHost Host = GameHost.Start();
			public LoadedGame() { Host.WaitFor(game => game.MyServices != null, what: "loading to finish"); }
			public void Dispose() { Host.Dispose(); }
		}

		private readonly GameHost mHost;

		public DataTests(LoadedGame loaded) { mHost = loaded.Host; }

		[Fact]
		public void SectorsRegionsAndRoutesHoldTogether()
		{
			SectorData[] sectors = DataManager.Sectors;
			Assert.Equal(SectorData.SectorType.Planetary, sectors[0].Type);
			Assert.NotNull(DataManager.GetSector("Asgard"));
			foreach (SectorData.SectorType type in Enum.GetValues(typeof(SectorData.SectorType)))
				Assert.True(sectors.Count(s => s.Type == type) >= 2, type + " needs two sectors");
			// Every bridge leads to a sector that has a bridge back.
			foreach (SectorData sector in sectors)
				foreach (string bridge in sector.Bridges)
					Assert.Contains(sector.Name, DataManager.GetSector(bridge).Bridges);
			// Every pair has a route whose hops are bridged one to the next.
			foreach (SectorData start in sectors)
				foreach (SectorData finish in sectors)
				{
					SectorData[] route = DataManager.FindRoute(start, finish);
					SectorData previous = start;
					foreach (SectorData hop in route.Append(finish).Where(s => s != start))
					{
						Assert.Contains(hop.Name, previous.Bridges);
						previous = hop;
					}
				}

			RegionData[] regions = DataManager.Regions;
			Assert.True(regions.Length >= 2);
			foreach (RegionData region in regions)
				foreach (Tuple<string, Point, string> point in region.MapPoints)
					if (point.Item3 == "SECTOR")
						Assert.Equal(region.Name, DataManager.GetSector(point.Item1).Region);
					else
					{
						Assert.Contains(regions, r => r.Name == point.Item1);
						Assert.NotNull(TextureManager.GetSprite(point.Item1));
					}
		}

		[Fact]
		public void LevelsItemsShipsAndPresetsLoad()
		{
			Assert.Equal(0, DataManager.GetRequiredXP(1));
			for (int level = 2; level <= DataManager.GetMaxLevel(); level++)
				Assert.True(DataManager.GetRequiredXP(level) > DataManager.GetRequiredXP(level - 1));

			foreach (Type type in new[] { typeof(EngineData), typeof(ShieldData), typeof(ArmourData), typeof(LaserData), typeof(MassDriverData), typeof(PlasmaCannonData) })
				Assert.True(DataManager.GetItems(type).Length >= 2, type.Name + " needs two items");
			Assert.True(DataManager.MediumEngineThrust > 0);
			Assert.True(DataManager.Ships.Length >= 2);
			// Templates are also found through the equipment list, as a remote ship is made.
			Assert.All(DataManager.Ships, ship => Assert.IsAssignableFrom<TemplateShipData>(DataManager.GetItem(ship.Name)));

			// Presets are clones of the template with their sprite, refitted from the equipment.
			Assert.True(DataManager.PresetShips.Length >= 2);
			foreach (ActiveShipData preset in DataManager.PresetShips)
			{
				Assert.Contains(DataManager.Ships, ship => ship.SpritePath == preset.SpritePath);
				Assert.Single(preset.ForEachEquipment().OfType<EngineData>());
			}
			// The first preset, a new pilot's ship, fires shots (the tutorial counts Shot).
			Assert.Contains(DataManager.PresetShips[0].ForEachEquipment(), item => item is MassDriverData || item is PlasmaCannonData);
		}

		[Fact]
		public void EngineAndHealthDescriptionsBreakTheLineAfterTheCost()
		{
			foreach (ItemData item in DataManager.GetItems(typeof(EngineData)).Concat(DataManager.GetItems(typeof(HealthData))))
			{
				string[] lines = item.GetDataString().Split('\n');
				Assert.Equal(item.Cost.ToString("#,##0") + "c", lines[4]);
				Assert.Equal("", lines[5]);
			}
		}

		[Fact]
		public void SpriteSheetsGiveSourcesAndFrames()
		{
			Rectangle source, frame;
			// Sheet entries with a frame grid divide the source by it.
			TextureManager.GetSpriteData("Plasma Cannons Bullets", out source, out frame);
			Assert.Equal(source.Width / 4, frame.Width);
			Assert.Equal(source.Height, frame.Height);
			// Entries without a grid have one frame, the source; full textures are the whole texture.
			TextureManager.GetSpriteData("Blank", out source, out frame);
			Assert.Equal(source, frame);
			TextureManager.GetSpriteData("station_background", out source, out frame);
			Assert.Equal(TextureManager.GetSprite("station_background").Bounds, source);
			foreach (ItemData item in DataManager.GetItems(typeof(ItemData)))
				Assert.NotNull(TextureManager.GetSprite(item.SpritePath));
		}

		[Fact]
		public void PreloadingASheetTracesEachOfItsFrames()
		{
			Rectangle source, frame;
			Texture2D sheet = TextureManager.GetSpriteData("asteroid_sheet", out source, out frame);
			string[] traced = mHost.Get(game =>
			{
				PolygonCollision.PreLoadTexture(game, new[] { "asteroid_sheet" });
				return ((Dictionary<string, Vector2[]>)typeof(PolygonCollision).GetField("mPolygonStore", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Keys.ToArray();
			});
			// Each frame is stored under the key an animation's frame asks for.
			for (int x = source.X; x < source.Right; x += frame.Width)
				for (int y = source.Y; y < source.Bottom; y += frame.Height)
					Assert.Contains(sheet.Name + "_" + x + "-" + y + "-" + frame.Width + "-" + frame.Height, traced);
		}

		[Fact]
		public void TheRandomSourceRepeatsFromItsSeed()
		{
			SalvagerRandom first = new SalvagerRandom("SpaceSalvager_RandomNumberGenerator");
			SalvagerRandom second = new SalvagerRandom("SpaceSalvager_RandomNumberGenerator");
			int[] run = Enumerable.Range(0, 20).Select(i => first.Next(1000)).ToArray();
			Assert.Equal(run, Enumerable.Range(0, 20).Select(i => second.Next(1000)));
			Assert.NotEqual(run, Enumerable.Range(0, 20).Select(i => new SalvagerRandom("another seed").Next(1000)));

			// Each reinitialisation gives a fresh run, the same on every start.
			first.Reinitialise();
			second.Reinitialise();
			int[] again = Enumerable.Range(0, 20).Select(i => first.Next(1000)).ToArray();
			Assert.NotEqual(run, again);
			Assert.Equal(again, Enumerable.Range(0, 20).Select(i => second.Next(1000)));
		}
	}
}
