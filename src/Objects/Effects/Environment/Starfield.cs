using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Effects.Environment
{
	/// <summary>
	/// Represents a starfield for the background
	/// </summary>
	public class Starfield : EnvironmentObject
	{
		/// <summary>
		/// The colour of the stars
		/// </summary>
		private Color mColour;

		/// <summary>
		/// The relative scale of the starfield
		/// </summary>
		private Vector2 mRelativeScale;

		/// <summary>
		/// The source texture rectangle
		/// </summary>
		private Rectangle mSource;

		/// <summary>
		/// The texture of the starfield
		/// </summary>
		private Texture2D mSprite;

		/// <summary>
		/// The speed of the starfield
		/// </summary>
		private float[] mSpeeds;

		/// <summary>
		/// The depth of the starfield
		/// </summary>
		private float mDepth;

		/// <summary>
		/// The viewport
		/// </summary>
		private Viewport mViewport
		{
			get
			{
				return Configuration.DefaultViewport;
			}
		}

		/// <summary>
		/// Creates a new instance of Starfield
		/// </summary>
		/// <param name="texture">The sprite's texture</param>
		/// <param name="colour">The colour of the sprite</param>
		/// <param name="alpha">The opacity of the sprite</param>
		/// <param name="speed">The speed of the sprite</param>
		/// <param name="depth">The z-index depth of the sprite</param>
		/// <param name="owner">The environment that owns this sprite</param>
		public Starfield(string texture, Color colour, float alpha, float[] speed, float depth, SalvagerComponent owner)
			: base(owner)
		{
			// The alpha is scaled from 0 to 1 into a byte. For example, 0.5 becomes round(127.5) =
			// 128. The colour is then premultiplied by SetColour.
			colour.A = (byte)Math.Round(alpha * 255.0f);
			this.mDepth = depth;
			this.SetColour(colour);

			this.mSprite = TextureManager.GetSprite(texture);
			this.mSource = this.mSprite.Bounds;

			// The speeds are copied into a new array, so the caller can change its own array
			// afterwards without affecting the starfield.
			this.mSpeeds = new float[speed.Length];
			for (int i = 0; i < this.mSpeeds.Length; i++)
			{
				this.mSpeeds[i] = speed[i];
			}

			// The scale stretches the texture to exactly one default viewport. For example, a 512
			// px texture on a 1280 px wide viewport gives X = 2.5, so GetWidth returns 1280.
			this.mRelativeScale.X = (float)this.mViewport.Width / (float)this.mSource.Width;
			this.mRelativeScale.Y = (float)this.mViewport.Height / (float)this.mSource.Height;
		}

		public Starfield(string texture, Color colour, float alpha, float speed, float depth, SalvagerComponent owner)
			: base(owner)
		{
			colour.A = (byte)Math.Round(alpha * 255.0f);
			this.mDepth = depth;
			this.SetColour(colour);

			this.mSprite = TextureManager.GetSprite(texture);
			this.mSource = this.mSprite.Bounds;
			
			this.mSpeeds = new float[] {speed};

			this.mRelativeScale.X = (float)this.mViewport.Width / (float)this.mSource.Width;
			this.mRelativeScale.Y = (float)this.mViewport.Height / (float)this.mSource.Height;
		}

		/// <summary>
		/// Initialise the sprite
		/// </summary>
		protected override void Initialise()
		{
			base.Initialise();
			// The starfield is switched off for ticking. It only changes when it is drawn from the
			// camera position.
			this.Enabled = false;
		}

		/// <summary>
		/// Renders a sprite
		/// </summary>
		/// <param name="renderer">The renderer to use</param>
		/// <param name="camera">The camera</param>
		public override void Draw(SpriteBatch renderer, Camera camera)
		{
			SamplerState state = renderer.GraphicsDevice.SamplerStates[0];
			// The sampler is switched to wrap mode for these draws, and the caller's state is
			// restored at the end.
			renderer.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;
			float width = this.GetWidth();
			float height = this.GetHeight();
			Vector2 position = camera.Target.Position;
			Vector2[] positions = new Vector2[4];

			// Each speed draws one parallax layer of four tiles. Layer i is drawn with
			// (SpriteEffects)i, so layer 0 is unflipped, 1 is flipped horizontally and 2
			// vertically.
			for (int i = 0; i < this.mSpeeds.Length; i++)
			{
				Vector2 delta = position * this.mSpeeds[i];
				// The offset wraps within one tile, so the tiles never drift far from the camera.
				// The C# % keeps the sign of the dividend, so a negative camera position gives a
				// negative offset.
				delta = new Vector2(delta.X % (width), delta.Y % (height));

				// The four tiles form a 2x2 block whose shared corner is the camera position. This
				// covers a full screen-sized view centred on the camera.
				positions[0] = -new Vector2(width, height);
				positions[1] = -new Vector2(width, 0.0f);
				positions[2] = Vector2.Zero;
				positions[3] = -new Vector2(0.0f, height);

				float edgeRight = position.X + width * 0.5f;
				float edgeLeft = position.X - width * 0.5f;
				float edgeTop = position.Y - height * 0.5f;
				float edgeBottom = position.Y + height * 0.5f;

				for (int j = 0; j < positions.Length; j++)
				{
					positions[j] += position;
					positions[j] -= delta;

					// A tile pushed past an edge of the view jumps two tile widths or heights to
					// the opposite side, so the 2x2 block keeps covering the view as it scrolls.
					if (positions[j].X > edgeRight)
					{
						positions[j].X -= width * 2.0f;
					}
					else if (positions[j].X + width < edgeLeft)
					{
						positions[j].X += width * 2.0f;
					}
					if (positions[j].Y > edgeBottom)
					{
						positions[j].Y -= height * 2.0f;
					}
					else if (positions[j].Y + height < edgeTop)
					{
						positions[j].Y += height * 2.0f;
					}

					renderer.Draw(this.mSprite, positions[j], this.mSource, this.mColour, 0.0f, Vector2.Zero, this.mRelativeScale, (SpriteEffects)i, this.mDepth);
				}
			}

			renderer.GraphicsDevice.SamplerStates[0] = state;
		}

		/// <summary>
		/// Sets the colour tint of this sprite
		/// </summary>
		/// <param name="colour">The new colour of the sprite</param>
		public void SetColour(Color colour)
		{
			this.mColour = Tools.PremultiplyAlpha(colour);
		}

		/// <summary>
		/// Gets the height of the sprite
		/// </summary>
		private float GetHeight()
		{
			return this.mSource.Height * this.mRelativeScale.Y;
		}

		/// <summary>
		/// Gets the width of the sprite
		/// </summary>
		private float GetWidth()
		{
			return this.mSource.Width * this.mRelativeScale.X;
		}
	}
}
