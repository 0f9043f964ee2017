using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects
{
	/// <summary>
	/// A camera that eases towards its target by at most Speed world units per update, not per
	/// second.
	/// </summary>
	public class DelayedCamera : Camera
	{
		private Single mSpeed;
		private Vector2 mPosition;

		public Single Speed
		{
			get
			{
				return this.mSpeed;
			}
			set
			{
				this.mSpeed = value;
			}
		}
		public Vector2 Position
		{
			get
			{
				return this.mPosition;
			}
		}

		public DelayedCamera(Vector2 position, Single speed)
		{
			this.mPosition = position;
			this.mSpeed = speed;
		}

		public override void Update(Vector2 position, Viewport viewport, Single scale)
		{
			base.Update(this.CheckPositon(position), viewport, scale);
		}

		public override void Update(Vector2 position, Rectangle map, Viewport viewport, Single scale)
		{
			base.Update(this.CheckPositon(position), map, viewport, scale);
		}

		public override void Update(Vector2 position, Rectangle map, Rectangle viewport, Single scale)
		{
			base.Update(this.CheckPositon(position), map, viewport, scale);
		}

		public override void Update(Vector2 position, Rectangle viewport, Single scale)
		{
			base.Update(this.CheckPositon(position), viewport, scale);
		}

		/// <summary>
		/// Each axis moves by its share of Speed and snaps to the target rather than overshooting,
		/// so the camera settles exactly on the target.
		/// </summary>
		private Vector2 CheckPositon(Vector2 position)
		{
			if (position != this.mPosition)
			{
				Vector2 dir = position - this.mPosition;

				// Only reached when position differs from mPosition, so dir is never zero and
				// normalising cannot divide by zero.
				Vector2 move = Vector2.Normalize(dir) * this.mSpeed;
				if (move.X > 0f)
				{
					if (move.X > dir.X)
					{
						this.mPosition.X = position.X;
					}
					else
					{
						this.mPosition.X += move.X;
					}
				}
				else if (move.X < 0f)
				{
					if (move.X < dir.X)
					{
						this.mPosition.X = position.X;
					}
					else
					{
						this.mPosition.X += move.X;
					}
				}

				if (move.Y > 0f)
				{
					if (move.Y > dir.Y)
					{
						this.mPosition.Y = position.Y;
					}
					else
					{
						this.mPosition.Y += move.Y;
					}
				}
				else if (move.Y < 0f)
				{
					if (move.Y < dir.Y)
					{
						this.mPosition.Y = position.Y;
					}
					else
					{
						this.mPosition.Y += move.Y;
					}
				}
			}

			return this.mPosition;
		}
	}
}
