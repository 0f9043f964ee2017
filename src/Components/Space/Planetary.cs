/*
 * Builds a planet-orbit sector on top of the shared Space behaviour: loading adds a rotating,
 * outlined planet sprite at the origin, slows any jump gates found in the sector and places an
 * animated docking station. A docking player ship has its camera removed before its player docks
 * at this sector. Adding a player resets every Space component that has no players left and tells
 * the player's HUD that the sector changed. The planet texture comes from the sector's distance to
 * the sector named "Asgard".
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Effects.Environment;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.OrbitalObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Components.Space
{
    public class Planetary : Space
    {
        public Planetary(SalvagerGame game, SectorData sector)
            : base(game, sector)
        {
        }

        protected override void LoadContent()
        {
            // Base loading runs first, so jump gates created there can be found and adjusted
            // below.
            base.LoadContent();

            Viewport viewport = Configuration.DefaultViewport;
            // Viewport diagonal, e.g. 1280x720 gives about 1468.6.
            float diameter = (float)Math.Sqrt(Math.Pow(viewport.Width, 2) + Math.Pow(Configuration.DefaultViewport.Height, 2));
            float scale = diameter / Sector.Radius;
            // With a sector radius of 10000 the scale is about 0.147, so the planet sits at depth
            // about 0.853.
            Celestial celestial = new Celestial(Vector2.Zero, 1 - scale, this);
            AddToRenderEnvironment(celestial, true);
            celestial.RenderComponent = new Sprite(GetPlanetName(Sector), celestial, 1 - scale);
            celestial.RenderComponent.AttachEffect(new RotatorEffect((float)(Math.PI / 150), celestial.RenderComponent));
            celestial.RenderComponent.AttachEffect(new OutlineEffect(celestial.RenderComponent as Sprite));
            celestial.RenderComponent.Fade = 0.5f;
            // Sizes the sprite to 2048 pixels on each axis, e.g. 512x512 bounds give a scale of 4.
            celestial.RenderComponent.Scale = new Vector2(2048) / new Vector2(celestial.RenderComponent.GetBounds().Width, celestial.RenderComponent.GetBounds().Height);
            foreach (JumpGate jumpGate in FindObjectByType(typeof(JumpGate)))
                jumpGate.OrbitalSpeed = 0.1f;

            //Create a station
            // Green Look and placement
            Interactable station = new Interactable((int)Math.Round(OuterSphere.Radius * 0.5f), Vector2.Zero, 0.1f, 0, this, Color.Green);
            // Only the top half of the sheet is used as the first frame.
            Texture2D texture = TextureManager.GetSprite("station_sheet");
            station.RenderComponent = new SpriteAnimationBlended(1, texture, station, texture.Bounds, new Rectangle(0, 0, texture.Width, texture.Height / 2), 0.1f, Vector2.One, Color.White, SpriteEffects.None, 0f);
            AddGameObject(station);
            // The station's cycle is forced with a random value in [0, 1).
            station.ForceCycle((float)Configuration.Random.NextDouble());
            station.OnDock += delegate(object sender, EventArgs args)
            {
                SpaceShip ship = sender as SpaceShip;
                // Ships that are not player controlled dock without any effect here.
                if (ship != null)
                {
                    PlayerController controller = ship.GetController() as PlayerController;
                    
                    if (controller != null)
                    {
                        // The player's camera is removed before the player docks.
                        RemoveCamera(controller.Player);
                        controller.Player.Dock(this);
                    }
                }
            };
        }

        public override void AddPlayer(LocalPlayer player, Interactable entryPoint)
        {
            base.AddPlayer(player, entryPoint);
            // Every Space component with no players is reset.
            foreach (GameComponent comp in Game.Components)
            {            
                if (comp is Space)
                {
                    Space level = (Space)comp;
                    if (level != null && level.GetPlayerCount() == 0)
                    {
                        level.Reset();
                    }
                }
            }
            HUD hud = player.GetHUD();
            // Sector change is only announced when the player has a HUD.
            if(hud != null)
                player.GetHUD().ChangeSectors();
        }

        public static string GetPlanetName(SectorData sector)
        {
            string[] names = { 
                                 "planet 00",
                                 "planet 01",
                                 "planet 02"
                             };
            int index = DataManager.FindDistance(sector.Name, "Asgard");

            // The index wraps every three sectors of distance, e.g. distance 4 gives "planet 01".
            return names[index % names.Length];
        }
    }
}
