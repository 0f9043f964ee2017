/*
 * Turns mouse and keyboard state, read through GamePadManager, into the ship commands that the
 * PlayerController base class asks for through CheckControls and ActivateInteractable.
 * LoadDefaultControls sets the key and mouse-button fields that both of those methods read, so the
 * bindings hold their defaults only after it has run. Steering follows the cursor's offset from a
 * centre point. Thrust and boost come from mouse buttons, while strafing, weapon cycling, flight
 * mode, firing and zoom come from keys or the scroll wheel.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.Ships;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Managers;
using Microsoft.Xna.Framework.Input;

namespace SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers
{
    public class KeyboardController : PlayerController
    {
        #region Keyboard Mappings

        private Keys mWeaponCycleUpKey;
        private Keys mWeaponCycleDownKey;
        private Keys mFlightModeToggleKey;
        private Keys mFireKey;
        private Keys mCameraZoomInKey;
        private Keys mCameraZoomOutKey;
        private Keys mStrafeUp;
        private Keys mStrafeDown;
        private Keys mStrafeLeft;
        private Keys mStrafeRight;
        private Keys mActivateInteractableKey;

        /// <summary>
        /// Boost and thrust are bound to mouse buttons, not keys, so they are checked with
        /// IsMouseButtonDown.
        /// </summary>
        private GamePadManager.MouseButton mBoostButton;
        private GamePadManager.MouseButton mAccelerateButton;

        #endregion

        public KeyboardController(SpaceShip ship, LocalPlayer player)
            : base(ship, player)
        {

        }

        protected override void LoadDefaultControls()
        {
            this.mWeaponCycleUpKey = Keys.E;
            this.mWeaponCycleDownKey = Keys.Q;
            this.mFlightModeToggleKey = Keys.LeftShift;
            this.mFireKey = Keys.Space;
            this.mCameraZoomInKey = Keys.OemMinus;
            this.mCameraZoomOutKey = Keys.OemPlus;
            this.mStrafeUp = Keys.F8;
            this.mStrafeDown = Keys.F12;
            this.mStrafeLeft = Keys.NumPad5;
            this.mStrafeRight = Keys.NumPad7;
            this.mActivateInteractableKey = Keys.LeftAlt;
            this.mBoostButton = GamePadManager.MouseButton.Right;
            this.mAccelerateButton = GamePadManager.MouseButton.Left;
        }

        protected override void CheckControls(out Vector2 direction, out float speed, out Vector2 strafe, out bool boost, out int weaponCycle, out bool fire, out bool flightModeToggle, out float cameraChange)
        {
            MouseState mouse = GamePadManager.MouseState;

            boost = GamePadManager.IsMouseButtonDown(this.mBoostButton);

            // Thrust is all or nothing, with no partial speed.
            if (GamePadManager.IsMouseButtonDown(this.mAccelerateButton))
                speed = 1f;
            else
                speed = 0;

            Vector2 pos;

            // The centre is half of the viewport offset plus the back-buffer size. For example, a
            // viewport at (0,0) with a 1280x720 back buffer gives (640,360).
            pos = new Vector2(Player.Viewport.X + SalvagerGame.GraphicsDeviceManager.PreferredBackBufferWidth,
                Player.Viewport.Y + SalvagerGame.GraphicsDeviceManager.PreferredBackBufferHeight) * 0.5f;

            //Direction is based on the mouse cursor position.
            direction = new Vector2(mouse.X, mouse.Y) - pos;

            // Normalizing keeps only the cursor's angle from the centre, so the cursor's distance
            // from the ship never changes the steering. A cursor right on the centre gives no
            // direction, which keeps the heading.
            if (direction != Vector2.Zero)
                direction.Normalize();

            // Opposing strafe keys cancel out, so holding both up and down leaves Y at 0. Y grows
            // downward, as in screen coordinates.
            strafe = Vector2.Zero;

            if (GamePadManager.IsKeyDown(this.mStrafeUp))
                strafe.Y -= 1;
            if (GamePadManager.IsKeyDown(this.mStrafeDown))
                strafe.Y += 1;

            if (GamePadManager.IsKeyDown(this.mStrafeLeft))
                strafe.X -= 1;
            if (GamePadManager.IsKeyDown(this.mStrafeRight))
                strafe.X += 1;

            // Pressing both cycle keys in the same frame adds and subtracts, leaving 0.
            weaponCycle = 0;

            //Check weapon up and weapon down seperately
            if (GamePadManager.IsKeyDownExclusive(mWeaponCycleUpKey))
                weaponCycle += 1;
            if (GamePadManager.IsKeyDownExclusive(mWeaponCycleDownKey))
                weaponCycle -= 1;

            flightModeToggle = GamePadManager.IsKeyDownExclusive(this.mFlightModeToggleKey);

            fire = GamePadManager.IsKeyDown(this.mFireKey);

            // The wheel value is cumulative, so only the change since the previous frame's mouse
            // state counts.
            int scrollWheelChange = mouse.ScrollWheelValue - GamePadManager.PrevMouseState.ScrollWheelValue;

            cameraChange = 0;

            // Scrolling down (a negative change) acts like the zoom-in key. Because of the OR, the
            // key and the wheel together still add only 1. Opposite inputs held together give 0.
            if (GamePadManager.IsKeyDown(this.mCameraZoomInKey) || scrollWheelChange < 0)
                cameraChange += 1f;
            if (GamePadManager.IsKeyDown(this.mCameraZoomOutKey) || scrollWheelChange > 0)
                cameraChange -= 1f;
        }

        /// <summary>
        /// This uses IsKeyDown, not the IsKeyDownExclusive used for weapon cycling.
        /// </summary>
        public override bool ActivateInteractable()
        {
            return GamePadManager.IsKeyDown(this.mActivateInteractableKey);
        }
    }
}
