/*
 * An orbiting object that a player-controlled ship can activate and dock with. Its collision
 * circle has a radius of half the default viewport's diagonal, and it carries a light twice that
 * radius across. When a ship touches it, the player controller decides whether a tractor beam
 * toward the ship is attached or removed. Update drops any beam whose target leaves the collision
 * radius. AttemptShipDocking checks an 8-unit range and hands the dock handler to the UI thread.
 */
using System;

using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.OrbitalObjects.Effects;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Utilities;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Objects.OrbitalObjects
{
    public class Interactable : OrbitalObject
    {
        #region Members
        /// <summary>
        /// Squared so it compares directly with FindDistanceSquared; 64 means a range of 8 units.
        /// </summary>
        float mDockRangeSq;
        EventHandler<EventArgs> mOnActivation;
        EventHandler<EventArgs> mOnDock;

        Color mTractorBeamColour;
        #endregion

        #region Properties
        public float DockRangeSq
        {
            get { return mDockRangeSq; }
        }
        public EventHandler<EventArgs> OnActivation
        {
            get { return mOnActivation; }
            set { mOnActivation = value; }
        }
        public EventHandler<EventArgs> OnDock
        {
            get { return mOnDock; }
            set { mOnDock = value; }
        }
        #endregion

        #region Constructors
        public Interactable(int orbitalDistance, Vector2 orbitalPoint, float orbitalSpeed, float rotationMod,
            Space owner, Color tractorBeamColour)
            : base(orbitalDistance, orbitalPoint, orbitalSpeed, rotationMod, 0, owner)
        {
            mTractorBeamColour = tractorBeamColour;

            mDockRangeSq = 64.0f;

            // Half the viewport's diagonal: a 1280×720 viewport gives sqrt(1280² + 720²) × 0.5 ≈
            // 734.
            float fRadius = (float)Math.Sqrt(Math.Pow(Configuration.DefaultViewport.Width, 2) + Math.Pow(Configuration.DefaultViewport.Height, 2)) * 0.5f;

            CollisionComponent = new CircularCollision(this, fRadius);
            CollisionComponent.AddTypeToCollideWith(typeof(SpaceShip));

            Light PrimaryLight = new Light(this, Light.Shape.Full, new Vector2(fRadius * 2.0f), ShadowEngine.ShadowSize.Size256);

            AttachComponent(PrimaryLight);

            RenderShadows = false;
        }
        #endregion

        #region Updating methods
        protected override void Update(float delta)
        {
            foreach (TractorBeam tractor in ForEachComponent<TractorBeam>())
            {
                // Compares squared distance with the squared radius, so no square root is needed.
                // Destroying a beam inside the loop is allowed because ForEachComponent yields
                // from a snapshot.
                if (Vector2.DistanceSquared(tractor.Target.Position, Position) > CollisionComponent.CircularRadius * CollisionComponent.CircularRadius)
                {
                    tractor.Destroy();
                }
            }
            base.Update(delta);
        }
        #endregion

        #region Collision methods
        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            // other is taken as a SpaceShip. Only ships whose controller is a PlayerController,
            // with both the ship and the controller enabled, go on.
            PlayerController controller = ((other as SpaceShip).GetController()) as PlayerController;
            if ((controller != null)
                && other.Enabled && controller.Enabled)
            {
                if (controller.ActivateInteractable())
                {
                    // Each of these loops returns on its first item. So no second beam is attached
                    // while one exists, nor while a ShipJumping component is attached.
                    foreach (TractorBeam tractor in ForEachComponent<TractorBeam>())
                    {
                        return;
                    }
                    foreach (ShipJumping jump in ForEachComponent<ShipJumping>())
                    {
                        return;
                    }
                    Activate(other as SpaceShip);
                }
                else
                {
                    Deactivate(other as SpaceShip);
                }
            }
        }
        #endregion

        #region Access methods
        private void Activate(SpaceShip ship)
        {
            TractorBeam pull = new TractorBeam(ship, "tractor_beam", this, mTractorBeamColour, 0.0f);
            AttachComponent(pull);

            if (mOnActivation != null)
            {
                // The ship is passed as the sender, with null event arguments.
                mOnActivation(ship, null);
            }
        }
        private void Deactivate(SpaceShip ship)
        {
            // Only the first tractor beam is checked, since break ends the loop either way. It is
            // destroyed only if it targets this ship.
            foreach (TractorBeam tractor in ForEachComponent<TractorBeam>())
            {
                if (tractor.Target != ship)
                {
                    break;
                }

                tractor.Destroy();
                break;
            }
        }
        public bool AttemptShipDocking(SpaceShip ship)
        {
            if (ship.FindDistanceSquared(this) <= mDockRangeSq)
            {
                // Docking opens menus, whose graphics resources MonoGame makes on the game thread
                // only, which waits for this tick: the handlers run there after this frame's ticks.
                // Until then the controller is off, so no new beam docks the ship a second time.
                if (mOnDock != null)
                {
                    ship.GetController().Enabled = false;
                    ComponentOwner.Game.SalvagerServices.QueueUIThread(ComponentOwner, delegate { mOnDock(ship, null); });
                }
                // Returns true whenever the ship is in range, even when no OnDock handler is set.
                return true;
            }
            return false;
        }
        #endregion
    }
}
