/*
 * Creates a wreck that holds scrap resources and, when it comes from a ship, one of that ship's
 * fitted items. A ship's template sets the amounts of iron, electricals and machinery, while a
 * wreck without a ship gets random amounts. The sprite and collision size are also chosen here.
 * When a player touches a destroyed wreck, each non-zero resource is scattered as a separate pile,
 * scaled by the player's salvaging talent. The network methods carry electricals, machinery and
 * the loot name as tagged values on top of the base resource data.
 */
using System;
using System.Collections.Generic;

using Lidgren.Network;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Miscellaneous;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Components.Space;

using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Components;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
	public class Salvage : Resource
	{
		private const int MaxHP = 4000;
		private const int MaxRandomMetals = 1000;

		private int mElectricals;
		public int Electricals { get { return mElectricals; } protected set { mElectricals = value; } }

		private int mMachinery;
		public int Machinery { get { return mMachinery; } protected set { mMachinery = value; } }

		private ItemData mLoot;
		public ItemData Loot { get { return mLoot; } }
		/// <summary>
		/// Source ship; null makes the wreck random. It is assigned before InitialiseLoot runs,
		/// because that method branches on it.
		/// </summary>
		private SpaceShip mTarget;

		public Salvage(Vector2 position, SpaceShip target, Space owner)
			: base(MaxHP, position, owner)
		{
			mTarget = target;

			int tungsten, aluminium, iron;
			this.InitialiseLoot(out tungsten, out aluminium, out iron);

			this.Iron = iron;
			this.Aluminium = aluminium;
			this.Tungsten = tungsten;
		}

		public Salvage(Level owner, NetIncomingMessage msg) : base(owner, msg) { }

		protected override void InitialiseLoot(out int tungsten, out int aluminium, out int iron)
		{
			tungsten = aluminium = iron = 0;

			// Fraction of the resource amounts that survives, from 0 up to but not including 0.1.
			float totalDamage = (float)Managers.Configuration.Random.NextDouble() * 0.1f;

			float colScale = 1;
			if (mTarget != null)
			{
				tungsten = 0;
				aluminium = 0;

				// Scales the template's build requirements. For example, a MetalRequirement of 500
				// with totalDamage 0.05 gives 25 iron.
				mElectricals = (int)Math.Round(totalDamage * mTarget.Template.ElectronicRequirement);
				mMachinery = (int)Math.Round(totalDamage * mTarget.Template.MachineryRequirement);
				iron = (int)Math.Round(totalDamage * mTarget.Template.MetalRequirement);

				// generate random loot
				List<ItemData> loot = new List<ItemData>();

				if (mTarget.GetEquipment<Engine>() != null)
					loot.Add(mTarget.GetEquipment<Engine>().TemplateData);

				if (mTarget.GetEquipment<Armour>() != null)
					loot.Add(mTarget.GetEquipment<Armour>().TemplateData);

				if (mTarget.GetEquipment<Shield>() != null)
					loot.Add(mTarget.GetEquipment<Shield>().TemplateData);

				Weapon[] weapons = mTarget.GetWeapons();
				foreach (Weapon weap in weapons)
					loot.Add(weap.TemplateData);

				// One fitted item is picked uniformly from engine, armour, shield and weapons. If
				// the ship has none of these, mLoot is left unchanged.
				if (loot.Count > 0)
					mLoot = loot[Managers.Configuration.Random.Next(0, loot.Count)];

				// The wreck's scale is twice the larger ratio of ship bounds to wreck bounds. For
				// example, a 64x32 ship over a 32x32 wreck gives ratios (2, 1), so the scale is 4.
				Vector2 colBounds = new Vector2(mTarget.RenderComponent.GetBounds().Width, mTarget.RenderComponent.GetBounds().Height) / new Vector2(RenderComponent.GetBounds().Width, RenderComponent.GetBounds().Height);
				colScale = colBounds.X > colBounds.Y ? colBounds.X : colBounds.Y;
				colScale *= 2;
			}
			else
			{
				mLoot = null;

				// Exactly one of the three metals gets an amount; the other two stay 0.
				switch (Managers.Configuration.Random.Next(3))
				{
					case 0:
						// Random.Next(250, 1000) yields 250 to 999 before the damage factor. For
						// example, 600 times 0.05 rounds to 30.
						tungsten = (int)Math.Round(Managers.Configuration.Random.Next((int)Math.Round(MaxRandomMetals * 0.25f), MaxRandomMetals) * totalDamage);
						break;
					case 1:
						aluminium = (int)Math.Round(Managers.Configuration.Random.Next((int)Math.Round(MaxRandomMetals * 0.25f), MaxRandomMetals) * totalDamage);
						break;
					case 2:
						iron = (int)Math.Round(Managers.Configuration.Random.Next((int)Math.Round(MaxRandomMetals * 0.25f), MaxRandomMetals) * totalDamage);
						break;
				}

				mElectricals = (int)Math.Round(Managers.Configuration.Random.Next((int)Math.Round(MaxRandomMetals * 0.25f), MaxRandomMetals) * totalDamage);
				mMachinery = (int)Math.Round(Managers.Configuration.Random.Next((int)Math.Round(MaxRandomMetals * 0.25f), MaxRandomMetals) * totalDamage);

				// Random wrecks scale from 1 up to just under 2 with their damage factor.
				colScale += totalDamage * 10;
			}

			this.RenderComponent.Scale = new Vector2(colScale);
			// The radius is half of the larger bounds dimension, read after the new scale is
			// applied.
			this.CollisionComponent.CircularRadius = ((this.RenderComponent.GetBounds().Width > this.RenderComponent.GetBounds().Height ? this.RenderComponent.GetBounds().Width : this.RenderComponent.GetBounds().Height) * 0.5f);
		}

		protected override void OnTouch(PlayerController pc)
		{
			if (!this.IsAlive())
			{
				// For example, a talent of 3 with a TalentPercentage of 0.05 gives a modifier of
				// 1.15, so 100 machinery drops as 115.
				float scrapModifyer = 1 + (pc.Player.Player.GetTalent("Salvaging") * ItemData.TalentPercentage);

				// Piles fan out from a random start angle and step a quarter turn for each pile
				// actually spawned. With more than four piles, the fifth lines up with the first.
				float angle = (float)(Managers.Configuration.Random.NextDouble() * Math.PI * 2);
				float angleInterval = (float)(Math.PI / 2);

				if (mMachinery > 0)
				{
					this.SpawnLoot(ResourceType.Machinery, (int)Math.Round(mMachinery * scrapModifyer), null, angle);
					angle += angleInterval;
				}
				if (mElectricals > 0)
				{
					this.SpawnLoot(ResourceType.Electricals, (int)Math.Round(mElectricals * scrapModifyer), null, angle);
					angle += angleInterval;
				}
				if (Aluminium > 0)
				{
					this.SpawnLoot(ResourceType.Aluminium, (int)Math.Round(Aluminium * scrapModifyer), null, angle);
					angle += angleInterval;
				}
				if (Iron > 0)
				{
					this.SpawnLoot(ResourceType.Iron, (int)Math.Round(Iron * scrapModifyer), null, angle);
					angle += angleInterval;
				}
				if (Tungsten > 0)
				{
					this.SpawnLoot(ResourceType.Tungsten, (int)Math.Round(Tungsten * scrapModifyer), null, angle);
					angle += angleInterval;
				}
				if (mLoot != null)
				{
					// Item loot uses -1 as its amount and passes the ItemData itself.
					this.SpawnLoot(ResourceType.Loot, -1, mLoot, angle);
					angle += angleInterval;
				}
			}
		}

		/// <summary>
		/// X is the current health and Y is the fixed maximum.
		/// </summary>
		protected override Point GetHealthMinMax() { return new Point(this.GetHealth(), MaxHP); }

		protected override void Update(float delta)
		{
			base.Update(delta);

			SpriteAnimation render = RenderComponent as SpriteAnimation;
			const int maxRenders = 8;
			// The sheet is treated as 8 rows of frames. Once the frame reaches the right edge of
			// the animation bounds on or past the last row, the source rectangle goes back to the
			// top-left frame. For example, with 64-pixel frames the total height is 512.
			if (render.Source.Right >= render.AnimationBounds.Right)
			{
				int totalheight = maxRenders * render.Source.Height;

				// end of animation, restart next tick
				if (render.Source.Bottom >= totalheight)
					render.Source = new Rectangle(0, 0, render.Source.Width, render.Source.Height);
			}
		}

		public override Color[] GetHealthColours() { return new Color[] { Color.Silver }; }

		public override Objects.RenderObjects.Sprite GetExplosionSprite() { return RenderComponent as Sprite; }
		protected override string GetTexture() { return "salvage_sheet"; }

		#region Network Methods
		protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
		{
			// Each value is written after its tag string; TakeUpdateNetworkData matches on these
			// same tags.
			base.GetUpdateNetworkData(msg);
			msg.Write("ELECTRICALS"); msg.Write(this.mElectricals);
			msg.Write("MACHINERY"); msg.Write(this.mMachinery);
			msg.Write("LOOT_NAME");
			// The literal "NULL" marks the absence of loot, since the item is sent by name only.
			if (this.mLoot == null)
				msg.Write("NULL");
			else
				msg.Write(this.mLoot.Name);
		}

		protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
		{
			switch (name)
			{
				case "ELECTRICALS":
					this.mElectricals = msg.ReadInt32();
					break;
				case "MACHINERY":
					this.mMachinery = msg.ReadInt32();
					break;

				case "LOOT_NAME":
					string readLoot = msg.ReadString();
					if (readLoot == "NULL")
						this.mLoot = null;
					else
						this.mLoot = DataManager.GetItem(readLoot).Clone();
					break;

				default:
					// Unknown tags go to the base class, so base fields and these fields can be
					// read in any order.
					base.TakeUpdateNetworkData(name, msg);
					break;
			}

		}
		#endregion

		protected override CircularCollision SpawnCollision()
		{
			CircularCollision col = new CircularCollision(this);
			// Starts the wreck's collision circle at half the default radius that
			// CircularCollision gives this object.
			col.CircularRadius *= 0.5f;
			return col;
		}
	}
}
