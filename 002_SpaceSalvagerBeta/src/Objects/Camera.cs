using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects
{
	public class Camera
	{
		private Matrix mView;

		public Matrix View
		{
			get
			{
				return this.mView;
			}
		}

		public Camera()
		{
			this.mView = Matrix.Identity;
		}

		/// <summary>
		/// Centres the view on the position, then clamps the top left so the view stays inside the
		/// map.
		/// </summary>
		public virtual void Update(Vector2 position, Rectangle map, Viewport viewport, Single scale)
		{
			Vector3 pos = new Vector3();
			pos.X = position.X - ((viewport.Width / 2f) / scale);
			pos.Y = position.Y - ((viewport.Height / 2f) / scale);

			// The clamp uses the unscaled viewport size, while the centring divides by scale.
			pos.X = MathHelper.Clamp(pos.X, map.Left, map.Right - viewport.Width);
			pos.Y = MathHelper.Clamp(pos.Y, map.Top, map.Bottom - viewport.Height);

			this.mView = Matrix.CreateTranslation(-pos);
		}

		public virtual void Update(Vector2 position, Rectangle map, Rectangle viewport, Single scale)
		{
    		Vector3 pos = new Vector3();
			pos.X = position.X - ((viewport.Width / 2f) / scale);
			pos.Y = position.Y - ((viewport.Height / 2f) / scale);

			pos.X = MathHelper.Clamp(pos.X, map.Left, map.Right - viewport.Width);
			pos.Y = MathHelper.Clamp(pos.Y, map.Top, map.Bottom - viewport.Height);

			this.mView = Matrix.CreateTranslation(-pos);
		}

		/// <summary>
		/// The same centring without a map clamp, so the view can move past any bounds.
		/// </summary>
		public virtual void Update(Vector2 position, Viewport viewport, Single scale)
		{
   			Vector3 pos = new Vector3();
			pos.X = position.X - ((viewport.Width / 2f) / scale);
			pos.Y = position.Y - ((viewport.Height / 2f) / scale);

			this.mView = Matrix.CreateTranslation(-pos);
		}

		public virtual void Update(Vector2 position, Rectangle viewport, Single scale)
		{
    		Vector3 pos = new Vector3();
			pos.X = position.X - ((viewport.Width / 2f) / scale);
			pos.Y = position.Y - ((viewport.Height / 2f) / scale);

			this.mView = Matrix.CreateTranslation(-pos);
		}
	}
}
