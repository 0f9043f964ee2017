/*
 * Turns one local player's gamepad into ship control inputs for the base PlayerController.
 * LoadDefaultControls sets the button bindings. CheckControls reads sticks, triggers and buttons
 * and fills the movement, weapon, flight-mode and camera outputs. ActivateInteractable reports the
 * interact button. CheckControls and ActivateInteractable read the binding fields, so
 * LoadDefaultControls must run before them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers
{
    public class GamepadController : PlayerController
    {
        private Buttons mBoostButton;
        private Buttons mWeaponCycleUpButton;
        private Buttons mWeaponCycleDownButton;
        private Buttons mFlightModeToggleButton;
        private Buttons mFireButton;
        private Buttons mCameraZoomInButton;
        private Buttons mCameraZoomOutButton;
        private Buttons mActivateInteractable;

        public GamepadController(SpaceShip ship, LocalPlayer player)
            : base(ship, player)
        {
        }

        protected override void LoadDefaultControls()
        {
            mBoostButton = Buttons.B;
            mWeaponCycleUpButton = Buttons.RightShoulder;
            mWeaponCycleDownButton = Buttons.LeftShoulder;
            mFlightModeToggleButton = Buttons.Y;
            mFireButton = Buttons.LeftTrigger;
            mCameraZoomInButton = Buttons.DPadUp;
            mCameraZoomOutButton = Buttons.DPadDown;
            mActivateInteractable = Buttons.A;
        }

        protected override void CheckControls(out Vector2 direction, out float speed, out Vector2 strafe, out bool boost,
                                              out int weaponCycle, out bool fire, out bool flightModeToggle, out float cameraChange)
        {
            // The player's PlayerIndex, cast to int, picks that player's state from
            // GamePadManager.Player.
            var gamepadState = GamePadManager.Player[(int)Player.PlayerIndex];

            boost = gamepadState.IsButtonDown(mBoostButton);
            direction = gamepadState.ThumbSticks.Left;
            // Throttle comes straight from the right trigger's analog value, separate from the
            // left-stick direction.
            speed = gamepadState.Triggers.Right;
            strafe = gamepadState.ThumbSticks.Right;
            weaponCycle = 0;

            // Up and down are counted separately, so pressing both leaves weaponCycle at 0 and one
            // alone gives +1 or -1.
            if (GamePadManager.IsButtonDownExclusive(mWeaponCycleUpButton, Player.PlayerIndex))
                weaponCycle++;
            if (GamePadManager.IsButtonDownExclusive(mWeaponCycleDownButton, Player.PlayerIndex))
                weaponCycle--;

            // Fire uses the plain IsButtonDown check, unlike the exclusive checks around it, so it
            // stays true while the trigger is held.
            fire = GamePadManager.IsButtonDown(mFireButton, Player.PlayerIndex);
            flightModeToggle = GamePadManager.IsButtonDownExclusive(mFlightModeToggleButton, Player.PlayerIndex);

            // Zoom in and zoom out are summed, so the result is -1, 0 or +1, and holding both
            // gives 0.
            cameraChange = 0;
            if (gamepadState.IsButtonDown(mCameraZoomInButton))
                cameraChange += 1;
            if (gamepadState.IsButtonDown(mCameraZoomOutButton))
                cameraChange -= 1;
        }

        public override bool ActivateInteractable()
        {
            return GamePadManager.IsButtonDown(mActivateInteractable, Player.PlayerIndex);
        }
    }
}
