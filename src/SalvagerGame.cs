/*
 * Serves as the XNA game base class that the other parts of the game reach through the component
 * list. Services, managers, multiplayer roles and sectors are all stored as GameComponents and
 * found by a linear type scan. A static ThreadLock guards the graphics device, held from BeginDraw
 * to EndDraw so other threads can wait on it. Sectors are created lazily by name from DataManager
 * and added disabled and invisible. Subclasses supply logging, trial detection and worker graphics
 * creation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Components.Multiplayer;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Games;
using System;

namespace SpaceSalvagerBeta
{
	public abstract class SalvagerGame : Game
	{
		/// <summary>
		/// Static and created only once, so every game instance shares the same lock. Initialise
		/// rebinds it to each new GraphicsDeviceManager.
		/// </summary>
		private static ThreadLock mGraphicsLock;
		private static GraphicsDeviceManager mGraphicsDeviceManager;

		public static ThreadLock GraphicsLock { get { return mGraphicsLock; } }
		public static GraphicsDeviceManager GraphicsDeviceManager { get { return mGraphicsDeviceManager; } }

		/// <summary>
		/// Each of these lookups returns the first component of its type, or null if none is
		/// registered.
		/// </summary>
		public MyServices MyServices { get { foreach (GameComponent comp in Components) if (comp is MyServices) return comp as MyServices; return null; } }
		public SalvagerServices SalvagerServices { get { foreach (GameComponent comp in Components) if (comp is SalvagerServices) return comp as SalvagerServices; return null; } }
		public CollisionManager CollisionManager { get { foreach (GameComponent comp in Components) if (comp is CollisionManager) return comp as CollisionManager; return null; } }
		public MissionManager MissionManager { get { foreach (GameComponent comp in Components) if (comp is MissionManager) return comp as MissionManager; return null; } }
		public Client MultiplayerClient { get { foreach (GameComponent comp in Components) if (comp is Client) return comp as Client; return null; } }
		public Server MultiplayerServer { get { foreach (GameComponent comp in Components) if (comp is Server) return comp as Server; return null; } }
		public Entity MultiplayerEntity { get { foreach (GameComponent comp in Components) if (comp is Entity) return comp as Entity; return null; } }

		protected SalvagerGame()
		{
			mGraphicsDeviceManager = new GraphicsDeviceManager(this);

			if (mGraphicsLock == null)
				mGraphicsLock = new ThreadLock();
			mGraphicsLock.Initialise(mGraphicsDeviceManager);

			PlayerData.LoadSettings(this);
			Content.RootDirectory = "Content";
			// On an unhandled exception, every local player known to MyServices is saved before
			// the process goes down.
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
			{
				if (MyServices != null)
					foreach (LocalPlayer player in MyServices.Players)
						player.Save(null);
			};
		}

		protected override void Initialize()
		{
			// Added before base.Initialize so that XNA initialises it together with the other
			// components.
			if (SalvagerServices == null)
				Components.Add(new SalvagerServices(this));
			base.Initialize();
		}

		protected override void LoadContent()
		{
			bool loadingAdded = false;
			foreach (GameComponent comp in Components)
				if (comp is Loading)
				{
					loadingAdded = true;
					break;
				}

			// Loading is added only once; base.LoadContent runs only on the call that adds it.
			if (!loadingAdded)
			{
				Loading load = new Loading(this);
				load.Initialize();
				Components.Add(load);

				base.LoadContent();
			}
		}

		protected override void UnloadContent()
		{
		}

		protected override bool BeginDraw()
		{
			if (!GraphicsDevice.IsDisposed && base.BeginDraw())
			{
				// Taken only when drawing will go ahead. XNA calls EndDraw only after BeginDraw
				// returns true, so each Lock has a matching Unlock.
				mGraphicsLock.Lock();
				return true;
			}
			return false;
		}

		protected override void EndDraw()
		{
			mGraphicsLock.Unlock();
			base.EndDraw();
		}

		public void ResetSectors()
		{
			foreach (GameComponent comp in Components)
				if (comp is Space)
					((Space)comp).Reset();
		}

		public Space GetSpace(string name)
		{
			Space space = null;
			// The scan does not stop at a match, so if two sectors share a name, the last one
			// wins.
			foreach (GameComponent comp in Components)
				if (comp is Space)
					if (((Space)comp).Sector.Name == name)
						space = (Space)comp;

			if (space == null)
			{
				SectorData data = null;
				foreach (SectorData sec in DataManager.Sectors)
					if (sec.Name == name)
					{
						data = sec;
						break;
					}
				if (data == null)
					throw new Exception("Sector data does not exist!");

				// Planetary sectors get the Planetary subclass; every other type gets a plain
				// Space.
				if (data.Type == SectorData.SectorType.Planetary)
					space = new Planetary(this, data);
				else
					space = new Space(this, data);

				space.DrawOrder = 0;
				// New sectors start inactive and unseen; other code has to enable them.
				space.Enabled = false;
				space.Visible = false;
				Components.Add(space);

				Server serv = MultiplayerServer;
				// A running server is told about each newly created sector.
				if (serv != null)
					serv.NotifySectorAdded(space);
			}

			return space;
		}

		public static SalvagerGame GetGame()
		{
			return new WindowsGame();
		}

		public abstract void Log(string message);
		public abstract bool IsTrialMode();
		/// <summary>
		/// Makes the graphics resources that workers are waiting for, on the game thread.
		/// </summary>
		public abstract void RunWorkersGraphics();
	}
}
