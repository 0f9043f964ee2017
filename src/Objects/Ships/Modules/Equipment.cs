using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
namespace SpaceSalvagerBeta.Objects.Ships.Modules
{
	public abstract class Equipment : GameObject
	{
		private ItemData mItemData;
		private SpaceShip mOwner;
		public ItemData TemplateData{get{return mItemData;}}
		
		/// <summary>
		/// Gets or sets the owner for the module.
		/// </summary>
		/// <value>The owner.</value>
		public virtual SpaceShip Owner{get{return mOwner;}set{mOwner = value;}}
		/// <summary>
		/// Throws if Owner has not been set yet.
		/// </summary>
		public SalvagerComponent ComponentOwner{get{return mOwner.ComponentOwner;}}
		
		/// <summary>
		/// Equipment has no game object owner of its own. It reaches components through the ship it
		/// is fitted to.
		/// </summary>
		public Equipment (ItemData template) : base (null)
		{
			mItemData = template;
		}
		/// <summary>
		/// Gets the colour used in the HUD.
		/// </summary>
		/// <returns>The colour.</returns>
		public virtual Color GetHUDColour()
		{
			return DataManager.GetItemColour (mItemData);
		}
		/// <summary>
		/// Cosine pulse between 0 and 1 with a one-second period. At t = 0 it is 1, and at t = 0.5
		/// it is 0.
		/// </summary>
		protected float GetTimeFrame()
		{
			float timeSin = (float) Configuration.GameTime.TotalGameTime.TotalSeconds;
			timeSin = ((float)Math.Cos(timeSin*MathHelper.TwoPi)+1)*0.5f;
			return timeSin;
		}
	}
}
