/*
 * A station menu page for an active multiplayer session that shows a player count, a data display
 * beside it and a hint for the exit control. B or Escape closes it. X or E hides it behind a
 * yes/no prompt: yes disposes the game's multiplayer entity, removes it from the game components
 * and closes the page, while no shows the page again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
	public class Multiplayer_View : ButtonMenu
	{
		private Data_Display mDataDisplay;
		private TextObject mStatus;
		private Components.Multiplayer.Entity mEntity;
		public Multiplayer_View (Vector2 position, RootMenu root) : base (GetBounds(position), root)
		{
			mEntity = root.Game.MultiplayerEntity;
			mStatus = new TextObject ("0 Players", FontManager.GetFont ("Arial_Title").Small, 1, Position, ComponentOwner);
			mStatus.RenderComponent.SetAlignment (RenderObjects.Text.TextAlignment.BottomCenter);
			AttachComponent (mStatus);

			// The data display takes the part of the title safe area to the right of this view,
			// from this view's right edge to the safe area's.
			Rectangle bounds = Configuration.DefaultViewport.TitleSafeArea;
			// Width is set before X because Right is X plus Width, and moving X first would change
			// the Right subtracted here.
			bounds.Width = bounds.Right - Bounds.Right;
			bounds.X = Bounds.Right;
			// The text is bottom-centre aligned, so shifting it by half this view's width centres
			// it over the view.
			mStatus.Position = new Vector2 (mStatus.Position.X + (Bounds.Width * 0.5f), mStatus.Position.Y);

			mDataDisplay = new Data_Display (bounds, root);
			AttachComponent (mDataDisplay);

			var eventButtonText = new System.Collections.Generic.List<string> ();
			var eventButtonColor = new System.Collections.Generic.List<Color> ();
			eventButtonText.AddRange (new string[] {"Press E", "or" });
			eventButtonColor.AddRange (new Color[]{ Color.CornflowerBlue, Color.White });
			eventButtonText.AddRange (new string[] {"X-Button", "to Exit Server" });
			eventButtonColor.AddRange (new Color[]{ Color.CornflowerBlue, Color.White });
			SetControls (new string[][]{ eventButtonText.ToArray () }, new Color[][]{ eventButtonColor.ToArray () });
		}
		protected override void Initialise ()
		{
			base.Initialise ();
			AddEvent (Buttons.B, Keys.Escape, null, () => Destroy ());
			AddEvent (Buttons.X, Keys.E, null, ExitServer);
		}
		protected override void Update (float delta)
		{
			base.Update (delta);
		}
		private void ExitServer ()
		{
			EventHandler yes = delegate(object a, EventArgs b) {
				ComponentOwner.Game.MultiplayerEntity.Dispose();
				ComponentOwner.Game.Components.Remove(ComponentOwner.Game.MultiplayerEntity);
				Destroy ();
			};
			EventHandler no = delegate(object a, EventArgs b) {
				Visible = true;
			};
			Rectangle menuBounds = Bounds;
			menuBounds.Width = Configuration.DefaultViewport.TitleSafeArea.Width;
			SwitchMenus (new YesNoMenu (menuBounds, ComponentOwner, "Exit Server?", new[] {
				yes,
				no
			}));
			Visible = false;
		}
		private static Rectangle GetBounds(Vector2 position)
		{
			Rectangle bounds = Configuration.DefaultViewport.TitleSafeArea;
			bounds.X = (int)Math.Round(position.X);
			// The top sits one small title-font line below the given position, and the width stops
			// a third of the safe area short of its right edge; with a safe area from 64 to 1216
			// and a position X of 64, the width is 768 and the data display gets the last 384.
			bounds.Y = (int)Math.Round(position.Y + FontManager.GetFont("Arial_Title").Small.MeasureString("A").Y);
			bounds.Width = Configuration.DefaultViewport.TitleSafeArea.Right - bounds.Left;
			bounds.Width -= (int)Math.Round(Configuration.DefaultViewport.TitleSafeArea.Width / 3f);
			bounds.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom-bounds.Top;
			return bounds;
		}
	}
}
