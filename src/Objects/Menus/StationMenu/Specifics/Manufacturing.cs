/*
 * Station menu that lets a player split a ship template's metal requirement between aluminium,
 * iron and tungsten, then try to build it. The constructor lays out a grid whose first column
 * repeats the Manufacture button beside each metal's plus and minus buttons. ActivateButton routes
 * presses either to ChangeThePercentages, which moves one share by Step and rebalances the other
 * two, or to the player's BuildShip call. Each Draw renders the base buttons and then a panel
 * comparing the player's stock with the requirement the current shares produce, so the panel
 * follows every change with no extra bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
	public class Manufacturing : ButtonMenu
	{
		private TemplateShipData mShip;
		/// <summary>
		/// Share moved per plus or minus press: 0.1 is ten percentage points of the metal
		/// requirement.
		/// </summary>
		private float Step = 0.1f;

		/// <summary>
		/// Shares of ship.MetalRequirement by index (0 aluminium, 1 iron, 2 tungsten); they start
		/// at a third each, so a requirement of 300 asks for 100 of each.
		/// </summary>
		private float[] mMetalPercentages = new float[] {
			1.0f / 3.0f * 1, // + Aluminium
			1.0f / 3.0f * 1, // + Iron
			1.0f / 3.0f * 1, // + Tungsten
		};

		public Manufacturing(Vector2 position, TemplateShipData ship, StationMenu station)
			: base(GetBounds(position), station)
		{
			// Later reads and the build call use the result of Clone(), not the object passed in.
			mShip = ship.Clone() as TemplateShipData;

			#region Background + Title
			// Metals.
			string[,] strings = new string[,]
			{
				{"+Aluminium", "-Aluminium"},
				{"+Iron", "-Iron"},
				{"+Tungsten", "-Tungsten"}
			};

			SpriteFont font = FontManager.GetFont("Arial_Standard").Big;
			CreateDisplay(strings, font, Position, Text.TextAlignment.Centre | Text.TextAlignment.Middle, Bounds);
			// Captured before the second CreateDisplay call, whose grid is read separately into
			// renders.
			DrawableObject[,] metals = GetDisplay();
			
			// Ship profile.
			
			strings = new string[,]
			{
				{"Manufacture"},
			};

			font = FontManager.GetFont("Arial_Title").Small;

			CreateDisplay(strings, font, Position, Text.TextAlignment.Top | Text.TextAlignment.Centre, Bounds);
			// Add space profile to metals display.
			DrawableObject[,] renders = GetDisplay();
			// Each metal row gets one extra column to hold the Manufacture button in front of that
			// row's plus and minus buttons.
			DrawableObject[,] backdrop = new DrawableObject[metals.GetLength(0), metals.GetLength(1) + 1];

			#region Organise the DrawableObjects into a Left / Right schema.

			// The same Manufacture object fills the first slot of all three rows, so each row
			// reads Manufacture, +metal, -metal.
			backdrop[0, 0] = backdrop[1, 0] = backdrop[2, 0] = renders[0, 0];
			
			for (int x = 0; x < metals.GetLength(0); x++)
			{
				for (int y = 0; y < metals.GetLength(1); y++)
				{
					// Shifts every metal button one column right, leaving column 0 for
					// Manufacture.
					backdrop[x, y + 1] = metals[x, y];
				}
			}
			#endregion

			SetDisplay(backdrop);
			#endregion

			#region Control bindings.
			List<string> right = new List<string>();
			List<Color> right_colour = new List<Color>();
			
			List<string> left = new List<string>();
			List<Color> left_colour = new List<Color>();

			SetControls(new string[][] {
				left.ToArray(), right.ToArray()
			}, new Color[][] {
				left_colour.ToArray(), right_colour.ToArray()
			});

			#endregion
		}


		protected override void Initialise()
		{
			base.Initialise();

			#region Controls - Buttons & Keys

			// B on a gamepad or Escape on a keyboard closes the menu without building anything.
			AddEvent(Buttons.B, Keys.Escape, null, () =>
			{
				// Close the menu.
				Destroy();
			});

			#endregion
		}


		protected override void Draw(SpriteBatch renderer)
		{
			base.Draw(renderer);

			RenderManufacturingDetails(mShip, renderer);
		}

		protected override void ActivateButton(DrawableObject button)
		{
			base.ActivateButton(button);

			// Buttons are told apart by their displayed text, so the case labels below must match
			// the strings given to CreateDisplay exactly.
			string text = (button.RenderComponent as Text).RenderText;

			switch (text)
			{
				case "+Aluminium":
				case "-Aluminium":
				case "+Iron":
				case "-Iron":
				case "+Tungsten":
				case "-Tungsten":

					// Drops the sign character to leave the metal name, e.g. "-Iron" gives "Iron"
					// with an amount of -0.1.
					string metal = text.Remove(0, 1);
					float amount = text[0] == '-' ? -Step : (text[0] == '+' ? Step : 0);

					ChangeThePercentages(metal, amount);

					if (ComponentOwner.Player.IsMasterPlayer())
						SpaceSalvagerBeta.Managers.SoundManager.PlaySoundEffect("click");
					break;

				// BuildShip receives the shares in tungsten, aluminium, iron order, i.e. indices
				// 2, 0, 1.
				case "Manufacture":
					
					// Try to build the ship and if its successful, destroy this menu.

					if (ComponentOwner.Player.Player.BuildShip(mShip, mMetalPercentages[2], mMetalPercentages[0], mMetalPercentages[1]))
					{
						// The menu closes only on a successful build; on failure it stays open
						// with the current shares and a beep plays.
						Destroy();

						if (ComponentOwner.Player.IsMasterPlayer())
							SpaceSalvagerBeta.Managers.SoundManager.PlaySoundEffect("construction");
					}

					else
					{

						if (ComponentOwner.Player.IsMasterPlayer())
							SpaceSalvagerBeta.Managers.SoundManager.PlaySoundEffect("beep");
					}

					break;

				default: return;
			}
		}

		/// <summary>
		/// Displays detailed information about the selected ship.
		/// </summary>
		private void RenderManufacturingDetails(TemplateShipData ship, SpriteBatch renderer)
		{
			SpriteFont large = FontManager.GetFont("Arial_Title").Small;
			SpriteFont small = FontManager.GetFont("Arial_Standard").Big;
			SpriteFont tiny = FontManager.GetFont("QuartzMS").Big;
			PlayerData player = ComponentOwner.Player.Player;

			Rectangle empty = Rectangle.Empty;
			Texture2D texture = TextureManager.GetSpriteData("Blank", out empty, out empty);

			// Padding is half a line of the smallest font and sets every gap below, the separator
			// thickness (padding / 4) and the border thickness.
			int padding = (int)Math.Round(tiny.LineSpacing * 0.5f);
			Rectangle area = Bounds;
			// The panel is half the menu width and is shifted right by a quarter of the original
			// width, which centres it: a 1000-wide menu gives a 500-wide panel starting 250 in.
			area.Width = (int)Math.Round(area.Width * 0.5f);
			area.X += (int)Math.Round(area.Width * 0.5f);
			area.Height = (int)Math.Round(area.Height * 0.6f);
			// Height is 60% of the menu's, and the top moves down by 40% of the title-safe height
			// left over: a 700 safe height and a 300 panel move it down 160.
			area.Y += (int)Math.Round((Configuration.DefaultViewport.TitleSafeArea.Height - area.Height) * 0.4f);

			string[] descriptions = new string[]
			{
				ship.Name
			};

			// Row 0 holds the player's stock and row 1 the ship's needs, in the same five columns;
			// metal needs are the requirement times the share, rounded, so 300 at 0.4 asks for
			// 120.
			int[][] resources = new int[][]
			{
				// Player resources available.
				new int[] 
				{
					player.GetResource("Aluminium"), player.GetResource("Iron"), player.GetResource("Tungsten"),
					player.GetResource("Machinery"), player.GetResource("Electricals")
				},
				// Ship requirements.
				new int[]
				{
					(int)Math.Round(ship.MetalRequirement * mMetalPercentages[0]), (int)Math.Round(ship.MetalRequirement * mMetalPercentages[1]), (int)Math.Round(ship.MetalRequirement * mMetalPercentages[2]),
					ship.MachineryRequirement, ship.ElectronicRequirement
				}
			};

			// Start drawing down from the title bar of the menu.
			Vector2 start = new Vector2(area.X + padding, area.Y + padding);

			// Draw the back-drop.
			renderer.Draw(texture, area, empty, DrawManager.SpaceColour);

			// Steps down by the title's height to draw the underline, then steps back up so the
			// title is drawn above that line.
			start.Y += large.MeasureString(descriptions[0]).Y;
			DrawManager.DrawLine(renderer, texture, Color.Gray, padding / 4, start, start + new Vector2(area.Width - padding, 0), empty);

			start.Y -= large.MeasureString(descriptions[0]).Y;
			// Display the title of the ship.
			renderer.DrawString(large, descriptions[0], start, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.9f);

			List<Tuple<string, string[], string[], Color[]>> data = new List<Tuple<string, string[], string[], Color[]>>();

			// The format groups thousands and always keeps at least one digit, so zero reads "0";
			// olive marks a resource the player holds at least the required amount of, orange a
			// shortfall.
			data.Add(new Tuple<string, string[], string[], Color[]>(
				"Metals", new string[]
				{
					"Aluminium", "Iron", "Tungsten"
				}, new string[]
				{
					resources[0][0].ToString("###,###,##0") + " / " + resources[1][0].ToString("###,###,##0"),
					resources[0][1].ToString("###,###,##0") + " / " + resources[1][1].ToString("###,###,##0"),
					resources[0][2].ToString("###,###,##0") + " / " + resources[1][2].ToString("###,###,##0")
				},
				new Color[]
				{
					player.GetResource("Aluminium") >= ship.MetalRequirement * mMetalPercentages[0] ? Color.Olive : Color.Orange,
					player.GetResource("Iron") >= ship.MetalRequirement * mMetalPercentages[1] ? Color.Olive : Color.Orange,
					player.GetResource("Tungsten") >= ship.MetalRequirement * mMetalPercentages[2] ? Color.Olive : Color.Orange
				}));

			data.Add(new Tuple<string, string[], string[], Color[]>(
				"Machinery", new string[]
				{
					"Amount"
				}, new string[]
				{
					resources[0][3].ToString("###,###,##0") + " / " + resources[1][3].ToString("###,###,##0")
				},
				new Color[]
				{
					player.GetResource("Machinery") >= ship.MachineryRequirement ? Color.Olive : Color.Orange
				}));

			data.Add(new Tuple<string, string[], string[], Color[]>(
				"Electricals", new string[]
				{
					"Amount"
				}, new string[]
				{
					resources[0][4].ToString("###,###,##0") + " / " + resources[1][4].ToString("###,###,##0")
				},
				new Color[]
				{
					player.GetResource("Electricals") >= ship.ElectronicRequirement ? Color.Olive : Color.Orange
				}));

			// Groups are laid out from the panel bottom upward, so the loop runs backwards to
			// leave Metals on top; inside a group each entry also steps upward, so the first entry
			// sits lowest.
			start = new Vector2(padding, area.Bottom - padding);

			for (int i = data.Count - 1; i >= 0; i--)
			{
				// Render the creation requirements.
				for (int j = 0; j < data[i].Item2.Length; j++)
				{
					// Row height is measured on the label and value text together.
					start.Y -= tiny.MeasureString(data[i].Item2[j] + data[i].Item3[j]).Y;
					start.X = area.Left + padding;
					renderer.DrawString(tiny, data[i].Item2[j], start, Color.LightBlue);

					// Values are right-aligned to the panel edge, measured with the " m³" suffix
					// they are drawn with.
					start.X = area.Right - tiny.MeasureString(data[i].Item3[j] + " m³").X - padding;
					renderer.DrawString(tiny, data[i].Item3[j] + " m³", start, data[i].Item4[j]);
				}

				// After a group's entries come a gap, a grey separator half a padding below the
				// current line, and then the group heading above it.
				start.Y -= padding;
				DrawManager.DrawLine(renderer, texture, Color.Gray, padding / 4, new Vector2(area.Left + padding, start.Y + padding * 0.5f), new Vector2(area.Right, start.Y + padding * 0.5f), empty);

				start.X = area.Left + padding;
				start.Y -= small.MeasureString(data[i].Item1).Y;
				renderer.DrawString(small, data[i].Item1, start, Color.White);
				start.Y -= padding;
			}

			// The border starts from the four corners inset by half the offset, in the order
			// top-left, bottom-left, bottom-right, top-right.
			int offset = padding / 2;

			Vector2[] points = new Vector2[4];
			points[0] = new Vector2(area.Left + offset * 0.5f, area.Top + offset * 0.5f);
			points[1] = new Vector2(area.Left + offset * 0.5f, area.Bottom - offset * 0.5f);
			points[2] = new Vector2(area.Right - offset * 0.5f, area.Bottom - offset * 0.5f);
			points[3] = new Vector2(area.Right - offset * 0.5f, area.Top + offset * 0.5f);

			// Each side is shifted back toward its starting corner by half the offset: the left
			// side up, the bottom side left, the right side down, the top side right.
			Vector2[] offsets = new Vector2[4];
			offsets[0] = new Vector2(0, -offset * 0.5f);
			offsets[1] = new Vector2(-offset * 0.5f, 0);
			offsets[2] = new Vector2(0, offset * 0.5f);
			offsets[3] = new Vector2(offset * 0.5f, 0);

			// (i + 1) % 4 makes the last side run from top-right back to top-left.
			for (int i = 0; i < points.Length; i++)
				DrawManager.DrawLine(renderer, texture, DrawManager.SpaceSalvagerRed, offset, points[i] + offsets[i],
					points[(i + 1) % points.Length] + offsets[i], empty);
		}


		/// <summary>
		/// Moves one metal's share by amount, clamps it to 0..1, and takes the change actually
		/// applied from the other two; every transfer keeps the sum of the three shares unchanged,
		/// apart from float rounding.
		/// </summary>
		private void ChangeThePercentages(string metal, float amount)
		{
			int index = -1;

			switch (metal)
			{
				case "Aluminium": index = 0; break;
				case "Iron": index = 1; break;
				case "Tungsten": index = 2; break;
				// Unknown names return before any share changes.
				default: return;
			}

			mMetalPercentages[index] += amount;

			// When clamped, amount shrinks to the change actually applied: 0.95 + 0.1 clamps to 1
			// and amount drops to 0.05.
			if (mMetalPercentages[index] > 1)
			{
				amount = amount - (mMetalPercentages[index] - 1);
				mMetalPercentages[index] = 1;
			}

			else if (mMetalPercentages[index] < 0)
			{
				// The same holds below zero: 0.05 - 0.1 clamps to 0 and amount becomes -0.05.
				amount = amount - mMetalPercentages[index];
				mMetalPercentages[index] = 0;
			}

			// Metal list (Based on index chosen).
			List<int> metals = new List<int>(3)
			{
				0, 1, 2
			};

			// Remove the index.
			metals.Remove(index);

			// Each of the two remaining metals gives up half the amount, and a share pushed past 0
			// or 1 is clamped with the excess passed to the next metal in the list, wrapping to
			// the first. E.g. shares 0.8, 0.02, 0.18 with +0.1 aluminium: iron reaches -0.03, so
			// tungsten becomes 0.15 and then 0.10, ending at 0.9, 0, 0.1.
			for (int i = 0; i < metals.Count; i++)
			{
				// Distribute the change equally over the metals available (Depends on metals.Count).
				float change = amount * (1.0f / 2.0f);

				// Take from the metal.
				mMetalPercentages[metals[i]] -= change;

				if (mMetalPercentages[metals[i]] < 0)
				{
					mMetalPercentages[metals[(i + 1) % metals.Count]] += mMetalPercentages[metals[i]];
					mMetalPercentages[metals[i]] = 0;
				}

				else if (mMetalPercentages[metals[i]] > 1)
				{
					mMetalPercentages[metals[(i + 1) % metals.Count]] += mMetalPercentages[metals[i]] - 1;
					mMetalPercentages[metals[i]] = 1;
				}
			}
		}
		

		/// <summary>
		/// Starts at the position and extends to the bottom right of the title safe area.
		/// </summary>
		private static Rectangle GetBounds(Vector2 position)
		{
			Rectangle bounds;
			bounds = Configuration.DefaultViewport.TitleSafeArea;
			bounds.X = (int)Math.Round(position.X);
			bounds.Y = (int)Math.Round(position.Y);
			// Example: a safe area spanning x 64 to 1216 and y 36 to 684 with a position of (400,
			// 100) gives bounds 816 wide and 584 high.
			bounds.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - bounds.Top;
			bounds.Width = Configuration.DefaultViewport.TitleSafeArea.Right - bounds.Left;

			return bounds;
		}
	}
}
