// COMPILE-ONLY SKELETON (temporary). Replaced by ButtonMenu.cs, Item_Display.cs, MapMenu.cs, Constellation_Map.cs, Hub.cs.
using System; using Microsoft.Xna.Framework; using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.Data; using SpaceSalvagerBeta.Objects.GameObjects; using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes
{
	public class ButtonMenu : SubMenu
	{
		public delegate void FocusChanged(ButtonMenu sender, Point new_focus);
		public delegate void ButtonActivated(ButtonMenu sender, DrawableObject activated);
		public event FocusChanged OnChangeFocus;
		public event ButtonActivated OnButtonActivated;
		protected const Text.TextAlignment ALIGN_TOPLEFT = Text.TextAlignment.Left | Text.TextAlignment.Top;
		public bool Dynamic { get; set; }
		public ButtonMenu(Rectangle bounds, RootMenu owner) : base(bounds, owner) { OnChangeFocus = null; OnButtonActivated = null; }
		protected void CreateDisplay(string[,] items, SpriteFont font, Vector2 position, Text.TextAlignment alignment, Rectangle bounds) { }
		public DrawableObject[,] GetDisplay() { return null; }
		protected void SetDisplay(DrawableObject[,] d) { }
		public Point GetFocus() { return Point.Zero; }
		public DrawableObject GetActiveButton() { return null; }
		protected virtual void ChangeFocus(ref Point new_focus) { }
		protected virtual void ActivateButton(DrawableObject button) { }
		public static ItemData[,] ConvertTo2DArray(ItemData[] items) { return new ItemData[1, items.Length]; }
		public void GoLeft() { }
		public void GoRight() { }
		protected void SwitchMenus(SubMenu menu) { }
	}
	public class Item_Display : ButtonMenu
	{
		public Item_Display(ItemData[] items, Rectangle bounds, RootMenu owner) : base(bounds, owner) { }
		public ItemData GetItem() { return null; }
	}
	public class MapMenu : ButtonMenu
	{
		public MapMenu(Rectangle bounds, RootMenu owner) : base(bounds, owner) { }
		public Color InactiveColour { get { return Color.Gray; } }
	}
}
namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
	public class Constellation_Map : MapMenu
	{
		public Constellation_Map(Vector2 position, RootMenu owner) : base(Rectangle.Empty, owner) { }
		public void ActivateRegion(RegionData region) { }
	}
}
namespace SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics
{
	public class Hub : SubMenu
	{
		public Hub(Rectangle bounds, RootMenu owner) : base(bounds, owner) { }
	}
}
