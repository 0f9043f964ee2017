/*
 * The player menu's main options bar. It lists top-level choices in one line, draws a red frame
 * around the viewport, and on activation opens the matching sub menu in the space beside the
 * labels. "Switch Profile" is listed only outside trial mode. ComponentOwner is re-typed as
 * PlayerMenu so that the actions can reach Player and Game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Menus.Menu_Classes;
using SpaceSalvagerBeta.Objects.Menus.Menu_Items;
using SpaceSalvagerBeta.Objects.Menus.StationMenu.Specifics;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TextAlignment = SpaceSalvagerBeta.Objects.RenderObjects.Text.TextAlignment;

namespace SpaceSalvagerBeta.Objects.Menus.PlayerMenu.Specifics
{
    public class Navigation_Bar : ButtonMenu
    {
        /// <summary>
        /// Border thickness is a quarter of the QuartzMS big line spacing: a spacing of 40 gives
        /// 10.
        /// </summary>
        private int mBorderWidth;

        /// <summary>
        /// Hides the base property. The getter uses as, so an owner that is not a PlayerMenu reads
        /// as null.
        /// </summary>
        private new PlayerMenu ComponentOwner
        {
            get { return base.ComponentOwner as PlayerMenu; }
            set { base.ComponentOwner = value; }
        }

        public Navigation_Bar(Vector2 position, PlayerMenu root) : base(Configuration.DefaultViewport.TitleSafeArea, root)
        {
            #region Generate Text Array

            List<string> options = new List<string>();

            options.Add("Active Jobs");
            options.Add("Pilot Licence");
            options.Add("Assets");
            options.Add("Ship Panel");
            options.Add("Constellation Map");

            if (!root.Game.IsTrialMode()) { options.Add("Switch Profile"); }

            options.Add("Exit Game");

            #endregion

            // A one-by-n grid holds every option in order.
            string[,] s = new string[1, options.Count];

            for (int i = 0; i < options.Count; i++)
            {
                s[0, i] = options[i];
            }

            CreateDisplay(s, FontManager.GetFont("Arial_Standard").Big, position, TextAlignment.Centre | TextAlignment.Middle, Configuration.DefaultViewport.TitleSafeArea);

            SpriteFont f = FontManager.GetFont("QuartzMS").Big;

            mBorderWidth = (int)Math.Round(f.LineSpacing * 0.25f);
        }

        protected override void Draw(SpriteBatch renderer)
        {
            Rectangle r = Rectangle.Empty;
            Texture2D border = TextureManager.GetSpriteData("Blank", out r, out r);

            Rectangle r2 = Configuration.DefaultViewport.Bounds;

            // Corners are inset by half a border width, in the order top-left, bottom-left,
            // bottom-right, top-right; each edge runs from one corner to the next.
            Vector2[] pos =
            {
                new Vector2(r2.Left + mBorderWidth * 0.5f, r2.Top + mBorderWidth * 0.5f),
                new Vector2(r2.Left + mBorderWidth * 0.5f, r2.Bottom - mBorderWidth * 0.5f),
                new Vector2(r2.Right - mBorderWidth * 0.5f, r2.Bottom - mBorderWidth * 0.5f),
                new Vector2(r2.Right - mBorderWidth * 0.5f, r2.Top + mBorderWidth * 0.5f),
            };

            // Each edge's two endpoints are shifted by half a width along that edge. For a
            // viewport from 0 to 600 tall with a width of 10, the left edge runs from (5, 0) to
            // (5, 590), and the other three follow the same pattern.
            Vector2[] diff =
            {
                new Vector2(0f, -mBorderWidth *0.5f),
                new Vector2(-mBorderWidth * 0.5f, 0f),
                new Vector2(0f, mBorderWidth * 0.5f),
                new Vector2(mBorderWidth * 0.5f, 0f)
            };

            for (int i = 0; i < pos.Length; i++)
            {
                // The modulo closes the frame by joining the last corner back to the first.
                DrawManager.DrawLine(renderer, border, DrawManager.SpaceSalvagerRed, mBorderWidth, pos[i] + diff[i], pos[(i + 1) % pos.Length] + diff[i], r);
            }

            // The frame is drawn before the menu's own content.
            base.Draw(renderer);
        }

        protected override void ActivateButton(DrawableObject button)
        {
            var o = GetDisplay();

            Vector2 pos = new Vector2(0f, Configuration.DefaultViewport.TitleSafeArea.Top);

            // Finds the right-most sprite edge, including its offset, among the option items;
            // pos.X starts at 0.
            foreach (var item in o)
            {
                var txt = item as TextObject;

                foreach (var component in txt.ForEachComponent<Sprite>())
                {
                    var bounds = component.GetBounds();

                    if (bounds.Right + component.Offset.X > pos.X) { pos.X = bounds.Right + component.Offset.X; }
                }
            }

            Rectangle r = Configuration.DefaultViewport.TitleSafeArea;
            // The sub menu area runs from that edge to the right side of the title-safe area. A
            // safe area at X 40 and 1200 wide, with an edge at 300, gives X 300 and width 940.
            r.Width -= (int)Math.Round(pos.X - r.Left);
            r.X = (int)Math.Round(pos.X);

            // Menus placed by a point receive this position shifted by the bar's own position.
            pos += Position;

            int diff = FontManager.GetFont("Arial_Standard").Big.LineSpacing;

            // Insets one line spacing at the top and at the bottom.
            r.Y += diff;
            r.Height -= diff * 2;

            switch ((button as TextObject).RenderComponent.RenderText)
            {
                case "Ship Panel":
                    // Without an active ship, the first owned ship's data is shown. The size is a
                    // square as tall as the area.
                    if (ComponentOwner.Player.GetPlayerShip() == null)
                    {
                        SwitchMenus(new Hangar_Bay(pos, this, new Point(r.Height, r.Height), ComponentOwner.Player.Player.GetShips()[0]));
                        return;
                    }

                    SwitchMenus(new Hangar_Bay(pos, this, new Point(r.Height, r.Height), ComponentOwner.Player.GetPlayerShip().Template));
                    return;
                case "Active Jobs":
                    SwitchMenus(new Mission_Menu(r, ComponentOwner, ComponentOwner.Player.GetMissions()));
                    return;
                case "Constellation Map":
                    SwitchMenus(new Constellation_Map(pos, ComponentOwner));
                    return;
                case "Exit Game":
                    // Yes leaves the game and closes the application only once no players remain;
                    // No does nothing.
                    YesNoMenu y = new YesNoMenu(r, ComponentOwner, "Are you sure?", new EventHandler((a, b) =>
                    {
                        ComponentOwner.Player.LeaveGame();

                        if (ComponentOwner.Game.MyServices.Players.Count <= 0)
                        {
                            ComponentOwner.Game.Exit();
                        }
                    }), new EventHandler((a, b) => { return; }));
                    SwitchMenus(y);
                    return;
                case "Switch Profile":
                    // Yes only leaves the game, without closing the application.
                    YesNoMenu z = new YesNoMenu(r, ComponentOwner, "Are you sure?", new EventHandler((a, b) =>
                    {
                        ComponentOwner.Player.LeaveGame();
                    }), new EventHandler((a, b) => { return; }));
                    SwitchMenus(z);
                    return;
                case "Pilot Licence":
                    SwitchMenus(new Character_Sheet(pos, ComponentOwner));
                    return;
                case "Assets":
                    SwitchMenus(new Assets_Menu(r, ComponentOwner));
                    return;
            }
        }

        /// <summary>
        /// A fixed depth, independent of the base class.
        /// </summary>
        public override float GetDepth()
        {
            return 0.9f;
        }
    }
}
