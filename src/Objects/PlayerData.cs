using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;

using System;
using System.Collections.Generic;
using System.IO;

namespace SpaceSalvagerBeta.Objects
{
    /// <summary>
    /// The profile of one local player: credits, grade and experience, attributes, kill counts
    /// (which give the talents), resources, the item inventory, the owned ships and the home
    /// station. It is saved as text in the StorableData style, a header line, "KEY:\tvalue" lines
    /// and DATA_END, with the ships in a file of their own. The settings are static and shared by
    /// every player.
    /// </summary>
    public class PlayerData : IDisposable
    {
        /// <summary>
        /// The UDP port of a LAN game, shared by the host and the clients that look for it.
        /// </summary>
        public const int DefaultPort = 14242;
        public const int StartingCredits = 1000;
        /// <summary>
        /// Attribute points cap; each point gives 5%.
        /// </summary>
        public const int MaxAttribute = 5;

        private const string DataName = "PLAYER_DATA";
        private const string SettingsDataName = "SETTINGS_DATA";
        private const string DataEnd = "DATA_END";

        /// <summary>
        /// Each talent rises one point (3%) at each threshold, up to three. Piloting counts hours
        /// played; the others count wrecks, asteroids or ships destroyed.
        /// </summary>
        private static readonly int[] PilotingThresholds = new int[] { 10, 50, 100 };
        private static readonly int[] KillThresholds = new int[] { 25, 100, 500 };

        private static int mPort = DefaultPort;

        private LocalPlayer mPlayer;
        private string mStation;
        private int mCredits;
        private int mLevel;
        private int mXP;
        private TimeSpan mTimePlayed;
        private DateTime mLastPlayed;
        private bool mNaturalDeceleration;
        private int mAsteroidKills;
        private int mDebrisKills;
        private Dictionary<DamageType, int> mKills;
        private Dictionary<string, int> mAttributes;
        private Dictionary<string, int> mResources;
        private List<ItemData> mItems;
        private List<ActiveShipData> mShips;
        private List<string> mVisitedSectors;

        public LocalPlayer Player { get { return mPlayer; } set { mPlayer = value; } }
        public int Port { get { return mPort; } }
        /// <summary>
        /// The sector the player docks at, launches from and returns to after losing a ship.
        /// </summary>
        public string Station { get { return mStation; } set { mStation = value; } }
        public int Credits { get { return mCredits; } set { mCredits = value; } }
        public int Level { get { return mLevel; } }
        /// <summary>
        /// All experience gained, measured against the totals in Levels.dat.
        /// </summary>
        public int XP { get { return mXP; } }
        /// <summary>
        /// Zero means a new profile, which starts in space with the tutorial.
        /// </summary>
        public TimeSpan TimePlayed { get { return mTimePlayed; } set { mTimePlayed = value; } }
        /// <summary>
        /// When the profile was last saved.
        /// </summary>
        public DateTime LastPlayed { get { return mLastPlayed; } }
        /// <summary>
        /// Flight mode when true, combat mode when false.
        /// </summary>
        public bool NaturalDeceleration { get { return mNaturalDeceleration; } set { mNaturalDeceleration = value; } }
        public int AsteroidKills { get { return mAsteroidKills; } }
        public int DebrisKills { get { return mDebrisKills; } }

        /// <summary>
        /// A new profile: grade 1, one point in each attribute (the certification basic modules
        /// ask for), the starting credits, the first Planetary sector as home and a copy of the
        /// lightest preset ship, which comes fitted to undock and fire.
        /// </summary>
        public PlayerData(LocalPlayer player)
        {
            mPlayer = player;
            mCredits = StartingCredits;
            mLevel = 1;
            mLastPlayed = DateTime.Now;
            mKills = new Dictionary<DamageType, int>();
            mAttributes = new Dictionary<string, int>() { { "Weapons", 1 }, { "Shield", 1 }, { "Armour", 1 }, { "Engines", 1 }, { "Spare", 0 } };
            mResources = new Dictionary<string, int>() { { "Iron", 0 }, { "Aluminium", 0 }, { "Tungsten", 0 }, { "Machinery", 0 }, { "Electricals", 0 } };
            mItems = new List<ItemData>();
            mShips = new List<ActiveShipData>();
            mVisitedSectors = new List<string>();

            foreach (SectorData sector in DataManager.Sectors)
            {
                if (sector.Type == SectorData.SectorType.Planetary)
                {
                    mStation = sector.Name;
                    break;
                }
            }
            mShips.Add(DataManager.PresetShips[0].Clone() as ActiveShipData);
        }

        #region Loading and Saving

        /// <summary>
        /// Shows the profile picker; the player takes the chosen profile when it closes.
        /// </summary>
        public void Load(EventHandler<PlayerData> onLoaded)
        {
            new PlayerLoader(mPlayer.Game, mPlayer, PlayerLoader.Mode.Load, onLoaded);
        }

        /// <summary>
        /// Shows the profile picker, which writes this profile into the chosen slot.
        /// </summary>
        public void Save(EventHandler<PlayerData> onSaved)
        {
            new PlayerLoader(mPlayer.Game, mPlayer, PlayerLoader.Mode.Save, onSaved);
        }

        /// <summary>
        /// Reads a profile written by SavePlayerData, then closes the stream. False when the
        /// stream is not such a profile or ends before DATA_END.
        /// </summary>
        public bool LoadPlayerData(Stream stream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    if (reader.ReadLine() != DataName)
                    {
                        return false;
                    }
                    string str;
                    while ((str = reader.ReadLine()) != null && str != DataEnd)
                    {
                        Load(str.Split('\t'), reader);
                    }
                    return str == DataEnd;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the ships with the ACTIVESHIP_DATA blocks of the stream, then closes it.
        /// False when a block is not a ship or cannot be read.
        /// </summary>
        public bool LoadShips(Stream stream)
        {
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    List<ActiveShipData> ships = new List<ActiveShipData>();
                    while (!reader.EndOfStream)
                    {
                        ships.Add((ActiveShipData)ItemData.GetItemData(reader));
                    }
                    mShips = ships;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stamps LastPlayed and writes the profile, then closes the stream. Items are written as
        /// a count followed by that many item blocks, as ActiveShipData writes its cargo.
        /// </summary>
        public void SavePlayerData(Stream stream)
        {
            mLastPlayed = DateTime.Now;
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(DataName);
                writer.WriteLine("STATION:\t" + mStation);
                writer.WriteLine("CREDITS:\t" + mCredits);
                writer.WriteLine("LEVEL:\t" + mLevel);
                writer.WriteLine("XP:\t" + mXP);
                writer.WriteLine("TIME_PLAYED:\t" + mTimePlayed.Ticks);
                writer.WriteLine("LAST_PLAYED:\t" + mLastPlayed.Ticks);
                writer.WriteLine("NATURAL_DECELERATION:\t" + mNaturalDeceleration);
                writer.WriteLine("ASTEROID_KILLS:\t" + mAsteroidKills);
                writer.WriteLine("DEBRIS_KILLS:\t" + mDebrisKills);
                foreach (KeyValuePair<DamageType, int> kills in mKills)
                {
                    writer.WriteLine("KILLS:\t" + (int)kills.Key + '\t' + kills.Value);
                }
                foreach (KeyValuePair<string, int> attribute in mAttributes)
                {
                    writer.WriteLine("ATTRIBUTE:\t" + attribute.Key + '\t' + attribute.Value);
                }
                foreach (KeyValuePair<string, int> resource in mResources)
                {
                    writer.WriteLine("RESOURCE:\t" + resource.Key + '\t' + resource.Value);
                }
                foreach (string sector in mVisitedSectors)
                {
                    writer.WriteLine("VISITED:\t" + sector);
                }
                writer.WriteLine("ITEMS:\t" + mItems.Count);
                foreach (ItemData item in mItems)
                {
                    item.GetSaveData(writer);
                }
                writer.WriteLine(DataEnd);
            }
        }

        /// <summary>
        /// Writes each owned ship through its own storage, one ACTIVESHIP_DATA block after
        /// another, then closes the stream. The ship being flown is not among them until it docks
        /// (docking also takes off its hull, which cannot be stored).
        /// </summary>
        public void SaveShips(Stream stream)
        {
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (ActiveShipData ship in mShips)
                {
                    ship.GetSaveData(writer);
                }
            }
        }

        /// <summary>
        /// Runs before any device or player exists. A missing settings file, or one that cannot
        /// be read, leaves the defaults.
        /// </summary>
        public static void LoadSettings(SalvagerGame game)
        {
            mPort = DefaultPort;
            try
            {
                StorageContainer container = OpenProfiles();
                try
                {
                    if (container.FileExists(PlayerLoader.GetSettingsFilepath()))
                    {
                        int port = DefaultPort;
                        using (StreamReader reader = new StreamReader(container.OpenFile(PlayerLoader.GetSettingsFilepath(), FileMode.Open)))
                        {
                            string str;
                            // The header line is skipped as an unknown key.
                            while ((str = reader.ReadLine()) != null && str != DataEnd)
                            {
                                string[] line = str.Split('\t');
                                if (line[0] == "PORT:")
                                {
                                    port = int.Parse(line[1]);
                                }
                            }
                        }
                        mPort = port;
                    }
                }
                finally
                {
                    container.Dispose();
                }
            }
            catch (Exception e)
            {
                game.Log(e.ToString());
            }
        }

        /// <summary>
        /// Writes settings.txt beside the profiles.
        /// </summary>
        public void SaveSettings()
        {
            StorageContainer container = OpenProfiles();
            try
            {
                using (StreamWriter writer = new StreamWriter(container.OpenFile(PlayerLoader.GetSettingsFilepath(), FileMode.Create)))
                {
                    writer.WriteLine(SettingsDataName);
                    writer.WriteLine("PORT:\t" + mPort);
                    writer.WriteLine(DataEnd);
                }
            }
            finally
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// The container PlayerLoader keeps the profiles in, opened without waiting on a callback.
        /// </summary>
        private static StorageContainer OpenProfiles()
        {
            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
            return device.EndOpenContainer(device.BeginOpenContainer("Profiles", null, null));
        }

        private void Load(string[] line, StreamReader reader)
        {
            switch (line[0])
            {
                case "STATION:":
                    mStation = line[1];
                    break;
                case "CREDITS:":
                    mCredits = int.Parse(line[1]);
                    break;
                case "LEVEL:":
                    mLevel = int.Parse(line[1]);
                    break;
                case "XP:":
                    mXP = int.Parse(line[1]);
                    break;
                case "TIME_PLAYED:":
                    mTimePlayed = new TimeSpan(long.Parse(line[1]));
                    break;
                case "LAST_PLAYED:":
                    mLastPlayed = new DateTime(long.Parse(line[1]));
                    break;
                case "NATURAL_DECELERATION:":
                    mNaturalDeceleration = bool.Parse(line[1]);
                    break;
                case "ASTEROID_KILLS:":
                    mAsteroidKills = int.Parse(line[1]);
                    break;
                case "DEBRIS_KILLS:":
                    mDebrisKills = int.Parse(line[1]);
                    break;
                case "KILLS:":
                    mKills[(DamageType)int.Parse(line[1])] = int.Parse(line[2]);
                    break;
                case "ATTRIBUTE:":
                    mAttributes[line[1]] = int.Parse(line[2]);
                    break;
                case "RESOURCE:":
                    mResources[line[1]] = int.Parse(line[2]);
                    break;
                case "VISITED:":
                    mVisitedSectors.Add(line[1]);
                    break;
                case "ITEMS:":
                    mItems.Clear();
                    for (int count = int.Parse(line[1]); count > 0; count--)
                    {
                        mItems.Add(ItemData.GetItemData(reader));
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// A copy with its own collections. The ships and items themselves are shared, because
        /// their Clone starts them afresh (full hull, no specialisation).
        /// </summary>
        public PlayerData Clone()
        {
            PlayerData clone = (PlayerData)MemberwiseClone();
            clone.mKills = new Dictionary<DamageType, int>(mKills);
            clone.mAttributes = new Dictionary<string, int>(mAttributes);
            clone.mResources = new Dictionary<string, int>(mResources);
            clone.mItems = new List<ItemData>(mItems);
            clone.mShips = new List<ActiveShipData>(mShips);
            clone.mVisitedSectors = new List<string>(mVisitedSectors);
            return clone;
        }

        public void Dispose()
        {
            mItems.Clear();
            mShips.Clear();
            mPlayer = null;
        }

        public void SectorVisited(SectorData sector)
        {
            if (!mVisitedSectors.Contains(sector.Name))
            {
                mVisitedSectors.Add(sector.Name);
            }
        }

        #region Grade, Attributes and Talents

        /// <summary>
        /// Adds experience and raises the grade past every total in Levels.dat now reached, one
        /// spare attribute point a grade. True when the grade rose.
        /// </summary>
        public bool IncreaseXP(int amount)
        {
            bool levelUp = false;
            mXP += amount;
            while (mLevel < DataManager.GetMaxLevel() && mXP >= DataManager.GetRequiredXP(mLevel + 1))
            {
                mLevel++;
                mAttributes["Spare"]++;
                levelUp = true;
            }
            return levelUp;
        }

        /// <summary>
        /// "Weapons", "Shield", "Armour", "Engines", or "Spare" for the points left to spend.
        /// </summary>
        public int GetAttribute(string attribute)
        {
            return mAttributes[attribute];
        }

        /// <summary>
        /// Spends a spare point on the attribute, unless none is left or it is at the cap.
        /// </summary>
        public void IncreaseAttribute(string attribute)
        {
            if (mAttributes["Spare"] > 0 && mAttributes[attribute] < MaxAttribute)
            {
                mAttributes[attribute]++;
                mAttributes["Spare"]--;
            }
        }

        /// <summary>
        /// Whether the player holds the certification a module asks for: its point requirement
        /// against the matching attribute, as the item display shows it.
        /// </summary>
        public bool CheckAttribute(ItemData item)
        {
            if (item is EngineData)
            {
                return item.PointRequirement <= GetAttribute("Engines");
            }
            if (item is ArmourData)
            {
                return item.PointRequirement <= GetAttribute("Armour");
            }
            if (item is ShieldData)
            {
                return item.PointRequirement <= GetAttribute("Shield");
            }
            if (item is WeaponData)
            {
                return item.PointRequirement <= GetAttribute("Weapons");
            }
            return true;
        }

        /// <summary>
        /// "Piloting", "Salvaging", "Mining", "Lasers", "Mass Drivers" or "Plasma Cannons": the
        /// number of thresholds reached, 0 to 3.
        /// </summary>
        public int GetTalent(string talent)
        {
            int[] thresholds = GetTalentThresholds(talent);
            double progress = GetTalentProgress(talent);
            int points = 0;
            while (points < thresholds.Length && progress >= thresholds[points])
            {
                points++;
            }
            return points;
        }

        /// <summary>
        /// The next threshold of the talent, or its last one once it is maxed.
        /// </summary>
        public int GetNextTalentThreshold(string talent)
        {
            int[] thresholds = GetTalentThresholds(talent);
            return thresholds[Math.Min(GetTalent(talent), thresholds.Length - 1)];
        }

        private int[] GetTalentThresholds(string talent)
        {
            return talent == "Piloting" ? PilotingThresholds : KillThresholds;
        }

        private double GetTalentProgress(string talent)
        {
            switch (talent)
            {
                case "Piloting":
                    return mTimePlayed.TotalHours;
                case "Salvaging":
                    return mDebrisKills;
                case "Mining":
                    return mAsteroidKills;
                case "Lasers":
                    return GetKills(DamageType.Laser);
                case "Mass Drivers":
                    return GetKills(DamageType.Mass);
                case "Plasma Cannons":
                    return GetKills(DamageType.Plasma);
            }
            throw new ArgumentException("Unknown talent: " + talent);
        }

        /// <summary>
        /// Ships destroyed by damage of this type.
        /// </summary>
        public int GetKills(DamageType type)
        {
            int kills;
            mKills.TryGetValue(type, out kills);
            return kills;
        }

        /// <summary>
        /// Counts a kill: asteroids and wrecks on their own, ships by the damage type of the last
        /// hit.
        /// </summary>
        public void NotifyOfKill(Pawn victim, DamageType type)
        {
            if (victim is Asteroid)
            {
                mAsteroidKills++;
            }
            else if (victim is Salvage)
            {
                mDebrisKills++;
            }
            else if (victim is SpaceShip)
            {
                mKills[type] = GetKills(type) + 1;
            }
        }

        #endregion

        #region Resources and Items

        /// <summary>
        /// "Iron", "Aluminium", "Tungsten", "Machinery" or "Electricals", in m³.
        /// </summary>
        public int GetResource(string resource)
        {
            return mResources[resource];
        }

        public void IncreaseResource(string resource, int amount)
        {
            mResources[resource] += amount;
        }

        /// <summary>
        /// Enumerates a snapshot, so items may be added or removed while looping.
        /// </summary>
        public IEnumerable<ItemData> ForEachItem()
        {
            foreach (ItemData item in mItems.ToArray())
            {
                yield return item;
            }
        }

        public void AddItem(ItemData item)
        {
            mItems.Add(item);
        }

        public void RemoveItem(ItemData item)
        {
            mItems.Remove(item);
        }

        /// <summary>
        /// Takes the cost and adds the item, only when the credits cover it.
        /// </summary>
        public bool BuyItem(ItemData item)
        {
            if (mCredits < item.Cost)
            {
                return false;
            }
            mCredits -= item.Cost;
            mItems.Add(item);
            return true;
        }

        #endregion

        #region Ships

        /// <summary>
        /// A copy of the owned ships (the one flying is not among them).
        /// </summary>
        public ActiveShipData[] GetShips()
        {
            return mShips.ToArray();
        }

        public IEnumerable<ActiveShipData> ForEachShip()
        {
            foreach (ActiveShipData ship in mShips.ToArray())
            {
                yield return ship;
            }
        }

        public void AddShip(ActiveShipData ship)
        {
            mShips.Add(ship);
        }

        public void RemoveShip(ActiveShipData ship)
        {
            mShips.Remove(ship);
        }

        /// <summary>
        /// Whether the resources cover the design: the three metals pooled against its metal
        /// requirement, and its machinery and electricals.
        /// </summary>
        public bool CanBuildShip(TemplateShipData ship)
        {
            return GetResource("Tungsten") + GetResource("Aluminium") + GetResource("Iron") >= ship.MetalRequirement
                && GetResource("Machinery") >= ship.MachineryRequirement
                && GetResource("Electricals") >= ship.ElectronicRequirement;
        }

        /// <summary>
        /// Builds the design with the given share of each metal, as Manufacturing shows it: each
        /// metal's share of the metal requirement, rounded, plus the machinery and electricals.
        /// Refused, with nothing taken, when a resource is short or the pilot grade is below the
        /// design's. The metals set the new ship's hull and mass.
        /// </summary>
        public bool BuildShip(TemplateShipData ship, float tungsten, float aluminium, float iron)
        {
            int tungstenAmount = (int)Math.Round(ship.MetalRequirement * tungsten);
            int aluminiumAmount = (int)Math.Round(ship.MetalRequirement * aluminium);
            int ironAmount = (int)Math.Round(ship.MetalRequirement * iron);

            if (ship.PointRequirement > mLevel
                || GetResource("Tungsten") < tungstenAmount
                || GetResource("Aluminium") < aluminiumAmount
                || GetResource("Iron") < ironAmount
                || GetResource("Machinery") < ship.MachineryRequirement
                || GetResource("Electricals") < ship.ElectronicRequirement)
            {
                return false;
            }

            mResources["Tungsten"] -= tungstenAmount;
            mResources["Aluminium"] -= aluminiumAmount;
            mResources["Iron"] -= ironAmount;
            mResources["Machinery"] -= ship.MachineryRequirement;
            mResources["Electricals"] -= ship.ElectronicRequirement;

            mShips.Add(new ActiveShipData(
                TemplateShipData.GetMassValue(ship.Mass, iron, aluminium, tungsten),
                TemplateShipData.GetHullValue(ship.Hull, iron, aluminium, tungsten),
                ship));
            return true;
        }

        #endregion
    }
}
