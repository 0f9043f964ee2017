/*
 * Draws an arrow around the player ship that points toward a target and labels it with distance
 * and text. Each Update hides the arrow whenever Scaler.CheckDistance returns true for the two
 * positions and the default viewport size. Otherwise it turns the arrow to face the target and
 * pushes it out along that direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.HUDLibrary.MapDisplay
{
	public class MapPointer : Sprite
	{
		private DrawableObject mPlayerShip,mTarget;
		private string mText;
		private float mMultiplier;

		public DrawableObject PlayerShip
		{
			get{return mPlayerShip;}
		}
		public DrawableObject Target
		{
			get{return mTarget;}
		}
		public string Text
		{
			get{return mText;}
		}
		public MapPointer (float multiplier, DrawableObject player, DrawableObject target,string text, string texture,DrawableObject owner, float depth) : base (texture, owner, depth)
		{
			mPlayerShip = player;
			mTarget = target;
			mText = text;
			// Half the height from GetBounds is added to the given radius, so the offset also
			// covers the arrow's own length.
			mMultiplier = multiplier + (GetBounds ().Height * 0.5f);
		}
		protected override void Update (float delta)
		{
			base.Update (delta);
			Visible = !Scaler.CheckDistance (mPlayerShip.Position, mTarget.Position, new Vector2 (Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height));
			if (Visible)
			{
				Vector2 dir = Vector2.Normalize(mTarget.Position-mPlayerShip.Position);
				Rotation = Tools.Vector2ToRadians (dir) + MathHelper.PiOver2;
				Offset = dir * mMultiplier;
			}
		}
		/// <summary>
		/// A distance of 2500 gives 2.50km and 750 gives 750.00m, each followed by a newline and
		/// the text; with no text the result is empty.
		/// </summary>
		public string GetDistanceText()
		{
			if (string.IsNullOrEmpty (mText))
			{
				return string.Empty;
			}
			string d = string.Empty;
			float distance = Vector2.Distance (mPlayerShip.Position, mTarget.Position);
			if (distance >= 1000)
			{
				d += ((distance * 0.001f)).ToString ("#,##0.00") + "km";
			}
			else
			{
				d += distance.ToString ("##0.00") + 'm';
			}
			return d + '\n' + mText;
		}
	}
}
