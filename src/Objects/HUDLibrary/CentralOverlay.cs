/*
 * Draws concentric arc gauges around the screen centre, with shield, armour and hull rings on the
 * left and one ring per weapon on the right. PlayerUndocked reads the player ship's equipment,
 * builds both ring arrays and then hides the overlay. After that, the HUD's overlay-toggle event
 * flips it on and off. Each Update eases every ring's fill toward its equipment's current
 * percentage. Draw sweeps each ring as a black backing arc with a coloured arc laid over it.
 * PlayerUndocked must run before Update or Draw, because the ring arrays are only assigned there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.HUDLibrary
{
    public class CentralOverlay : HUDComponent
    {
        #region Structures and Fields
        /// <summary>
        /// Thickness of every ring in pixels, and also the radial step between neighbouring rings,
        /// so rings sit edge to edge.
        /// </summary>
        private const int Width = 8;

        /// <summary>
        /// One ring gauge. Start is the start angle in radians and Arc is the full sweep when the
        /// gauge is full. Current is the fill fraction being shown, and Radius is the ring's
        /// distance from the screen centre.
        /// </summary>
        private struct CircularData
        {
            public float Start;
            public float Arc;
            public float Current;
            public float Radius;

            public Equipment Equipment;

            private const float Speed = 3.0f;

            public CircularData(float start, float arc, float radius, Equipment equipment)
            {
                this.Start = start;
                this.Arc = arc;
                // Starts full, so a new ring sweeps down from its whole arc to the real value over
                // the first frames.
                this.Current = 1;
                this.Radius = radius;
                this.Equipment = equipment;
            }

            public void Update(float delta, float percentage)
            {
                // Eases Current toward the target fraction with a step of Speed times the frame
                // delta, so the gauge moves smoothly instead of jumping.
                this.Current = Tools.LerpAngle(this.Current, percentage, Speed * delta);
            }
        }

        /// <summary>
        /// Centre of the default viewport; every ring is drawn around this point.
        /// </summary>
        private Vector2 mOffset;

        // Sub component stuff
        private CircularData[] mLeftSide;
        private CircularData[] mRightSide;

        private Texture2D mCircleTexture;
        private Rectangle mCircleSource;
        private Texture2D mBlankTexture;
        private Rectangle mBlankSource;
        #endregion

        #region Properties
        private LocalPlayer Player
        {
            get { return this.Owner.Owner; }
        }
        #endregion

        #region Contructor
        public CentralOverlay(HUD owner, float depth) : base(owner, depth, new Buttons[] { Buttons.LeftStick }, Keys.V)
        {
            this.mOffset = new Vector2(Configuration.DefaultViewport.Width, Configuration.DefaultViewport.Height) * 0.5f;
            this.mCircleTexture = TextureManager.GetSpriteData("fuzzy_circle", out this.mCircleSource, out this.mCircleSource);
            this.mBlankTexture = TextureManager.GetSpriteData("Blank", out this.mBlankSource, out this.mBlankSource);

            // The same toggle event flips both flags together, so the overlay updates and draws
            // only while it is toggled on after PlayerUndocked has hidden it.
            owner.OnOverlayToggled += (a, b) =>
                {
                    this.Enabled = !this.Enabled;
                    this.Visible = !this.Visible;
                };
        }
        #endregion

        #region Update

        /// <summary>
        /// Perform any necessary CPU calculations. We can easily assume a player ship is driving rendering
        /// </summary>
        protected override void Update(float delta)
        {
            // Left rings hold shield, armour or hull, so the cast relies on those being
            // BaseHealth. Right rings hold weapons and report their own percentage state.
            for (int i = 0; i < this.mLeftSide.Length; i++)
            {
                this.mLeftSide[i].Update(delta, ((BaseHealth)this.mLeftSide[i].Equipment).GetHealthPercentage());
            }

            for (int i = 0; i < this.mRightSide.Length; i++)
            {
                this.mRightSide[i].Update(delta, ((Weapon)this.mRightSide[i].Equipment).GetPercentageState());
            }
        }

        /// <summary>
        /// Draw GPU calculations
        /// </summary>
        protected override void Draw(SpriteBatch renderer)
        {
            renderer.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, null, null, null, Matrix.Identity);
            {
                foreach (CircularData circle in mLeftSide)
                {
                    // A black backing arc on the blank texture is drawn first, then the coloured
                    // arc with the same geometry on top. The swept angle is Current times Arc, so
                    // a half-full shield ring (arc PI/2) sweeps PI/4.
                    DrawManager.DrawCircle(renderer, this.mBlankTexture, Color.Black, CentralOverlay.Width, this.mOffset, circle.Radius, circle.Current * circle.Arc, circle.Start, true, this.mBlankSource);
                    DrawManager.DrawCircle(renderer, this.mCircleTexture, circle.Equipment.GetHUDColour(), CentralOverlay.Width, this.mOffset, circle.Radius, circle.Current * circle.Arc, circle.Start, true, this.mCircleSource);
                }
                foreach (CircularData circle in this.mRightSide)
                {
                    // Same two-pass drawing as the left side; only the boolean passed to
                    // DrawCircle differs.
                    DrawManager.DrawCircle(renderer, this.mBlankTexture, Color.Black, CentralOverlay.Width, this.mOffset, circle.Radius, circle.Current * circle.Arc, circle.Start, false, this.mBlankSource);
                    DrawManager.DrawCircle(renderer, this.mCircleTexture, circle.Equipment.GetHUDColour(), CentralOverlay.Width, this.mOffset, circle.Radius, circle.Current * circle.Arc, circle.Start, false, this.mCircleSource);
                }
            }
            renderer.End();
        }
        #endregion

        #region Changing Viewports and undocking
        /// <summary>
        /// Called by HUD when a player is changing sector camera (does not stop being drawn)
        /// </summary>
        public override void PlayerChangedSectors()
        {
        }
        
        /// <summary>
        /// Called by HUD when a player changes viewports (multiplayer for later)
        /// </summary>
        public override void PlayerChangedViewports()
        {
        }

        /// <summary>
        /// Called by HUD when the player has undocked
        /// </summary>
        public override void PlayerUndocked()
        {
            // Calculate all values before a change needs to be made
            const float direction = (float)Math.PI;
            // Both sides sweep a quarter circle; left rings start at PI + PI/4 and right rings at
            // PI - PI/4.
            const float arc = (float)(Math.PI / 2);

            const float offset = (float)(Math.PI / 4);
            // The outermost ring sits half a width inside the HUD's centre radius, so its outer
            // edge touches that circle; with a centre radius of 100 the shield ring is at 96.
            float radius = this.Owner.CentreRadius - Width * 0.5f;

            List<CircularData> leftSide = new List<CircularData>();

            Shield shield = this.Player.GetPlayerShip().GetEquipment<Shield>();
            Armour armour = this.Player.GetPlayerShip().GetEquipment<Armour>();
            Hull hull = this.Player.GetPlayerShip().GetEquipment<Hull>();

            if (shield != null)
            {
                leftSide.Add(new CircularData(direction + offset, arc, radius, shield));
            }
            // The radius steps down even when a piece is missing, so armour and hull keep fixed
            // slots: 96, 88 and 80 for a centre radius of 100.
            radius -= CentralOverlay.Width;

            if (armour != null)
            {
                leftSide.Add(new CircularData(direction + offset, arc, radius, armour));
            }
            radius -= CentralOverlay.Width;

            if (hull != null)
            {
                // The hull ring gets half the arc, PI/4.
                leftSide.Add(new CircularData(direction + offset, arc * 0.5f, radius, hull));
            }

            List<CircularData> rightSide = new List<CircularData>();

            Weapon[] weapons = this.Player.GetPlayerShip().GetWeapons();
            // Weapons restart at the outermost radius and take one ring each, stepping inward by
            // Width in the order GetWeapons returns them.
            radius = this.Owner.CentreRadius - Width * 0.5f;

            foreach (Weapon weapon in weapons)
            {
                rightSide.Add(new CircularData(direction - offset, arc, radius, weapon));
                radius -= CentralOverlay.Width;
            }

            // Assign the values
            this.mRightSide = rightSide.ToArray();
            this.mLeftSide = leftSide.ToArray();

            // Default
            this.Enabled = false;
            // Hidden until the HUD toggle event turns it on.
            this.Visible = false;
        }
        #endregion
    }
}
