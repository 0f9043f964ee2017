/*
 * Keeps current and maximum health for a piece of equipment, and the subclass's GetDamage turns a
 * raw hit into the health lost. Health at or below 12.5% of the maximum counts as low.
 */
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Health
{
	public abstract class BaseHealth : Equipment
	{
		private const float LowHealthPercentage = 0.125f;
		private float mMaxHealth, mCurrentHealth;
		public float MaxHealth
		{
			get{ return mMaxHealth;}
			protected set{ mMaxHealth = value;}
		}
		public float Health
		{
			get{return mCurrentHealth;}
			set{mCurrentHealth = value;}
		}
		public override SpaceShip Owner {
			get {
				return base.Owner;
			}
			// Assigning a ship recomputes MaxHealth from the template, passing the player when the
			// ship has a PlayerController and null otherwise; current health is left unchanged.
			set {
				base.Owner=value;
				if (Owner != null)
				{
					PlayerController controller = Owner.GetController () as PlayerController;
					MaxHealth = (TemplateData as HealthData).GetHealth(controller == null ? null : controller.Player.Player);
				}
			}
		}
		public BaseHealth(float health, HealthData data) : base(data)
		{
			mMaxHealth = health;
			mCurrentHealth = health;
		}
		public float GetHealthPercentage()
		{
			return (mCurrentHealth/mMaxHealth);
		}
		public bool IsLowHealth()
		{
			return GetHealthPercentage () <= LowHealthPercentage;
		}
		public void ResetHealth()
		{
			mCurrentHealth = MaxHealth;
		}
		/// <summary>
		/// Health 10 hit by 40, which GetDamage scales to 20, gives a change of -10, so health
		/// drops to 0 and 40 * 10 / 20 = 20 is returned; a hit fully absorbed returns 0.
		/// </summary>
		public virtual float Damage(float amount, DamageType damage)
		{
			float original = Health;
			float scaled = GetDamage (amount, damage);
			float change = original - scaled;
			if (change < 0)
			{
				Health = 0;
				// The share of the hit that the health left could not take, in the hit's own units.
				return amount * -change / scaled;
			}
			else
			{
				Health = change;
				return 0;
			}
		}
		protected abstract float GetDamage(float amount, DamageType damage);
	}
}
