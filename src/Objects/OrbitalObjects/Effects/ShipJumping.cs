/*
 * Plays a ship's jump through a gate as a timed effect that lasts as long as the named sound
 * effect. The constructor stops the ship and spawns a sprite carrying a particle engine at the
 * gate. Each Update counts the life down: it fades the ship out, pins it to the gate, grows and
 * spins the sprite, and in the second half pushes the sprite away from the origin while Render
 * draws a tractor beam from it back to the gate that fades in. When the life runs out, the jump is
 * queued, the sprite and this object are destroyed, and OnDestruction is raised.
 */
using System;
using System.Collections.Generic;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.RenderObjects;
using Microsoft.Xna.Framework.Audio;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Menus.PlayerMenu;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.Effects.Particles;

namespace SpaceSalvagerBeta.Objects.OrbitalObjects.Effects
{
	public class ShipJumping : GameObject
	{
		private SpaceShip mShip;
		private float mMaxLife, mCurrentLife;

		private string mTarget;
		private JumpGate mSender;

		private Texture2D mTractorTexture;
		private Rectangle mTractorSource;

		private DrawableObject mEffect;
		private ParticleEngine mEngine;


		public new SpaceSalvagerBeta.Components.Space.Space ComponentOwner { get { return (SpaceSalvagerBeta.Components.Space.Space)base.ComponentOwner; } set { base.ComponentOwner = value; } }


		public ShipJumping(SpaceShip ship, JumpGate sender, string target, string sound_effect) : base(ship.ComponentOwner)
		{
			var effect = SoundManager.GetSoundEffect(sound_effect);

			mSender = sender;
			mShip = ship;
			// Life in seconds equals the sound's duration, so the effect ends when the sound does.
			mMaxLife = (float)effect.Duration.TotalSeconds;
			mCurrentLife = mMaxLife;

			mTarget = target;

			mTractorTexture = TextureManager.GetSpriteData("tractor_beam", out mTractorSource, out mTractorSource);

			ship.ComponentOwner.PlaySoundEffect(sound_effect, ship);
			ship.GetController().Enabled = false;
			ship.ForceImmediateHalt();

			mEffect = new DrawableObject(sender.Position, sender.ComponentOwner);
			// Drawn just above the ship's depth and starting at zero scale, so it grows out of
			// nothing.
			mEffect.RenderComponent = new Sprite("fuzzy_circle", sender, ship.GetDepth() + 0.001f);
			mEffect.RenderComponent.Scale = Vector2.Zero;
			sender.ComponentOwner.AddGameObject(mEffect);

			mEngine = new ExplosionEngine(null, mEffect, Vector2.Zero, 0.0125f, mEffect.RenderComponent.Colour, (mEffect.RenderComponent as Sprite).Texture);
			mEngine.SourceRectangle = (mEffect.RenderComponent as Sprite).Source;
			mEngine.MaxLife = 0.125f;
			mEffect.AttachComponent(mEngine);
		}

		protected override void Update(float delta)
		{
			mCurrentLife -= delta;

			if (mCurrentLife <= 0f)
			{
				// Remove the player's player menu.
				PlayerController controller = mShip.GetController() as PlayerController;
				// The cast result is used without a check, so the jumping ship is expected to be
				// driven by a PlayerController.
				PlayerMenu menu = controller.Player.GetPlayerMenu();

				if (menu != null)
				{
					ComponentOwner.Game.Components.Remove(menu);
					menu.Dispose();
				}

				// Jump target. The target sector may be built now, and MonoGame makes graphics
				// resources on the game thread only, which waits for this tick: the jump runs
				// there after this frame's ticks.
				var space = ComponentOwner;
				space.Game.SalvagerServices.QueueUIThread(space, delegate
				{
					space.JumpPlayer(controller.Player, mTarget);

					// Re-enable the ship's controller and bring him back to life.
					mShip.GetController().Enabled = true;
					mShip.RenderComponent.Fade = 1;
				});

				mEffect.Destroy();

				Destroy();
			}
			else
			{
				// Fade.
				if (mCurrentLife > mMaxLife * 0.75f)
				{
					// Over the first quarter of the life the ship fades from 1 to 0: with a 4 s
					// life and 3.5 s left, the fade is 1 - 0.5 / 1 = 0.5.
					float fade_start = mMaxLife * 0.75f;
					mShip.RenderComponent.Fade = 1f - (mMaxLife - mCurrentLife) / (mMaxLife - fade_start);
				}
				else
					mShip.RenderComponent.Fade = 0f;

				// Push it off the gate first, then do the particle effect.
				if (mCurrentLife < mMaxLife * 0.5f)
					mEffect.Position += Vector2.Normalize(mSender.Position) * Configuration.DefaultViewport.Height * delta * 16f;
				else
					mEffect.Position = mSender.Position;

				// Force the ship to be inside the station at all times.
				mShip.Position = mSender.Position;

				// Scale the tractor beam.
				mEffect.RenderComponent.Scale = new Vector2(mSender.RenderComponent.GetBounds().Width, mSender.RenderComponent.GetBounds().Height) / new Vector2((mEffect.RenderComponent as Sprite).Source.Width, (mEffect.RenderComponent as Sprite).Source.Height) * (1f - (mCurrentLife / mMaxLife));

				// Spin the particle effect.
				mEffect.Rotation += delta * (float)Math.PI * 2f;
			}
		}

		public override void Render(SpriteBatch renderer)
		{
			base.Render(renderer);

			float alpha_fade_start = mMaxLife * 0.5f;

			// Display the tractor beam.
			if (mCurrentLife < alpha_fade_start)
			{
				// Beam alpha grows from 0 at half life to 1 at the end: with a 4 s life and 1 s
				// left, it is (2 - 1) / 2 = 0.5; the beam is as wide as the ship's collision
				// circle.
				Color colour = Tools.PremultiplyAlpha(mEffect.RenderComponent.Colour, (alpha_fade_start - mCurrentLife) / (mMaxLife - alpha_fade_start));

				// Display the tractor beam.
				DrawManager.DrawLine(renderer, mTractorTexture, colour, (int)Math.Round(mShip.CollisionComponent.CircularRadius * 2f), mEffect.Position, mSender.Position, mTractorSource);
			}
		}

		protected override void OnDestroy()
		{
 			base.OnDestroy();

			// Raised after the base teardown, with null event arguments.
			if (mOnDestruction != null)
				mOnDestruction(this, null);
		}

		/// <summary>
		/// Occurs when this object is destroyed.
		/// </summary>
		private EventHandler mOnDestruction;
		public EventHandler OnDestruction { get { return mOnDestruction; } set { mOnDestruction = value; } }
	}
}
