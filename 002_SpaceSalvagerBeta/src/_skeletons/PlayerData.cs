// COMPILE-ONLY SKELETON (temporary). Replaced by Objects/PlayerData.cs.
using System; using System.IO; using System.Collections.Generic;
using SpaceSalvagerBeta.Objects.Data; using SpaceSalvagerBeta.Objects.Data.Ships; using SpaceSalvagerBeta.Objects.GameObjects; using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
namespace SpaceSalvagerBeta.Objects
{
	public class PlayerData : IDisposable
	{
		public PlayerData(LocalPlayer player) { Player = player; }
		public static void LoadSettings(SalvagerGame game) { }
		public void SaveSettings() { }
		public bool LoadPlayerData(Stream s) { return false; }
		public bool LoadShips(Stream s) { return false; }
		public void SavePlayerData(Stream s) { }
		public void SaveShips(Stream s) { }
		public void Load(EventHandler<PlayerData> h) { }
		public void Save(EventHandler<PlayerData> h) { }
		public PlayerData Clone() { return this; }
		public void Dispose() { }
		public LocalPlayer Player { get; set; }
		public int Port { get { return 0; } }
		public string Station { get; set; }
		public bool NaturalDeceleration { get; set; }
		public TimeSpan TimePlayed { get; set; }
		public DateTime LastPlayed { get { return DateTime.Now; } }
		public void SectorVisited(SectorData s) { }
		public int Level { get { return 1; } }
		public int XP { get { return 0; } }
		public bool IncreaseXP(int x) { return false; }
		public int GetAttribute(string n) { return 0; }
		public void IncreaseAttribute(string n) { }
		public bool CheckAttribute(ItemData i) { return true; }
		public int GetTalent(string n) { return 0; }
		public int GetNextTalentThreshold(string n) { return 0; }
		public int DebrisKills { get { return 0; } }
		public int AsteroidKills { get { return 0; } }
		public int GetKills(DamageType t) { return 0; }
		public void NotifyOfKill(Pawn victim, DamageType type) { }
		public int Credits { get; set; }
		public int GetResource(string n) { return 0; }
		public void IncreaseResource(string n, int a) { }
		public IEnumerable<ItemData> ForEachItem() { yield break; }
		public void AddItem(ItemData i) { }
		public void RemoveItem(ItemData i) { }
		public bool BuyItem(ItemData i) { return false; }
		public ActiveShipData[] GetShips() { return new ActiveShipData[0]; }
		public IEnumerable<ActiveShipData> ForEachShip() { yield break; }
		public void AddShip(ActiveShipData s) { }
		public void RemoveShip(ActiveShipData s) { }
		public bool CanBuildShip(TemplateShipData s) { return false; }
		public bool BuildShip(TemplateShipData s, float t, float a, float i) { return false; }
	}
}
