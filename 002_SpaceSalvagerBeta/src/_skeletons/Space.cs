// COMPILE-ONLY SKELETON (temporary). Replaced by Shield.cs, Hull.cs, LifeFadeEffect.cs, Beacon.cs.
using System; using Microsoft.Xna.Framework; using Lidgren.Network;
using SpaceSalvagerBeta.Components; using SpaceSalvagerBeta.Components.Space; using SpaceSalvagerBeta.Objects.Data.Ships; using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.GameObjects; using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons; using SpaceSalvagerBeta.Objects.ResourceObjects;
namespace SpaceSalvagerBeta.Objects.Ships.Modules.Health
{
	public class Shield : BaseHealth
	{
		public Shield(ShieldData t) : base(t.GetHealth(null), t) { }
		protected override float GetDamage(float amount, DamageType damage) { return amount; }
		protected override void Update(float delta) { }
	}
	public class Hull : BaseHealth
	{
		public Hull(HullData t) : base(t.GetHealth(null), t) { }
		public Hull(ActiveShipData s) : base(0, null) { }
		protected override float GetDamage(float amount, DamageType damage) { return amount; }
		protected override void Update(float delta) { }
	}
}
namespace SpaceSalvagerBeta.Objects.ResourceObjects.Spawners
{
	public class LifeFadeEffect : GameObject
	{
		public LifeFadeEffect(float life, Resource target) : base(target.ComponentOwner) { }
		protected override void Update(float delta) { }
	}
}
namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
	public class Beacon : DrawableObject
	{
		public Beacon(Vector2 position, Space owner) : base(position, owner) { }
		public Beacon(Level owner, NetIncomingMessage msg) : base(owner, msg) { }
		public bool Visited { get { return false; } }
		protected override void Update(float delta) { }
	}
}
