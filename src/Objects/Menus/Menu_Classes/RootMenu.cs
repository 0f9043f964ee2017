using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using System.Threading;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
	/// <summary>
	/// Represents the root menu system for a module
	/// </summary>
	public class RootMenu : SalvagerComponent
	{
		/// <summary>
		/// The sprite batch used to render this menu
		/// </summary>
		private SpriteBatch mRenderer;

		/// <summary>
		/// The fullscreen render target
		/// </summary>
		private RenderTarget2D mRenderTarget;

		/// <summary>
		/// The player
		/// </summary>
		private LocalPlayer mPlayer;

		/// <summary>
		/// Ensures that only one render operation can
		/// be performed at a time
		/// </summary>
		private ManualResetEventSlim mRenderWait;

		/// <summary>
		/// Gets the player this menu belongs to
		/// </summary>
		public LocalPlayer Player
		{
			get
			{
				return this.mPlayer;
			}
		}

		/// <summary>
		/// Create a new instance of RootMenu
		/// </summary>
		/// <param name="game">The game this module belongs to</param>
		/// <param name="player">The player this menu belongs to</param>
		public RootMenu(SalvagerGame game, LocalPlayer player) : base(game)
		{
			this.mPlayer = player;
			this.mRenderWait = new ManualResetEventSlim(true);
		}

		/// <summary>
		/// Initialises this menu
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			this.mRenderer = new SpriteBatch(this.GraphicsDevice);
			// The off-screen image uses the default viewport size, not the player's own viewport.
			// Draw stretches it to the player's viewport bounds.
			this.mRenderTarget = new RenderTarget2D(this.GraphicsDevice, Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height);
		}

		/// <summary>
		/// Update the logic
		/// </summary>
		/// <param name="gameTime">The game time framing</param>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// A new render is queued only after the previous one has signalled. The event starts
			// set, so the first Update always queues one. While a render is pending, Draw keeps
			// showing the last finished image.
			if (this.mRenderWait.IsSet)
			{
				// The returned wait handle replaces the field. The next queue depends on
				// QueueUIThread setting that handle once RenderMenu completes.
				this.mRenderWait = this.Game.SalvagerServices.QueueUIThread(this,
					new SalvagerServices.SalvagerAsyncOperation(() =>
					{
						this.RenderMenu();
					})
				);
			}
		}

		/// <summary>
		/// Draws this root menu
		/// </summary>
		/// <param name="gameTime">The game time framing</param>
		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			// Draw switches to the player's viewport and then restores the previous one, so
			// components drawn afterwards keep their own viewport.
			Viewport oldViewport = this.GraphicsDevice.Viewport;
			this.GraphicsDevice.Viewport = this.mPlayer.Viewport;

			this.mRenderer.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			this.mRenderer.Draw(this.mRenderTarget, this.GraphicsDevice.Viewport.Bounds, Color.White);
			this.mRenderer.End();

			this.GraphicsDevice.Viewport = oldViewport;
		}

		/// <summary>
		/// Add a given game object to the world
		/// </summary>
		/// <param name="obj">The game object to be added</param>
		/// <returns>Whether or not the game object was added</returns>
		public override bool AddGameObject(GameObject obj)
		{
			return base.AddGameObject(obj);
		}

		/// <summary>
		/// Renders this menu system
		/// </summary>
		private void RenderMenu()
		{
			try
			{
				// The shared graphics lock keeps the target switch, the clear and the drawing from
				// interleaving with other users of the device. The target is reset to the back
				// buffer before the lock is released.
				SalvagerGame.GraphicsLock.Lock();

				this.GraphicsDevice.SetRenderTarget(this.mRenderTarget);
				// Clearing to transparent lets the game show through the menu wherever no object
				// draws.
				this.GraphicsDevice.Clear(Color.Transparent);

				// Immediate mode issues each draw as it is made, so objects appear in snapshot
				// order, which is ascending depth.
				this.mRenderer.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointWrap, null, null, null, Matrix.Identity);
				{
					//
					// Render all objects
					//
					GameObject[] objects = this.GetObjectsAsArray();

					foreach (GameObject obj in objects)
					{
						obj.Render(this.mRenderer);
					}
				}
				this.mRenderer.End();

				this.GraphicsDevice.SetRenderTarget(null);
			}
			finally
			{
				SalvagerGame.GraphicsLock.Unlock();
			}
		}
	}
}
