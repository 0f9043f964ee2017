/*
 * Gives a drawable object box-shaped collision on top of circular collision. It keeps an unscaled
 * source rectangle. On each forced update it rebuilds a transform from the owner's scale, rotation
 * and centre, takes the axis-aligned box of the transformed rectangle, and sizes the inherited
 * circle to enclose that box. Collision checks must first pass the circular test, and only box
 * pairs are then refined through their axis-aligned boxes. Point tests and wireframe drawing read
 * the same stored box, so they reflect the state from the last UnsafeForceUpdate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.CollisionObjects
{
	/// <summary>
	/// Box shaped collision for a drawable object.
	/// </summary>
	public class BoxCollision : CircularCollision
	{
		#region Variables

		private Rectangle mAxisAlignedBox;
		private Rectangle mOriginal;
		private Matrix mTransformationMatrix;

		#endregion
		#region Properties

		public Rectangle AxisAlignedBox
		{
			get
			{
				return mAxisAlignedBox;
			}
		}

		public Rectangle OriginalBox
		{
			get
			{
				return mOriginal;
			}
		}

		public Matrix TransformationMatrix
		{
			get
			{
				return mTransformationMatrix;
			}
			set
			{
				mTransformationMatrix = value;
			}
		}

		#endregion
		#region Constructors

		/// <summary>
		/// The base gets a radius of zero; CircularRadius is only set later, when UnsafeForceUpdate
		/// runs.
		/// </summary>
		public BoxCollision(DrawableObject owner, Rectangle rectangle) : base(owner, 0f)
		{
			mOriginal = rectangle;
			mTransformationMatrix = Matrix.Identity;
		}

		public BoxCollision(DrawableObject owner) : base(owner)
		{
			mTransformationMatrix = Matrix.Identity;
			mOriginal = owner.RenderComponent.GetBounds();
			// Dividing by the render scale recovers the unscaled size, e.g. bounds of 100x50 at
			// scale 2 give a 50x25 original box at the origin.
			Vector2 size = new Vector2(mOriginal.Width, mOriginal.Height) / owner.RenderComponent.Scale;
			mOriginal.X = 0;
			mOriginal.Y = 0;
			mOriginal.Width = (int)Math.Round(size.X);
			mOriginal.Height = (int)Math.Round(size.Y);
		}

		#endregion
		#region Functionality

		protected override bool CheckCollision(CircularCollision other, ref Vector2 position, ref Vector2 normal)
		{
			// The cheap circular test runs first, and the box test only refines it. On failure the
			// position is reset to zero.
			if (base.CheckCollision(other, ref position, ref normal))
			{
				if (other is BoxCollision)
					return BoxToBoxCollision(this, other as BoxCollision, ref position, ref normal);
				return true;
			}
			position = Vector2.Zero;
			return false;
		}

		protected override void UnsafeForceUpdate()
		{
			base.UnsafeForceUpdate();
			mTransformationMatrix = GetTransformationMatrix(Owner.RenderComponent.Scale, Owner.Rotation + Owner.RenderComponent.Rotation, Centre, Owner.RenderComponent.Centre);
			mAxisAlignedBox = CalculateBoundingBox(mOriginal, mTransformationMatrix);
			// Half the box diagonal gives a circle that encloses the whole box, e.g. a 6x8 box
			// gives a radius of 5.
			CircularRadius = (float)Math.Sqrt(mAxisAlignedBox.Width * mAxisAlignedBox.Width + mAxisAlignedBox.Height * mAxisAlignedBox.Height) * 0.5f;
		}

		public override bool ContainsPosition(Vector2 position)
		{
			// The point is rounded to the nearest whole unit and tested against the axis-aligned
			// box, not the rotated rectangle.
			return mAxisAlignedBox.Contains(new Point((int)Math.Round(position.X), (int)Math.Round(position.Y)));
		}

		public override void RenderWireframe(SpriteBatch renderer)
		{
			base.RenderWireframe(renderer);
			Vector2[] vertices = BoxToVertices(mAxisAlignedBox);
			for (int i = 0; i < vertices.Length; i++)
			{
				Rectangle source = Rectangle.Empty;
				// The modulo joins the last corner back to the first, which closes the outline.
				DrawManager.DrawLine(renderer, TextureManager.GetSpriteData("Blank", out source, out source), Color.Red, 1, vertices[i], vertices[(i + 1) % vertices.Length], source);
			}
		}

		/// <summary>
		/// Gets the corners of a box.
		/// </summary>
		/// <param name="box">The box.</param>
		/// <returns>Returns the four corners of the box.</returns>
		public static Vector2[] BoxToVertices(Rectangle box)
		{
			// The corners run around the box in order, so each consecutive pair, including last to
			// first, forms one side.
			return new Vector2[]
			{
				new Vector2(box.X, box.Y),
				new Vector2(box.X, box.Y + box.Height),
				new Vector2(box.X + box.Width, box.Y + box.Height),
				new Vector2(box.X + box.Width, box.Y)
			};
		}

		/// <summary>
		/// Calculates the axis aligned bounding box of a transformed rectangle.
		/// </summary>
		/// <param name="bounds">The rectangle.</param>
		/// <param name="transform">The transformation.</param>
		/// <returns>Returns the bounding box.</returns>
		public static Rectangle CalculateBoundingBox(Rectangle bounds, Matrix transform)
		{
			// The offset is dropped so only the size matters, and the transform alone places the
			// box.
			bounds.X = 0;
			bounds.Y = 0;
			Vector2 topLeft = new Vector2(bounds.Left, bounds.Top);
			Vector2 topRight = new Vector2(bounds.Right, bounds.Top);
			Vector2 bottomLeft = new Vector2(bounds.Left, bounds.Bottom);
			Vector2 bottomRight = new Vector2(bounds.Right, bounds.Bottom);
			Vector2.Transform(ref topLeft, ref transform, out topLeft);
			Vector2.Transform(ref topRight, ref transform, out topRight);
			Vector2.Transform(ref bottomLeft, ref transform, out bottomLeft);
			Vector2.Transform(ref bottomRight, ref transform, out bottomRight);
			Vector2 min = Vector2.Min(Vector2.Min(topLeft, topRight), Vector2.Min(bottomLeft, bottomRight));
			Vector2 max = Vector2.Max(Vector2.Max(topLeft, topRight), Vector2.Max(bottomLeft, bottomRight));
			Rectangle result = Rectangle.Empty;
			// Min is floored and the extent is ceiled, e.g. x corners from 1.5 to 4.2 give X 1 and
			// Width ceil(2.7) = 3.
			result.X = (int)Math.Floor(min.X);
			result.Y = (int)Math.Floor(min.Y);
			result.Width = (int)Math.Ceiling(max.X - min.X);
			result.Height = (int)Math.Ceiling(max.Y - min.Y);
			return result;
		}

		private static bool BoxToBoxCollision(BoxCollision a, BoxCollision b, ref Vector2 position, ref Vector2 normal)
		{
			if (a.mAxisAlignedBox.Intersects(b.mAxisAlignedBox))
			{
				// Of b's four edges, the one nearest a's centre by squared distance wins. The
				// normal is then that edge rotated a quarter turn as (-y, x), and the position is
				// left as it was.
				float closest = float.MaxValue;
				Vector2[] vertices = BoxToVertices(b.mAxisAlignedBox);
				for (int i = 0; i < vertices.Length; i++)
				{
					Vector2 edge = GetEdge(vertices, i);
					float distance = Vector2.DistanceSquared(a.Centre, edge);
					if (distance < closest)
					{
						closest = distance;
						normal = new Vector2(-edge.Y, edge.X);
					}
				}
			}
			else if (a.mAxisAlignedBox.Contains(b.mAxisAlignedBox) || b.mAxisAlignedBox.Contains(a.mAxisAlignedBox))
			{
				normal = b.Centre - a.Centre;
				position = (a.Centre + b.Centre) * 0.5f;
			}
			else
			{
				return false;
			}
			return true;
		}

		#endregion
	}
}
