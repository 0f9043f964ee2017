/*
 * Models one laser beam fired by a ship's Laser: Reset raycasts along the owner's facing, damages
 * the first Pawn hit and records the beam end, then the shot lives for the weapon's rate-of-fire
 * time, fades out over MaxFade seconds and destroys itself. Update re-traces the beam each frame
 * unless this game is a multiplayer client, which gets life, beam end and fade through the
 * networking overrides instead. Render draws one additive line per light point of the owner's
 * template, from that point to the beam end.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;
using Lidgren.Network.Xna;

using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

namespace SpaceSalvagerBeta.Objects.Ships.Shots
{
	public class LaserShot : GameObject
	{
		private const int Width = 4;
		private const float MaxFade = 1f;

		//Data
		private Laser mWeapon;
		/// <summary>
		/// Beam reach, set in Initialise to the diagonal of the default viewport.
		/// </summary>
		private float mRange;

		//Networked Data
		private float mDamage;
		private float mLife;
		/// <summary>
		/// Seconds before the fade starts, taken from the weapon's rate of fire, so a beam lasts
		/// one firing interval plus the fade.
		/// </summary>
		private float mMaxLife;
		private Vector2 mBeamEnd;
		private float mFade;
		private Color mColour;
		private SpaceShip mOwner;

		//Owned Data
		private Texture2D mSprite;
		private Rectangle mSource;

		public SpaceShip Owner
		{
			get
			{
				return this.mOwner;
			}
		}

		public LaserShot(Laser weapon, Color colour, SpaceShip owner) : base(owner.ComponentOwner) 
		{
			this.mMaxLife = weapon.GetROF();
			this.mWeapon = weapon;
			this.mOwner = owner;
			this.mColour = colour;

			PlayerController controller = weapon.Owner.GetController() as PlayerController;
			// Talent-based damage applies only when the firing ship has a PlayerController;
			// otherwise null is passed.
			this.mDamage = weapon.TemplateData.GetDamage(controller != null ? controller.Player.Player : null);

			// Reset deals the damage, so constructing a shot also fires it.
			this.Reset();
		}

		public LaserShot(Level owner, NetIncomingMessage msg) : base(owner, msg) {}

		protected override void Initialise()
		{
			base.Initialise();

			this.mRange = new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height).Length();
			this.mSprite = TextureManager.GetSpriteData("tractor_beam", out this.mSource, out this.mSource);
            this.TickMax = 0f;
		}

		protected override void Update(Single delta)
		{
			if (this.ComponentOwner.Game.MultiplayerClient == null)
			{
				this.PerformRayTrace(out this.mBeamEnd);
			}
			
			this.mLife += delta;
			// E.g. with mMaxLife 0.5 and MaxFade 1, the shot is destroyed once mLife passes 1.5.
			if (this.mLife - this.mMaxLife > MaxFade)
			{
				this.Destroy();
				return;
			}

			// Fade stays above 1 until mMaxLife, then falls from 1 toward 0; e.g. mLife 1.0 and
			// mMaxLife 0.5 give 0.5.
			this.mFade = 1f - ((this.mLife - this.mMaxLife) / MaxFade);
		}

		public override void Render(SpriteBatch renderer)
		{
			try
			{
				// The lock is released in finally even when drawing throws; exceptions are logged,
				// not rethrown.
				this.Lock();
				Microsoft.Xna.Framework.Graphics.BlendState old = renderer.GraphicsDevice.BlendState;

				renderer.GraphicsDevice.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;
				foreach (Vector2 light in this.mOwner.Template.LightPoints)
				{
					// Squared beam length over squared range narrows the source for shorter beams;
					// e.g. a beam half the range gives factor 0.25.
					Single factor = Vector2.DistanceSquared(this.mOwner.Position, mBeamEnd) / (this.mRange * this.mRange);

					Rectangle final = this.mSource;
					final.Width = (Int32)(Math.Round(final.Width * factor));
					
					// Light points are ship-local; they are negated and rotated by the ship's
					// rotation plus 270 degrees to get the offset from the ship's position.
					Vector2 start = Vector2.Transform(new Vector2(-light.X, -light.Y),
													  Matrix.CreateRotationZ(MathHelper.ToRadians(270f) + this.mOwner.Rotation));

					DrawManager.DrawLine(renderer, this.mSprite, Tools.PremultiplyAlpha(this.mColour, this.mFade), Width,
										 start + this.mOwner.Position, this.mBeamEnd, final);
				}

				renderer.GraphicsDevice.BlendState = old;
			}
			catch (Exception e)
			{
				this.ComponentOwner.Game.Log(e.ToString());
			}
			finally
			{
				this.Unlock();
			}
		}

		#region Networking
		/// <summary>
		/// Each value follows a string tag that TakeUpdateNetworkData switches on, so the tags must
		/// match on both sides.
		/// </summary>
		protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
		{
			base.GetUpdateNetworkData(msg);

			msg.Write("LIFE");
			msg.Write(this.mLife);

			msg.Write("BEAM_END");
			msg.Write(this.mBeamEnd);

			msg.Write("FADE");
			msg.Write(this.mFade);
		}
		protected override void GetCreationNetworkData(NetOutgoingMessage msg)
		{
			base.GetCreationNetworkData(msg);

			msg.Write("MAX_LIFE");
			msg.Write(this.mMaxLife);

			msg.Write("DAMAGE");
			msg.Write(this.mDamage);

			msg.Write("COLOUR");
			msg.Write(this.mColour.PackedValue);

			msg.Write("OWNER_ID");
			// Sends the owner's tracked-object id, which the receiver maps back to its own
			// SpaceShip in TakeCreationNetworkData.
			msg.Write(this.ComponentOwner.Game.MultiplayerEntity.GetTrackedObject(this.mOwner).Value);
		}

		protected override void TakeUpdateNetworkData(String name, NetIncomingMessage msg)
		{
			switch (name)
			{
				case "LIFE":
					this.mLife = msg.ReadFloat();
					break;
				case "BEAM_END":
					this.mBeamEnd = msg.ReadVector2();
					break;
				case "FADE":
					this.mFade = msg.ReadFloat();
					break;
				default:
					base.TakeUpdateNetworkData(name, msg);
					break;
			}
		}

		protected override void TakeCreationNetworkData(String name, NetIncomingMessage msg)
		{
			switch (name)
			{
				case "MAX_LIFE":
					this.mMaxLife = msg.ReadFloat();
					break;
				case "DAMAGE":
					this.mDamage = msg.ReadFloat();
					break;
				case "COLOUR":
					this.mColour.PackedValue = msg.ReadUInt32();
					break;
				case "OWNER_ID":
					// The as cast leaves the owner null when the tracked object is not a
					// SpaceShip.
					this.mOwner = this.ComponentOwner.Game.MultiplayerEntity.GetTrackedObject(msg.ReadInt64()) as SpaceShip;
					break;

				default:
					base.TakeCreationNetworkData(name, msg);
					break;
			}
		}
		#endregion

		public Boolean IsDying()
		{
			// True once the beam has entered its fade-out phase.
			return mLife > mMaxLife;
		}

		public override Single GetDepth()
		{
			// Places the beam at a depth just below its owner's.
			return this.mOwner.GetDepth() - 0.0001f;
		}

		public void Reset()
		{
			this.mLife = 0f;
			this.mFade = MaxFade;

			Pawn target = this.PerformRayTrace(out this.mBeamEnd);
			if (target != null)
			{
				// Damage lands at the traced hit point and is credited to the weapon's owning
				// ship.
				target.Damage(this.mDamage, DamageType.Laser, this.mBeamEnd, this.mWeapon.Owner, target is SpaceShip == false);

				if (this.mWeapon != null)
				{
					Single[] health = target.GetHealthPercentages();
					// The last health percentage reaching zero counts as a kill and raises the
					// weapon's specialisation rank by one.
					if (health[health.Length - 1] <= 0)
					{
						this.mWeapon.TemplateData.SpecialisationRank += 1f;
					}
				}
			}
		}

		/// <summary>
		/// An exception from the owner's raycast is logged and treated as a miss.
		/// </summary>
		private Pawn PerformRayTrace(out Vector2 location)
		{
			try
			{
				Object hit = this.mOwner.PerformRayTrace(typeof(Pawn), this.mOwner.GetFacingDirection(), this.mRange, out location);
				if (hit is Pawn)
				{
					return (Pawn)hit;
				}
			}
			catch (Exception e)
			{
				this.ComponentOwner.Game.Log(e.ToString());
			}

			// A miss, or a hit that is not a Pawn, ends the beam at full range straight ahead of
			// the ship.
			location = this.GetDefaultEnd();
			return null;
		}

		private Vector2 GetDefaultEnd()
		{
			return (this.mOwner.GetFacingDirection() * this.mRange) + this.mOwner.Position;
		}
	}
}
