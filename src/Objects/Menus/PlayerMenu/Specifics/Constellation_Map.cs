using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
    /// <summary>
    /// The map of all regions. The locations of Regions.dat are pixels from the map's top-left
    /// corner: each region's sprite, named after the region, is centred on ICON_LOCATION, its name
    /// is written from NAME_LOCATION, and its image is a panel from IMAGE_LOCATION that holds both,
    /// with the name's inset as margin. The focused region's DESCRIPTION shows at the bottom left.
    /// Activating a region opens its Region_Map in this map's place.
    /// </summary>
    public class Constellation_Map : MapMenu
    {
        private Dictionary<DrawableObject, RegionData> mRegions;
        private Text mDescription;

        public Constellation_Map(Vector2 position, RootMenu owner)
            : base(GetBounds(position), owner)
        {
            mRegions = new Dictionary<DrawableObject, RegionData>();

            // The focus grid follows the icons: a region's cell is the rank of its icon's X and Y
            // among all the icons, so the arrows move between neighbours on screen.
            List<float> columns = new List<float>();
            List<float> rows = new List<float>();

            foreach (RegionData region in DataManager.Regions)
            {
                if (!columns.Contains(region.IconLocation.X)) columns.Add(region.IconLocation.X);
                if (!rows.Contains(region.IconLocation.Y)) rows.Add(region.IconLocation.Y);
            }

            columns.Sort();
            rows.Sort();

            DrawableObject[,] display = new DrawableObject[columns.Count, rows.Count];
            Vector2 corner = new Vector2(Bounds.X, Bounds.Y);
            SpriteFont font = FontManager.GetFont("Spaceworm_Map").Big;

            foreach (RegionData region in DataManager.Regions)
            {
                DrawableObject d = new DrawableObject(corner + region.IconLocation, owner);

                Sprite icon = new Sprite(region.Name, d, .2f);
                d.RenderComponent = icon;
                d.RenderComponent.SetColour(InactiveColour);

                // Text's default alignment puts the name's top-left corner on its location.
                Text name = new Text(font, region.Name, d, .3f);
                name.Offset = region.NameLocation - region.IconLocation;
                name.SetColour(region.Colour);
                d.AttachComponent(name);

                Vector2 image = new Vector2(region.ImageLocation.X, region.ImageLocation.Y);
                Vector2 far = Vector2.Max(region.NameLocation + font.MeasureString(region.Name),
                    region.IconLocation + new Vector2(icon.GetBounds().Width, icon.GetBounds().Height) * .5f);
                far += region.NameLocation - image;

                Sprite panel = new Sprite("Blank", d, .1f);
                panel.Scale = (far - image) / new Vector2(panel.Source.Width, panel.Source.Height);
                panel.Offset = (image + far) * .5f - region.IconLocation;
                panel.SetColour(DrawManager.SpaceColour);
                panel.Fade = .5f;
                d.AttachComponent(panel);

                display[columns.IndexOf(region.IconLocation.X), rows.IndexOf(region.IconLocation.Y)] = d;
                mRegions.Add(d, region);
            }

            mDescription = new Text(FontManager.GetFont("Arial_Standard").Big, string.Empty, this, .7f);
            mDescription.SetAlignment(Text.TextAlignment.Left | Text.TextAlignment.Top);
            mDescription.Offset = new Vector2(0, Bounds.Height - GetControlsBounds().Height);
            AttachComponent(mDescription);

            SetDisplay(display);
        }

        protected override void Initialise()
        {
            base.Initialise();

            SetControls(new string[][] { new string[] { "Left-Click", "or", "A-Button", "to View Region" } },
                new Color[][] { new Color[] { Color.Green, Color.White, Color.Green, Color.White } });
        }

        protected override void ChangeFocus(ref Point new_focus)
        {
            base.ChangeFocus(ref new_focus);

            mDescription.SetText(mRegions[GetActiveButton()].Description);
        }

        protected override void ActivateButton(DrawableObject button)
        {
            base.ActivateButton(button);

            ActivateRegion(mRegions[button]);
        }

        /// <summary>
        /// Opens the map of a region in this map's place; this map shows again when it closes.
        /// Region_Map calls this to go on to a neighbouring region.
        /// </summary>
        public void ActivateRegion(RegionData region)
        {
            Region_Map map = new Region_Map(this, region, Bounds, ComponentOwner);
            map.Exiting += delegate(object sender, EventArgs args) { Visible = true; };

            SwitchMenus(map);
            Visible = false;
        }

        /// <summary>
        /// From the given position to the bottom right of the title-safe area.
        /// </summary>
        private static Rectangle GetBounds(Vector2 position)
        {
            Rectangle bounds = Configuration.DefaultViewport.TitleSafeArea;
            bounds.X = (int)Math.Round(position.X);
            bounds.Y = (int)Math.Round(position.Y);
            bounds.Width = Configuration.DefaultViewport.TitleSafeArea.Right - bounds.Left;
            bounds.Height = Configuration.DefaultViewport.TitleSafeArea.Bottom - bounds.Top;
            return bounds;
        }
    }
}
