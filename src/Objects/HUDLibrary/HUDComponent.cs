using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.HUDLibrary;

namespace SpaceSalvagerBeta.Objects.HUDLibrary
{
	/// <summary>
	/// Base for HUD parts: it handles the toggle input, a throttled update and a lock around both
	/// update and draw.
	/// </summary>
	public abstract class HUDComponent : IDisposable
	{
		bool mVisible, mEnabled;
		ThreadLock mLock;

		/// <summary>
		/// mTickTimer accumulates time and Update runs once it reaches mTickAlarm; with the default
		/// alarm of 0 that is every tick.
		/// </summary>
		float mTickTimer, mTickAlarm;
		HUD mOwner;
		float mDepth;

		Microsoft.Xna.Framework.Input.Buttons[] mToggleButton;
		Microsoft.Xna.Framework.Input.Keys mToggleKey;

		#region Properties
		public bool Visible { get { return mVisible; } set { mVisible = value; } }
		public bool Enabled { get { return mEnabled; } set { mEnabled = value; } }
		public float TickTimer { get { return mTickTimer; } }
		public float TickAlarm { get { return mTickAlarm; } protected set { mTickAlarm = value; } }
		public HUD Owner { get { return mOwner; } }
		public float Depth { get { return mDepth; } }
		#endregion


		#region Constructors

		public HUDComponent(HUD owner, float depth, Microsoft.Xna.Framework.Input.Buttons[] toggleButton, Microsoft.Xna.Framework.Input.Keys toggleKey)
		{
			mTickAlarm = 0;
			mEnabled = true;
			mVisible = true;

			mOwner = owner;
			mDepth = depth;

			mLock = new ThreadLock();
			mLock.Initialise(this);

			mToggleButton = toggleButton;
			mToggleKey = toggleKey;
		}

		#endregion

		#region Methods

		/// <summary>
		/// To be implemented by child classes, called every time the provided alarm goes off.
		/// </summary>
		protected abstract void Update(float delta);

		/// <summary>
		/// To be implemented by child classes, called everytime the HUD is needed to be redrawn.
		/// </summary>
		protected abstract void Draw(SpriteBatch renderer);

		/// <summary>
		/// To be implemented by child classes, called everytime the player undocks from a station.
		/// </summary>
		public abstract void PlayerUndocked();

		/// <summary>
		/// To be implemented by child classes, called everytime the player moves from one sector to another.
		/// </summary>
		public abstract void PlayerChangedSectors();

		/// <summary>
		/// To be implemented by child classes, called everytime the players viewport is changed.
		/// </summary>
		public abstract void PlayerChangedViewports();

		/// <summary>
		/// Updates this component, if its not enabled there's no point in updating it logically (TickTimer) or displaying it.
		/// </summary>
		public void Tick(float delta)
		{
			try
			{
				// Lock this object to the executing thread.
				mLock.Lock();

				#region Determine whether the component is toggled or not.

				bool check = true;

				// Every toggle button has to be newly pressed for the toggle to happen; with an
				// empty array the check stays true and the component toggles on every tick.
				foreach (Microsoft.Xna.Framework.Input.Buttons button in mToggleButton)
					if (!GamePadManager.IsButtonDownExclusive(button, mOwner.Owner.PlayerIndex))
						check = false;

				// The toggle key is only consulted when the owner uses the keyboard.
				if (mOwner.Owner.Keyboard && GamePadManager.IsKeyDownExclusive(mToggleKey))
					check = true;

				if (check)
				{
					// Enabled and visible flip together, so a hidden component also stops
					// updating.
					mEnabled = !mEnabled;
					mVisible = !mVisible;
				}

				#endregion

				if (mEnabled)
				{
					#region Update the component.

					mTickTimer += delta;

					if (mTickTimer >= mTickAlarm)
					{
						// Update the component.
						Update(mTickTimer);

						// Reset the timer.
						mTickTimer = 0;
					}
					#endregion
				}
			}

			catch (Exception e)
			{
				Owner.Game.Log(e.ToString());
			}

			finally
			{
				// If Lock itself throws, Unlock here throws as well, since this thread doesn't
				// hold the lock.
				mLock.Unlock();
			}
		}

		public void Render(SpriteBatch renderer)
		{
			try
			{
				// Lock this object to the executing thread.
				mLock.Lock();

				#region Draw the component.
				if (mVisible)
					Draw(renderer);

				#endregion
			}
			catch (Exception e) { Owner.Game.Log(e.ToString());
				try
				{
					// After a draw failure the batch is ended so the next Begin doesn't fail;
					// errors from End are only logged.
					renderer.End();
				}
				catch (Exception ex)
				{
					Owner.Game.Log(ex.ToString());
				}
			}

			finally
			{
				mLock.Unlock();
			}
		}

		public void Dispose()
		{
			
		}

		public void Lock()
		{
			mLock.Lock();
		}

		public void Unlock()
		{
			mLock.Unlock();
		}

		public void ForceUpdate()
		{
			// Makes the next enabled Tick run Update, because the timer then starts at the alarm
			// value.
			mTickTimer = mTickAlarm;
		}

		/// <summary>
		/// Draws a graphically simple backdrop for this component.
		/// </summary>
		protected void DrawRectangle(Rectangle rect, Color colour, SpriteBatch renderer, float depth)
		{
			// Display the backdrop.
			Rectangle empty = Rectangle.Empty;
			Texture2D texture = TextureManager.GetSpriteData("Blank", out empty, out empty);
			renderer.Draw(texture, rect, empty, colour, 0f, Vector2.Zero, SpriteEffects.None, depth);
		}

		#endregion
	}
}
