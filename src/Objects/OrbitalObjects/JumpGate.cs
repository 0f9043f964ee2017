/*
 * Places an orbiting jump gate that leads to a named sector. It is drawn with an animated sprite
 * sheet and plays a looping ambient sound. When a ship docks, the gate starts a jump effect,
 * charges the player credits, shows the charge on the HUD and detaches this gate's tractor beams
 * that target that ship. Update keeps the ambient loop playing at the volume the owning space
 * reports for this gate and stops it when that volume is not positive. The jump effect's
 * destruction also stops it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.OrbitalObjects.Effects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.OrbitalObjects
{
    public class JumpGate : Interactable
    {
        #region Constants

        /// <summary>
        /// Credits charged per step in the jump cost formula.
        /// </summary>
        public const int JumpCost = 5;

        #endregion

        #region Variables

        private string mDestination;

        private SoundEffectInstance mAmbient;

        #endregion

        #region Properties

        public string Destination
        {
            get { return mDestination; }
        }

        #endregion

        #region Constructors

        public JumpGate(string destination, int orbitalDistance, Vector2 orbitalPoint, float orbitalSpeed, float rotationMod, Space owner) : base(orbitalDistance, orbitalPoint, orbitalSpeed, rotationMod, owner, Color.Gray)
        {
            mDestination = destination;
        }

        #endregion

        #region Override Methods

        protected override void Initialise()
        {
            base.Initialise();

            Texture2D jumpGate = TextureManager.GetSprite("bridge_sheet");
            // Each frame is a fifth of the sheet's width and height, rounded to whole pixels.
            RenderComponent = new SpriteAnimation(
                0.04f,
                jumpGate,
                this,
                jumpGate.Bounds,
                new Rectangle(
                    0,
                    0,
                    (int)Math.Round(jumpGate.Bounds.Width * 0.2f),
                    (int)Math.Round(jumpGate.Bounds.Height * 0.2f)),
                0.1f,
                Vector2.One, 
                Color.White,
                SpriteEffects.None,
                MathHelper.PiOver2);

            OnDock += delegate(object sender, EventArgs args)
            {
                // Only SpaceShip senders jump; any other sender is ignored.
                SpaceShip ship = sender as SpaceShip;
                if (ship != null)
                {
                    //Add jump effect.
                    ShipJumping effect = new ShipJumping(ship, this, mDestination, "jumping_" + Configuration.Random.Next(2));
                    ComponentOwner.AddGameObject(effect);

                    #region Sound
                    
                    effect.OnDestruction += delegate(object a, EventArgs b)
                    {
                        // Stop(false) lets the current pass of the loop finish, unlike the
                        // immediate stop in Update. Clearing the field lets Update create a fresh
                        // instance later.
                        if(mAmbient != null && mAmbient.State == SoundState.Playing)
                        {
                            mAmbient.Stop(false);
                            mAmbient = null;
                        }
                    };

                    #endregion

                    /***Find the shortest route to a sector with a station.***/
                    
                    int shortestRoute = int.MaxValue;
                    // The fee depends on the route length to the nearest planetary sector,
                    // measured from this gate's sector.
                    foreach (var n in DataManager.Sectors)
                    {
                        if (n.Type == SectorData.SectorType.Planetary)
                        {
                            int dist = DataManager.FindRoute(ComponentOwner.Sector, n).Length;

                            if (shortestRoute > dist)
                                shortestRoute = dist;
                        }
                    }

                    // Example: if the nearest planetary route has length 2, the jump costs (2 + 1)
                    // * 5 = 15 credits.
                    int cost = (shortestRoute + 1) * JumpCost;
                    LocalPlayer player = ((ship.GetController() as PlayerController).Player);
                    player.ChangeCredits(-cost);

                    HUD hud = player.GetHUD();
                    if(hud!=null)
                    { 
                        // The HUD shows the charge as a negative amount in credits, for example
                        // "-15c".
                        hud.AddSystemMessage("-" + cost.ToString() + "c", ship, true, DrawManager.SpaceSalvagerRed);
                    }

                    //No tractor beam companies allowed.
                    foreach (Effects.TractorBeam n in ForEachComponent<Effects.TractorBeam>())
                    {
                        // Beams are matched by target, so beams held on other ships stay attached.
                        if (n.Target == ship)
                        {
                            DetachComponent(n);
                        }
                    }
                }
            };
        }
        protected override void Update(float delta)
        {
            base.Update(delta);

            //Ambient Sound.
            float vol = ComponentOwner.GetSoundVolume(this);
            if (vol > 0f)
            {
                if (mAmbient == null)
                {
                    mAmbient = SoundManager.GetSoundEffect("jumpgate_ambient").CreateInstance();
                    mAmbient.IsLooped = true;
                }

                // A paused instance resumes, and a stopped one starts playing again, including a
                // newly created one. A playing instance is left alone.
                switch (mAmbient.State)
                {
                    case SoundState.Paused:
                        mAmbient.Resume();
                        break;

                    case SoundState.Stopped:
                        mAmbient.Play();
                        break;
                }

                mAmbient.Volume = vol;
                return;
            }

            if (mAmbient != null)
            {
                // Stop(true) cuts the sound at once. The next frame with a positive volume creates
                // a new instance.
                mAmbient.Stop(true);
                mAmbient = null;
            }
        }

        #endregion
    }
}
