/*
 * Loads the game's static data tables from files under the content Data folder and answers lookups
 * on them for the rest of the game. Load must run before any other member, and its order matters:
 * sectors come first because route parsing resolves names against them, and equipment and ship
 * templates come before preset ships, which are rebuilt from both. The equipment catalogue and the
 * ship templates are kept sorted by PointRequirement, ascending. The public array properties hand
 * out fresh copies, while lookups by name scan the stored arrays linearly and return the first
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Managers
{
    public static class DataManager
    {
        public const int MaxTries = 5;
        /// <summary>
        /// Indexed as [start][finish] by position in mSectors; each entry holds the sector indices
        /// that LoadRoutes stored for that pair, or stays null when the route file has no line for
        /// the pair.
        /// </summary>
        private static int[][][] mSectorRoutes;
        private static ItemData[] mItems;
        private static int[] mLevelRequirements;
        private static SectorData[] mSectors;
        private static RegionData[] mRegions;

        private static int mMediumEngineThrust;

        private static TemplateShipData[] mShips;
        private static ActiveShipData[] mPresetShips;

        /// <summary>
        /// A new array is built on each read, so callers may reorder or overwrite entries without
        /// changing the stored table; Regions, Ships and PresetShips work the same way.
        /// </summary>
        public static SectorData[] Sectors
        {
            get
            {
                SectorData[] sectors = new SectorData[mSectors.Length];
                mSectors.CopyTo(sectors, 0);
                return sectors;
            }
        }

        public static RegionData[] Regions
        {
            get
            {
                RegionData[] regions = new RegionData[mRegions.Length];
                mRegions.CopyTo(regions, 0);
                return regions;
            }
        }

        public static int MediumEngineThrust { get { return mMediumEngineThrust; } }

        public static TemplateShipData[] Ships
        {
            get
            {
                TemplateShipData[] ships = new TemplateShipData[mShips.Length];
                mShips.CopyTo(ships, 0);
                return ships;
            }
        }

        public static ActiveShipData[] PresetShips
        {
            get
            {
                ActiveShipData[] ships = new ActiveShipData[mPresetShips.Length];
                mPresetShips.CopyTo(ships, 0);
                return ships;
            }
        }

        public static void Load(Game game)
        {
            String universe = Path.Combine(game.Content.RootDirectory, "Data");

            mSectors = LoadSectors(Path.Combine(universe, "SectorData.dat"));
            mRegions = LoadRegions(Path.Combine(universe, "Regions.dat"));
            mLevelRequirements = LoadLevels(Path.Combine(universe, "Levels.dat"));
            // Routes are read after sectors because LoadRoutes sizes its table from mSectors and
            // resolves every name through GetIndexFromSectorData.
            mSectorRoutes = LoadRoutes(Path.Combine(universe, "RouteData.dat"));

            mItems = LoadEquipment(Path.Combine(universe, "Equipment.dat"));
            ItemData[] eItems = GetItems(typeof(EngineData));

            float engineSum = 0;

            foreach (EngineData e in eItems)
            {
                engineSum += e.GetOutput(null);
            }

            // The mean of GetOutput(null) over every engine in the catalogue, rounded with
            // Math.Round's default half-to-even rule; for example, outputs 100, 150 and 205 give
            // 455 / 3 = 151.67, stored as 152.
            mMediumEngineThrust = (int)Math.Round(engineSum / eItems.Length);

            // Presets are loaded last because LoadShipActives rebuilds each one from mShips and
            // mItems.
            mShips = LoadShipTemplates(Path.Combine(universe, "ShipTemplates.dat"));
            mPresetShips = LoadShipActives(Path.Combine(universe, "ShipActives.dat"));
        }

        /// <summary>
        /// Clears the route, item, sector, template and preset tables; Load has to run again before
        /// members that read them are used.
        /// </summary>
        public static void Dispose()
        {
            mSectorRoutes = null;
            mItems = null;
            mSectors = null;
            mShips = null;
            mPresetShips = null;
        }

        public static SpaceShip GetFighterAI(int level, Space sender)
        {
            // Levels past the end of the presets clamp to the last one, so with three presets
            // level 7 gives index 2. The ship is built from a clone, so the stored preset is not
            // handed out.
            int index = level >= mPresetShips.Length ? mPresetShips.Length - 1 : level;

            SpaceShip ship = new SpaceShip(mPresetShips[index].Clone() as ActiveShipData, String.Empty, sender);
            return ship;
        }

        public static int GetMaxAILevel()
        {
            return mPresetShips.Length;
        }

        /// <summary>
        /// The distance is the number of sector indices stored for the pair by LoadRoutes, not a
        /// spatial length; both names must exist in mSectors, or GetIndexFromSectorData throws.
        /// </summary>
        public static int FindDistance(SectorData start, SectorData finish)
        {
            return mSectorRoutes[GetIndexFromSectorData(start.Name)][GetIndexFromSectorData(finish.Name)].Length;
        }

        public static int FindDistance(String start, String finish)
        {
            return mSectorRoutes[GetIndexFromSectorData(start)][GetIndexFromSectorData(finish)].Length;
        }

        public static SectorData[] FindRoute(SectorData start, SectorData finish)
        {
            return FindRoute(start.Name, finish.Name);
        }

        public static SectorData[] FindRoute(String start, String finish)
        {
            List<SectorData> route = new List<SectorData>();

            Point index = new Point(GetIndexFromSectorData(start), GetIndexFromSectorData(finish));

            // Each stored index is mapped back to its SectorData, keeping the order of the route
            // file line.
            for (int i = 0; i < mSectorRoutes[index.X][index.Y].Length; i++)
            {
                route.Add(mSectors[mSectorRoutes[index.X][index.Y][i]]);
            }

            return route.ToArray();
        }

        /// <summary>
        /// A null type returns every item; otherwise the kept items are those whose runtime type
        /// passes Tools.CheckTypeIsSubClassOf with the requested type as the first argument. The
        /// result follows mItems order, so it is ascending by PointRequirement.
        /// </summary>
        public static ItemData[] GetItems(Type type)
        {
            List<ItemData> items = new List<ItemData>();

            if (type != null)
            {
                foreach (ItemData i in mItems)
                {
                    if (Tools.CheckTypeIsSubClassOf(type, i.GetType()))
                    {
                        items.Add(i);
                    }
                }
            }
            else
            {
                items.AddRange(mItems);
            }

            return items.ToArray();
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive comparison; the first item with the name is
        /// returned, or null if none matches. The returned object is the catalogue entry itself,
        /// not a clone.
        /// </summary>
        public static ItemData GetItem(String name)
        {
            foreach (ItemData i in mItems)
            {
                if (i.Name == name)
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetItem, over the sector table.
        /// </summary>
        public static SectorData GetSector(String name)
        {
            foreach (SectorData s in mSectors)
            {
                if (s.Name == name)
                {
                    return s;
                }
            }

            return null;
        }

        public static Color GetItemColour(ItemData item)
        {
            return GetItemColour(item.GetType());
        }

        /// <summary>
        /// Tests run from most specific: EngineData by exact type first, then the health and weapon
        /// families, where listed subtypes get their own colour and any other member gets the
        /// family fallback (red for health, gray for weapons). Template ships are white, and
        /// anything else is transparent.
        /// </summary>
        public static Color GetItemColour(Type type)
        {
            if (type == typeof(EngineData))
            {
                return DrawManager.SpaceSalvagerRed;
            }
            if (Tools.CheckTypeIsSubClassOf(typeof(Objects.Data.Ships.Modules.Health.HealthData), type))
            {
                if (type == typeof(Objects.Data.Ships.Modules.Health.ShieldData))
                {
                    return Color.CornflowerBlue;
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Health.ArmourData))
                {
                    return Color.ForestGreen;
                }

                return DrawManager.SpaceSalvagerRed;
            }
            if (Tools.CheckTypeIsSubClassOf(typeof(Objects.Data.Ships.Modules.Weapons.WeaponData), type))
            {
                if (type == typeof(Objects.Data.Ships.Modules.Weapons.MassDriverData))
                {
                    return Color.SaddleBrown;
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Weapons.LaserData))
                {
                    return Color.Purple;
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Weapons.PlasmaCannonData))
                {
                    return Color.Gold;
                }

                return Color.Gray;
            }
            if (Tools.CheckTypeIsSubClassOf(typeof(TemplateShipData), type))
            {
                return Color.White;
            }

            return Color.Transparent;
        }

        /// <summary>
        /// Template ships use their own sprite path as the thumbnail; every other item is mapped by
        /// its type.
        /// </summary>
        public static String GetThumbnail(ItemData item)
        {
            if (item is TemplateShipData)
            {
                return item.SpritePath;
            }

            return GetThumbnail(item.GetType());
        }

        public static String GetThumbnail(Type type)
        {
            if (type == typeof(EngineData))
            {
                return "EngineThumb";
            }
            // Shield and armour both map to the same thumbnail name. Unlike GetItemColour, a
            // health or weapon type not listed here falls through to "Blank".
            if (Tools.CheckTypeIsSubClassOf(typeof(Objects.Data.Ships.Modules.Health.HealthData), type))
            {
                if (type == typeof(Objects.Data.Ships.Modules.Health.ShieldData))
                {
                    return "ShieldThumb";
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Health.ArmourData))
                {
                    return "ShieldThumb";
                }
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Objects.Data.Ships.Modules.Weapons.WeaponData), type))
            {
                if (type == typeof(Objects.Data.Ships.Modules.Weapons.MassDriverData))
                {
                    return "MassDriverThumb";
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Weapons.LaserData))
                {
                    return "LaserThumb";
                }
                else if (type == typeof(Objects.Data.Ships.Modules.Weapons.PlasmaCannonData))
                {
                    return "PlasmaCannonThumb";
                }
            }

            return "Blank";
        }

        /// <summary>
        /// Levels are 1-based: level 1 reads entry 0. A level past the table returns the last
        /// entry, so with ten entries level 12 gets the same requirement as level 10.
        /// </summary>
        public static int GetRequiredXP(int level)
        {
            if (level <= mLevelRequirements.Length)
            {
                return mLevelRequirements[level - 1];
            }

            return mLevelRequirements[mLevelRequirements.Length - 1];
        }

        public static int GetMaxLevel()
        {
            return mLevelRequirements.Length;
        }

        // These methods load the respective resource data -----------------------------------------
        private static SectorData[] LoadSectors(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);
            List<SectorData> sectors = new List<SectorData>();

            try
            {
                // Each SectorData constructor reads its own record from the shared reader, and the
                // loop continues until the reader reaches the end of the file; the finally closes
                // the file even if a record fails to parse.
                while (!dataFile.EndOfStream)
                {
                    sectors.Add(new SectorData(dataFile));
                }
                return sectors.ToArray();
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static RegionData[] LoadRegions(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);
            List<RegionData> regions = new List<RegionData>();

            try
            {
                while(!dataFile.EndOfStream)
                {
                    regions.Add(new RegionData(dataFile));
                }
                return regions.ToArray();
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static int[] LoadLevels(String filepath)
        {
            List<int> levels = new List<int>();

            StreamReader dataFile = GetStream(filepath);

            try
            {
                while (!dataFile.EndOfStream)
                {
                    // Each line must be a single integer; int.Parse throws on anything else, and
                    // the finally still closes the file. Line order is the level order used by
                    // GetRequiredXP.
                    levels.Add(int.Parse(dataFile.ReadLine()));
                }
                return levels.ToArray();
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static ItemData[] LoadEquipment(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);
            List<ItemData> equipment = new List<ItemData>();


            try
            {
                while (!dataFile.EndOfStream)
                {
                    // ItemData.GetItemData chooses and builds the item type from the stream; the
                    // whole list is then sorted by PointRequirement.
                    equipment.Add(ItemData.GetItemData(dataFile));
                }
                return SortItems(equipment.ToArray());
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static TemplateShipData[] LoadShipTemplates(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);
            List<TemplateShipData> ships = new List<TemplateShipData>();

            try
            {
                while (!dataFile.EndOfStream)
                {
                    ships.Add(ItemData.GetItemData(dataFile) as TemplateShipData);
                }
                // ships.ToArray() produces a TemplateShipData[], and SortItems sorts and returns
                // that same array through array covariance, so the cast back succeeds.
                return SortItems(ships.ToArray()) as TemplateShipData[];
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static ActiveShipData[] LoadShipActives(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);
            List<ActiveShipData> ships = new List<ActiveShipData>();

            try
            {
                while (!dataFile.EndOfStream)
                {
                    // Entries parsed here only describe the presets; the loop below rebuilds each
                    // one from the catalogues.
                    ships.Add(ItemData.GetItemData(dataFile) as ActiveShipData);
                }

                for (int i = 0; i < ships.Count; i++)
                {
                    ActiveShipData ship = ships[i];

                    // The template is matched by SpritePath, and the entry is replaced with a
                    // fresh ActiveShipData around a cloned template, so the rebuilt preset does
                    // not hold the template object stored in mShips.
                    foreach (TemplateShipData t in mShips)
                    {
                        if (t.SpritePath == ship.SpritePath)
                        {
                            ships[i] = new ActiveShipData(t.Clone() as TemplateShipData);
                            break;
                        }
                    }

                    // Equipment names come from the parsed ship still held in ship, and each is
                    // resolved against mItems by name; a clone of the first match is added, and
                    // names with no match are skipped.
                    foreach (ItemData e in ship.ForEachEquipment())
                    {
                        foreach (ItemData item in mItems)
                        {
                            if (item.Name == e.Name)
                            {
                                ships[i].AddEquipment(item.Clone());
                                break;
                            }
                        }
                    }
                }

                return ships.ToArray();
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        private static int[][][] LoadRoutes(String filepath)
        {
            StreamReader dataFile = GetStream(filepath);

            try
            {
                // Every start sector gets a row sized to the sector count; pairs with no line in
                // the file stay null.
                int[][][] routes = new int[mSectors.Length][][];

                for(int i = 0; i < routes.Length; i++)
                {
                    routes[i] = new int[mSectors.Length][];
                }

                while (!dataFile.EndOfStream)
                {
                    // A line is a list of tab-separated sector names: start, finish, then the
                    // stored route. Empty fields, such as those from a trailing tab, are skipped.
                    String[] line = dataFile.ReadLine().Split('\t');

                    List<int> indexes = new List<int>();
                    for (int i = 0; i < line.Length; i++)
                    {
                        if (!String.IsNullOrWhiteSpace(line[i]))
                        {
                            indexes.Add(GetIndexFromSectorData(line[i]));
                        }
                    }

                    List<int> bounce = new List<int>(indexes);
                    // Index 1 is removed before index 0 so the second removal is not shifted. For
                    // a line A, D, B, C the entry routes[A][D] becomes [B, C].
                    bounce.RemoveAt(1);
                    bounce.RemoveAt(0);

                    routes[indexes[0]][indexes[1]] = bounce.ToArray();
                }

                return routes;
            }
            finally
            {
                dataFile.Dispose();
            }
        }

        /// <summary>
        /// Position in mSectors is the index used throughout the route table; an unknown name
        /// throws instead of returning a sentinel.
        /// </summary>
        private static int GetIndexFromSectorData(String name)
        {
            for (int i = 0; i < mSectors.Length; i++)
            {
                if (mSectors[i].Name == name)
                {
                    return i;
                }
            }

            throw new Exception("Sector does not exist!");
        }

        /// <summary>
        /// The caller owns the reader and must dispose it, as every loader here does in a finally.
        /// </summary>
        public static StreamReader GetStream(String filepath)
        {
            return new StreamReader(filepath, Encoding.UTF8);
        }

        /// <summary>
        /// Bubble sort in place, ascending by PointRequirement, repeating passes until one makes no
        /// swap. Equal values are never swapped, so items with the same requirement keep their file
        /// order. For example, 30, 10, 20 becomes 10, 30, 20 and then 10, 20, 30 in the first pass,
        /// and a second pass with no swap ends the loop.
        /// </summary>
        private static ItemData[] SortItems(ItemData[] items)
        {
            bool swapped = true;

            while (swapped)
            {
                swapped = false;
                for (int i = 1; i < items.Length; i++)
                {
                    if (items[i - 1].PointRequirement > items[i].PointRequirement)
                    {
                        ItemData temp = items[i - 1];
                        items[i - 1] = items[i];
                        items[i] = temp;
                        swapped = true;
                    }
                }
            }

            return items;
        }
    }
}
