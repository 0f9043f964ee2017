/*
 * Draws one region of the star map as a grid of clickable icons, with lines for the hyperspace
 * links between sectors and small ship sprites gliding along the player's planned route. The
 * constructor places each of the region's map points in a grid cell sized from the largest map
 * across all regions, then calls SetRoute, which runs CalculateConnections to rebuild the lines
 * and route points that DrawLines draws each frame. ChangeFocus enlarges the focused icon, and
 * ActivateButton either switches to a neighbouring region through the constellation map or sets a
 * new destination sector. mIcons links each point name to its on-screen object and must be filled
 * before any route is computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;


namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
    /// <summary>
    /// Map menu for a single region, built on the grid navigation of MapMenu and handing region
    /// changes back to the owning constellation map.
    /// </summary>
    public class Region_Map : MapMenu
    {
        /// <summary>
        /// Seconds a route marker takes to cross one segment of the route before starting over.
        /// </summary>
        private const float RouteAnimationTimer = 2f;
        /// <summary>
        /// Grid object that currently holds focus and carries the 1.2x enlargement; null when focus
        /// is on an empty cell.
        /// </summary>
        DrawableObject mActive;
        RegionData mRegion;
        /// <summary>
        /// Pairs each map point name with the sprite used as its object's RenderComponent, so names
        /// and focused objects can be matched both ways.
        /// </summary>
        Tuple<string, Sprite>[] mIcons;
        /// <summary>
        /// Rotating dashed ring on the chosen destination; kept so it can be detached when the
        /// destination changes.
        /// </summary>
        Sprite mDestinationHighlight;
        Constellation_Map mConstellationMap;
        /// <summary>
        /// Link lines as start position, end position and colour, rebuilt by CalculateConnections.
        /// </summary>
        Tuple<Vector2, Vector2, Color>[] mConnections;
        /// <summary>
        /// Screen positions of the player's route, one array per route, walked in pairs by
        /// DrawLines.
        /// </summary>
        Vector2[][] mRoutes;

        /// <summary>
        /// Lays out the region, builds every icon, label and highlight, then computes the route
        /// before handing the grid to the base menu.
        /// </summary>
        public Region_Map(Constellation_Map map, RegionData region, Rectangle bounds, RootMenu owner)
            : base(bounds, owner)
        {
            mRegion = region;
            mConstellationMap = map;
            Point display_boundary = Point.Zero;

            // Grid size comes from the largest coordinate over all regions, so every region map
            // uses the same cell size.
            foreach (RegionData reg in DataManager.Regions)
            {
                foreach (Tuple<string, Point, string> p in reg.MapPoints)
                {
                    display_boundary.X = display_boundary.X > p.Item2.X ? display_boundary.X : p.Item2.X;
                    display_boundary.Y = display_boundary.Y > p.Item2.Y ? display_boundary.Y : p.Item2.Y;
                }
            }

            Point maximum = Point.Zero;

            foreach (Tuple<string, Point, string> p in region.MapPoints)
            {
                maximum.X = maximum.X > p.Item2.X ? maximum.X : p.Item2.X;
                maximum.Y = maximum.Y > p.Item2.Y ? maximum.Y : p.Item2.Y;
            }

            // Three extra cells on each axis leave a margin around the points.
            display_boundary.X += 3;
            display_boundary.Y += 3;

            // Centres this region inside the shared grid. Example: largest coordinate 7 overall
            // gives 10 columns; if this region reaches only 5, the offset is floor((10 - 5) / 2) =
            // 2.
            Point offset = Point.Zero;
            offset.X += (int)Math.Floor((display_boundary.X - maximum.X) * 0.5f);
            offset.Y += (int)Math.Floor((display_boundary.Y - maximum.Y) * 0.5f);

            // Size of one cell in pixels: menu bounds divided by the number of cells on each axis.
            Vector2 spacing = new Vector2(Bounds.Width, Bounds.Height) / new Vector2(display_boundary.X, display_boundary.Y);

            Text region_title = new Text(FontManager.GetFont("Spaceworm_Title").Big, region.Name, this, .7f);
            region_title.Offset = spacing * .5f;
            region_title.SetColour(region.Colour);
            AttachComponent(region_title);

            DrawableObject[,] display = new DrawableObject[display_boundary.X, display_boundary.Y];
            Vector2[,] transform = new Vector2[display_boundary.X, display_boundary.Y];

            for (int x = 0; x < transform.GetLength(0); x++)
                for (int y = 0; y < transform.GetLength(1); y++)
                    transform[x, y] = new Vector2(spacing.X * x, spacing.Y * y);

            List<Tuple<string, Sprite>> pairs = new List<Tuple<string, Sprite>>();

            foreach (Tuple<string, Point, string> point in region.MapPoints)
            {
                Point pos = new Point(point.Item2.X + offset.X, point.Item2.Y + offset.Y);
                // Cell position plus half a cell gives the cell centre in screen space.
                Vector2 real = new Vector2(bounds.X, bounds.Y) + transform[pos.X, pos.Y] + spacing * .5f;

                DrawableObject d = new DrawableObject(real, owner);
                display[pos.X, pos.Y] = d;
                AttachComponent(d);

                Color col = Color.White;
                // Stays empty for point types other than SECTOR and CONNECTION.
                Tuple<string, Color, float>[] sprite_params = new Tuple<string, Color, float>[] { };

                switch (point.Item3)
                {
                    case "SECTOR":
                        {
                            GetSectorSpriteName(DataManager.GetSector(point.Item1), out sprite_params);
                            break;
                        }
                    case "CONNECTION":
                        {
                            // A CONNECTION point uses the name of the neighbouring region as its
                            // sprite, and its label takes that region's colour.
                            sprite_params = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>(point.Item1, Color.White, 1f) };
                            foreach (RegionData r in DataManager.Regions)
                            {
                                if (r.Name == point.Item1)
                                {
                                    col = r.Colour;
                                }
                            }
                            break;
                        }
                }
                

                Sprite sprite = null;

                // Sprites are stacked in list order. Each is scaled evenly to fit one cell, then
                // by its factor: a 64x48 cell and a 32x32 source give (2, 1.5), the smaller value
                // 1.5, times 0.8 = 1.2.
                foreach (Tuple<string, Color, float> p in sprite_params)
                {
                    sprite = new Sprite(p.Item1, d, .1f);
                    sprite.Scale = spacing / new Vector2(sprite.Source.Width, sprite.Source.Height);
                    sprite.Scale = new Vector2(sprite.Scale.X < sprite.Scale.Y ? sprite.Scale.X : sprite.Scale.Y) * p.Item3;
                    sprite.SetColour(p.Item2);
                    d.AttachComponent(sprite);
                }

                // The last sprite becomes the RenderComponent that is recoloured, collided with
                // and stored in mIcons; earlier sprites stay as plain components behind it.
                d.DetachComponent(sprite);
                d.RenderComponent = sprite;
                d.RenderComponent.SetColour(InactiveColour);
                d.CollisionComponent = new CircularCollision(d);

                // Build Player's Location Highlight.
                if (point.Item3 == "SECTOR" && (owner.Player.ComponentOwner == null ? owner.Player.Player.Station == point.Item1 : point.Item1 == owner.Player.ComponentOwner.Sector.Name))
                {
                    Sprite location_highlight = new Sprite("dashed_circle", d, .2f);
                    // The ring is sized to the icon's drawn bounds and then made 1.6 times as
                    // large so it circles outside the icon.
                    location_highlight.Scale = new Vector2(sprite.GetBounds().Width, sprite.GetBounds().Height) / new Vector2(location_highlight.Source.Width, location_highlight.Source.Height);
                    location_highlight.Scale *= 1.6f;
                    location_highlight.SetColour(region.Colour);
                    location_highlight.AttachEffect(new RotatorEffect(MathHelper.PiOver4, location_highlight));
                    d.AttachComponent(location_highlight);
                }

                pairs.Add(new Tuple<string, Sprite>(point.Item1, sprite));

                List<string> seperation = new List<string>();
                string current = string.Empty;

                // Word wrap for the label: a word starts a new line when appending it would pass
                // ten characters. "Outer Rim Station" becomes "Outer Rim" and "Station", because
                // "Outer RimStation" is 16 characters; the joining space is not counted in the
                // test.
                foreach (string s in point.Item1.Split(' '))
                {
                    if ((current + s).Length > 10)
                    {
                        seperation.Add(current);
                        current = s;
                    }
                    else if (string.IsNullOrEmpty(current))
                    {
                        current = s;
                    }
                    else
                    {
                        current += ' ' + s;
                    }
                }

                // Pushes the last partly filled line, which the loop never adds itself.
                seperation.Add(current);

                SpriteFont f = FontManager.GetFont("Arial_Standard").Big;
                // Labels start half a cell below the icon centre, which is the bottom edge of the
                // cell.
                Vector2 c_offset = new Vector2(0, spacing.Y * .5f);

                for (int i=0; i<seperation.Count; i++)
                {
                    ShadowedText word = new ShadowedText(f, seperation[i], d, .6f);
                    word.Offset = c_offset;
                    word.SetAlignment(Text.TextAlignment.HorizontalCenter | Text.TextAlignment.Top);
                    word.SetColour(col);
                    word.ShadowColour = DrawManager.SpaceColour;
                    d.AttachComponent(word);

                    // Each further line moves down by the height of one capital letter in this
                    // font.
                    c_offset.Y = c_offset.Y + f.MeasureString("A").Y;
                }
            }

            // mIcons must be set before SetRoute, since both SetRoute and CalculateConnections
            // look up positions in it.
            mIcons = pairs.ToArray();

            // Player Route.
            if (string.IsNullOrEmpty(owner.Player.Destination))
                SetRoute(null);
            else
                SetRoute(DataManager.GetSector(owner.Player.Destination));
            
            // The base menu navigates this grid; cells with no map point hold null.
            SetDisplay(display);
        }


        /// <summary>
        /// Sets the control hint shown under the map as one line of words, each with a colour in a
        /// matching array.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            List<string> onfoot = new List<string>();
            List<Color> onfoot_col = new List<Color>();

            // Input names are shown in green and the words joining them in white; the two lists
            // must stay the same length.
            onfoot.AddRange(new string[] { "Left-Click", "or" });
            onfoot_col.AddRange(new Color[] { Color.Green, Color.White });

            onfoot.AddRange(new string[] { "A-Button", "to Set Destination"});
            onfoot_col.AddRange(new Color[] { Color.Green, Color.White });

            string[][] controls = new string[][]
            { 
                onfoot.ToArray()
            };

            SetControls(controls, new Color[][] { onfoot_col.ToArray() });
        }

        /// <summary>
        /// Link lines and route markers are drawn before the base menu draws its components.
        /// </summary>
        protected override void Draw(SpriteBatch renderer)
        {
            DrawLines(renderer);
            base.Draw(renderer);
        }



        /// <summary>
        /// Lets the base menu move the focus, then updates which grid object is shown as focused.
        /// </summary>
        protected override void ChangeFocus(ref Point new_focus)
        {
            base.ChangeFocus(ref new_focus);
            // Reads the cell after the base call, since new_focus is passed by ref and the base
            // may change it.
            DrawableObject active = GetDisplay()[new_focus.X, new_focus.Y];

            if (active != mActive)
            {
                if (mActive != null)
                {
                    // Dividing by the same 1.2 used when focusing returns the old object's
                    // sprites, rings and labels to their normal size.
                    foreach (RenderObject r in mActive.ForEachComponent<RenderObject>())
                    {
                        r.Scale /= 1.2f;
                    }

                    mActive.RenderComponent.SetColour(InactiveColour);
                }

                // The newly focused object is detached and attached again to this menu.
                DetachComponent(active);
                AttachComponent(active);

                if (active != null)
                {
                    foreach (RenderObject r in active.ForEachComponent<RenderObject>())
                    {
                        r.Scale *= 1.2f;
                    }
                }
                
                mActive = active;
            }
        }

        /// <summary>
        /// Acts on the focused object, whatever button is passed in.
        /// </summary>
        protected override void ActivateButton(DrawableObject button)
        {
            if (mActive != null)
            {
                base.ActivateButton(mActive);

                // The focused object's RenderComponent is matched against mIcons to recover the
                // map point name.
                foreach (Tuple<string, Sprite> pair in mIcons)
                {
                    if (pair.Item2 == mActive.RenderComponent)
                    {
                        bool sector_point = true;

                        foreach (Tuple<string, Point, string> p in mRegion.MapPoints)
                        {
                            // A CONNECTION point closes this map and opens the region of the same
                            // name on the constellation map.
                            if (p.Item1 == pair.Item1 && p.Item3 == "CONNECTION")
                            {
                                Destroy();

                                foreach (RegionData r in DataManager.Regions)
                                {
                                    if (r.Name == p.Item1)
                                    {
                                        mConstellationMap.ActivateRegion(r);
                                    }
                                }

                                sector_point = false;
                                break;
                            }
                        }

                        if (!sector_point)
                            break;

                        // Any other point is treated as a sector and set as the new destination,
                        // which also rebuilds the route.
                        SetRoute(DataManager.GetSector(pair.Item1));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws every link line, then one ship marker per route segment, all markers at the same
        /// fraction of their segment.
        /// </summary>
        private void DrawLines(SpriteBatch renderer)
        {
            Rectangle blank_source = Rectangle.Empty;
            // A blank texture stretched into 4-pixel lines is used for the links.
            Texture2D blank = TextureManager.GetSpriteData("Blank", out blank_source, out blank_source);
            int thickness = 4;

            foreach (Tuple<Vector2, Vector2, Color> line in mConnections)
            {
                DrawManager.DrawLine(renderer, blank, line.Item3, thickness, line.Item1, line.Item2, blank_source);
            }

            Rectangle ship_source = Rectangle.Empty;
            Texture2D ship_tex = null;

            string sprite_path = string.Empty;

            // The marker uses the sprite of the current ship's template, or of the player's first
            // owned ship when no current ship is returned.
            if (ComponentOwner.Player.GetPlayerShip() != null)
            {
                sprite_path = ComponentOwner.Player.GetPlayerShip().Template.SpritePath;
            }
            else
            {
                sprite_path = ComponentOwner.Player.Player.GetShips()[0].SpritePath;
            }

            ship_tex = TextureManager.GetSpriteData(sprite_path, out ship_source, out ship_source);

            // Fraction of the way through the current cycle: at 5.5 seconds of game time, 5.5 % 2
            // = 1.5, and 1.5 / 2 = 0.75.
            float amount = (float)Managers.Configuration.GameTime.TotalGameTime.TotalSeconds % RouteAnimationTimer / RouteAnimationTimer;
            Vector2 origin = new Vector2(ship_source.Width, ship_source.Height) * .5f;

            // Fits the ship into a square of six line widths, 24 pixels, keeping its aspect: a
            // 48x32 source gives scales 0.5 and 0.75, so 0.5 is used and it draws at 24x16.
            Vector2 size = new Vector2(thickness * 6) / new Vector2(ship_source.Width, ship_source.Height);
            size = new Vector2(size.X < size.Y ? size.X : size.Y);

            foreach (Vector2[] route in mRoutes)
            {
                for (int index = 1; index < route.Length; index++)
                {
                    // The marker faces along the segment and sits at the current fraction of its
                    // length, measured from the segment's start point.
                    Vector2 norm = route[index] - route[index - 1];
                    float rot = Tools.Vector2ToRadians(norm);
                    norm = Vector2.Normalize(norm) * Vector2.Distance(route[index], route[index - 1]) * amount;
                    norm += route[index - 1];

                    renderer.Draw(ship_tex, norm, ship_source, Color.White, rot, origin, size, SpriteEffects.None, 0.2f);
                }
            }
        }

        /// <summary>
        /// Chooses the stacked sprites for a sector icon by sector type as name, tint and size
        /// factor; the last entry becomes the icon's RenderComponent.
        /// </summary>
        private void GetSectorSpriteName(SectorData sector, out Tuple<string, Color, float>[] parameters)
        {
            switch (sector.Type)
            {
                case SectorData.SectorType.Asteroids:
                    {
                        // Asteroid and debris icons draw their symbol over a smaller filled circle
                        // in the space colour.
                        parameters = new Tuple<string, Color, float>[] {
                            new Tuple<string, Color, float>("filled_circle", DrawManager.SpaceColour, .8f),
                            new Tuple<string, Color, float>("asteroid_icon", Color.White, 1f) };
                        break;
                    }
                case SectorData.SectorType.Barren:
                    {
                        parameters = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>("barren_icon", Color.White, 1f) };
                        break;
                    }
                case SectorData.SectorType.Debris:
                    {
                        parameters = new Tuple<string, Color, float>[] { 
                            new Tuple<string, Color, float>("filled_circle", DrawManager.SpaceColour, .6f),
                            new Tuple<string, Color, float>("salvage_icon", Color.White, 1f) };
                        break;
                    }
                case SectorData.SectorType.Pirates:
                    {
                        parameters = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>("pirate_icon", Color.White, 1f) };
                        break;
                    }
                case SectorData.SectorType.Planetary:
                    {
                        // A planetary sector falls back to a white filled circle unless a sector
                        // is found whose Name equals this sector's Region, in which case the
                        // planet sprite is taken from that sector.
                        parameters = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>("filled_circle", Color.White, 1f) };
                        foreach (SectorData s in DataManager.Sectors)
                        {
                            if (s.Name == sector.Region)
                            {
                                parameters = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>(Planetary.GetPlanetName(s), Color.White, 1f) };
                                break;
                            }
                        }
                        
                        break;
                    }
                default:
                    {
                        // Unlisted sector types get the blank sprite.
                        parameters = new Tuple<string, Color, float>[] { new Tuple<string, Color, float>("Blank", Color.White, 1f) };
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the link lines between this region's sectors and a list of route positions for
        /// the player's current path.
        /// </summary>
        private void CalculateConnections(out Tuple<Vector2, Vector2, Color>[] out_connections, out Vector2[] out_route)
        {
            List<Tuple<Vector2, Vector2, Color>> connections = new List<Tuple<Vector2, Vector2, Color>>();
            Dictionary<string, Vector2> records = new Dictionary<string, Vector2>();
            // Sectors already handled; a bridge back to one of them is skipped so a link between
            // two sectors here is drawn only once.
            List<string> searched_sectors = new List<string>();

            // The full path: current location, the stored route, then the destination. It stays
            // empty when the player has no route.
            List<string> displayable_route = new List<string>();

            if (ComponentOwner.Player.Route != null)
            {
                if (ComponentOwner.Player.ComponentOwner != null)
                    displayable_route.Add(ComponentOwner.Player.ComponentOwner.Sector.Name);
                else
                    displayable_route.Add(ComponentOwner.Player.Player.Station);

                displayable_route.AddRange(ComponentOwner.Player.Route);
                displayable_route.Add(ComponentOwner.Player.Destination);

                bool can_display = false;

                // Check if route sectors exist in this region first.
                foreach (Tuple<string, Point, string> point in mRegion.MapPoints)
                {
                    switch (point.Item3)
                    {
                        case "SECTOR":
                            {
                                if (displayable_route.Contains(point.Item1))
                                    can_display = true;
                                break;
                            }
                        case "CONNECTION":
                            {
                                break;
                            }
                    }
                }

                if (!can_display)
                    displayable_route.Clear();
            }

            // Sectors are processed in map point order, and CONNECTION points are skipped.
            foreach (Tuple<string, Point, string> point in mRegion.MapPoints)
            {
                switch (point.Item3)
                {
                    case "SECTOR":
                        {
                            SectorData source_sector = DataManager.GetSector(point.Item1);

                            DrawableObject source = null;
                            Vector2 rec_source = Vector2.Zero;

                            foreach (Tuple<string, Sprite> icon in mIcons)
                            {
                                if (icon.Item1 == point.Item1)
                                {
                                    source = icon.Item2.Owner;
                                    rec_source = source.Position;
                                    break;
                                }
                            }

                            // Each bridge gets one line, starting at this sector's icon.
                            foreach (string address in source_sector.Bridges)
                            {
                                if (!searched_sectors.Contains(address))
                                {
                                    Vector2 destination = rec_source;
                                    Color col = mRegion.Colour;

                                    // A bridge inside the region ends at the other sector's icon;
                                    // if no icon by that name is found, the line keeps zero
                                    // length.
                                    if (DataManager.GetSector(address).Region == DataManager.GetSector(point.Item1).Region)
                                    {
                                        foreach (Tuple<string, Sprite> icon in mIcons)
                                        {
                                            if (icon.Item1 == address)
                                            {
                                                destination = icon.Item2.Owner.Position;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A bridge to another region ends at the closest icon
                                        // named after that region, by squared distance. Icons this
                                        // sector already has a line to are passed over, so several
                                        // bridges into one region spread across different gateway
                                        // icons.
                                        float distance = float.MaxValue;

                                        foreach (Tuple<string, Sprite> icon in mIcons)
                                        {
                                            if (icon.Item1 == DataManager.GetSector(address).Region)
                                            {
                                                bool overlap = false;

                                                foreach(Tuple<Vector2, Vector2, Color> d in connections)
                                                {
                                                    if (d.Item1 == rec_source && d.Item2 == icon.Item2.Owner.Position)
                                                    {
                                                        overlap = true;
                                                        break;
                                                    }
                                                }

                                                float temp_d = Vector2.DistanceSquared(icon.Item2.Owner.Position, source.Position);
                                                if (!overlap && temp_d < distance)
                                                {
                                                        distance = temp_d;
                                                        destination = icon.Item2.Owner.Position;
                                                }
                                            }
                                        }
                                    }

                                    // A link is drawn white when both of its ends are on the
                                    // player's path, and in the region's colour otherwise.
                                    if (displayable_route.Contains(point.Item1) && displayable_route.Contains(address))
                                    {
                                        col = Color.White;
                                    }

                                    // The first position recorded for a name wins. For a sector
                                    // outside the region this is the gateway icon, so the route is
                                    // drawn through that gateway.
                                    if (!records.ContainsKey(address))
                                    {
                                        records.Add(address, destination);
                                    }

                                    connections.Add(new Tuple<Vector2, Vector2, Color>(rec_source, destination, col));
                                }
                            }

                            if (!records.ContainsKey(point.Item1))
                                records.Add(point.Item1, rec_source);

                            searched_sectors.Add(point.Item1);
                            break;
                        }
                    case "CONNECTION":
                        {
                            continue;
                        }
                }
            }

            // Generate the Correct Path to take.
            List<Vector2> route = new List<Vector2>();

            // Path names with no recorded position add no route point.
            foreach (string sectors in displayable_route)
            {
                if (records.ContainsKey(sectors))
                    route.Add(records[sectors]);
            }

            out_route = route.ToArray();

            out_connections = connections.ToArray();
        }

        /// <summary>
        /// Sets the player's destination when one is given, moves the destination ring, and always
        /// rebuilds the links and route.
        /// </summary>
        private void SetRoute(SectorData destination)
        {
            if (destination != null)
            {
                // The ring moves only when the player accepts the destination; if not, the links
                // and route are rebuilt without it.
                if (ComponentOwner.Player.SetDestination(destination))
                {
                    if (mDestinationHighlight != null)
                    {
                        mDestinationHighlight.Owner.DetachComponent(mDestinationHighlight);
                    }

                    // If the destination has no icon in this region, the old ring is removed and
                    // no new one is made.
                    foreach (Tuple<string, Sprite> s in mIcons)
                    {
                        if (s.Item1 == destination.Name)
                        {
                            mDestinationHighlight = new Sprite("dashed_circle", s.Item2.Owner, .2f);
                            mDestinationHighlight.Scale = new Vector2(s.Item2.GetBounds().Width, s.Item2.GetBounds().Height) / new Vector2(mDestinationHighlight.Source.Width, mDestinationHighlight.Source.Height);
                            mDestinationHighlight.Scale *= 1.6f;
                            mDestinationHighlight.SetColour(Color.White);
                            mDestinationHighlight.AttachEffect(new RotatorEffect(MathHelper.PiOver4, mDestinationHighlight));
                            s.Item2.Owner.AttachComponent(mDestinationHighlight);
                        }
                    }
                }
            }
            
            Vector2[] new_route = new Vector2[0];
            CalculateConnections(out mConnections, out new_route);

            // Only a single route is shown, wrapped as the one entry of mRoutes.
            mRoutes = new Vector2[][] { new_route };
        }
    }
}
