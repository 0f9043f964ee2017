/*
 * Walks the player through a fixed series of control prompts and shows one at a time in the
 * bottom-right corner of the title-safe area. Each prompt pairs its text and colour with a check
 * that reads live game state, such as map visibility, the player's deceleration setting, the
 * player's shots or key presses. Update ticks only the prompt at the head of the queue and drops
 * it once its check passes. When the last prompt is dropped, the component removes itself from its
 * HUD and posts a completion message.
 */
using System;
using System.Collections.Generic;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.Ships.Shots;

namespace SpaceSalvagerBeta.Objects.HUDLibrary
{
	public class Tutorial : HUDComponent
	{
		/// <summary>
		/// Pending prompts in the order they must be completed; the head is the one drawn and
		/// tested.
		/// </summary>
		private Queue<TutorialData> mTutorialData;

		public Tutorial(HUD owner, float depth) : base(owner, depth, new Buttons[] { Buttons.BigButton }, Keys.None)
		{
			mTutorialData = new Queue<TutorialData>();

			// Each prompt text picks its keyboard or gamepad wording once, here, from
			// Owner.Owner.Keyboard, so the wording does not change if the input mode changes
			// later.
			PlayerController ctrl = owner.Owner.GetPlayerShip().GetController() as PlayerController;

			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "R" : "X"),
				Color.CornflowerBlue,
				delegate()
				{
					return Owner.FindComponent(typeof(MapDisplay.MapDisplay)).Visible;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "Left-Shift" : "Y"),
				Color.Yellow,
				delegate()
				{
					return Owner.Owner.Player.NaturalDeceleration;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "Left-Shift" : "Y") + " Again",
				Color.Yellow,
				delegate()
				{
					return !Owner.Owner.Player.NaturalDeceleration;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "R" : "X") + " Again",
				Color.CornflowerBlue,
				delegate()
				{
					return !Owner.FindComponent(typeof(MapDisplay.MapDisplay)).Visible;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "Space" : "Left-Trigger"),
				Color.Gray,
				delegate()
				{
					// Passes as soon as any Shot in the sector belongs to the player's ship.
					foreach (DrawableObject obj in Owner.Owner.ComponentOwner.FindObjectByType(typeof(Shot)))
						if (((Shot)obj).ShipOwner == Owner.Owner.GetPlayerShip())
							return true;
					return false;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "Escape" : "Start"),
				Color.White,
				delegate()
				{
					return Owner.Owner.Keyboard ? GamePadManager.IsKeyDown(Keys.Escape) : GamePadManager.IsButtonDown(Buttons.Start, Owner.Owner.PlayerIndex);
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press " + (Owner.Owner.Keyboard ? "R" : "X") + " Again",
				Color.CornflowerBlue,
				delegate()
				{
					return Owner.FindComponent(typeof(MapDisplay.MapDisplay)).Visible;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Fly to Station " + (Owner.Owner.Keyboard ? "(Left Button)" : "(Right-Trigger)"),
				Color.White,
				delegate()
				{
					// Only the first Interactable that is not a JumpGate is tested, and the loop
					// returns on it. Squared distance is compared with the squared collision
					// radius, so no square root is needed. For example, a radius of 50 passes
					// below a squared distance of 2500.
					foreach (DrawableObject obj in Owner.Owner.ComponentOwner.FindObjectByType(typeof(Interactable)))
						if (!(obj is JumpGate))
							return ((Interactable)obj).FindDistanceSquared(Owner.Owner.GetPlayerShip()) < ((Interactable)obj).CollisionComponent.CircularRadius * ((Interactable)obj).CollisionComponent.CircularRadius;
					return false;
				}));
			mTutorialData.Enqueue(new TutorialData(
				"Press and Hold " + (Owner.Owner.Keyboard ? "Left-Alt" : "A"),
				Color.Green,
				delegate()
				{
					return Owner.Owner.Keyboard ? GamePadManager.IsKeyDown(Keys.LeftAlt) : GamePadManager.IsButtonDown(Buttons.A, Owner.Owner.PlayerIndex);
				}));
		}

		protected override void Update(float delta)
		{
			// Only the head prompt is updated, so the later checks stay idle until their turn even
			// if their condition already holds.
			if (mTutorialData.Peek().Update(delta))
			{
				mTutorialData.Dequeue();
				// Removing the component here, as the last prompt is dequeued, keeps Draw from
				// peeking into an empty queue.
				if (mTutorialData.Count <= 0)
				{
					Owner.RemoveComponent(this);
					Owner.AddBigMessage("Callibration Complete", Owner.Owner.GetPlayerShip(), Color.CornflowerBlue);
				}
			}
		}

		protected override void Draw(SpriteBatch renderer)
		{
			renderer.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Matrix.Identity);

			Color col = mTutorialData.Peek().Colour;
			string message = mTutorialData.Peek().Message;

			SpriteFont font = FontManager.GetFont("Spaceworm_Title").Small;
			// The text's measured size is subtracted from the bottom-right corner, so the string
			// ends flush with that corner whatever its length.
			Vector2 pos = new Vector2(Owner.Owner.Viewport.TitleSafeArea.Right, Owner.Owner.Viewport.TitleSafeArea.Bottom) - font.MeasureString(message);
			renderer.DrawString(font, message, pos, col);

			renderer.End();
		}

		public override void PlayerUndocked() { }
		public override void PlayerChangedSectors() { }
		public override void PlayerChangedViewports() { }

		private class TutorialData
		{
			/// <summary>
			/// A condition polled once per update; true means the prompt is done.
			/// </summary>
			public delegate bool CheckIsDone();

			private string mMessage;
			private CheckIsDone mDone;
			private float mLife;
			private Color mColour, mRenderColour;

			public string Message { get { return mMessage; } }
			public Color Colour { get { return mRenderColour; } }

			public TutorialData(string message, Color colour, CheckIsDone done)
			{
				mMessage = message;
				// Starting at float.MinValue makes the first Update clamp mLife to 0, so every
				// prompt starts fully transparent.
				mLife = float.MinValue;
				mColour = colour;
				mRenderColour = Color.Transparent;
				mDone = done;
			}

			public bool Update(float delta)
			{
				// Fades the prompt in over one second of accumulated delta. For example, with a
				// delta of 0.25 the alpha goes 0, 0.25, 0.5, 0.75 and stays at 1.
				mLife = MathHelper.Clamp(mLife + delta, 0, 1);
				mRenderColour = Tools.PremultiplyAlpha(mColour, mLife);
				return mDone();
			}
		}
	}
}
