/*
 * Turns input read by a subclass's CheckControls into actions on the player's ship. The
 * constructor links the local player, turns flight mode off and attaches one quarter-circle light
 * for each light point in the ship template. Each Update in space sets engine power, with an
 * optional boost paid for in shield health, then moves and strafes the ship, cycles and fires
 * weapons, toggles flight mode and zooms the camera. It also adds extra turning from the Piloting
 * talent, raises engine specialisation and tells the sound manager how many other-faction ships
 * are in range. In menus the ship only coasts; other player states throw.
 */
using System;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects.Controllers;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;

namespace SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers
{
    public abstract class PlayerController : Controller
    {
        protected const float ZoomIncrement = 1f;
        /// <summary>
        /// Shield health spent per unit of delta while boosting.
        /// </summary>
        private const int ShieldBoostCost = 500;
        private const float BoostMultiplier = 2.5f;
        private const float StrafeMultiplier = 0.25f;

        private LocalPlayer mPlayer;
        private int mActiveWeapon;

#region Properties


        public LocalPlayer Player
        {
            get { return mPlayer; }
        }

        public new SpaceShip Target
        {
            get { return (SpaceShip)base.Target; }
        }

        /// <summary>
        /// Stored in the player's NaturalDeceleration flag. ToggleFlightMode sets ship friction to
        /// 0 when the flag is true and to 0.99 when it is false.
        /// </summary>
        private bool mFlightMode
        {
            get { return mPlayer.Player.NaturalDeceleration; }
            set { mPlayer.Player.NaturalDeceleration = value; }
        }

		public int ActiveWeapon
		{
			get { return mActiveWeapon; }
		}

#endregion

        public PlayerController(SpaceShip ship, LocalPlayer player)
            : base(ship, player.Player.Level)
        {
            mPlayer = player;
            TickMax = 0f;
            mActiveWeapon = 0;
            mFlightMode = false;

            player.GetPlayerShip().Friction = 0.99f;

            ship.RenderShadows = false;
            ShadowEngine.ShadowSize size = ShadowEngine.ShadowSize.Size256;

            foreach (Vector2 light_point in ship.Template.LightPoints)
            {
                Light lt = new Light(ship, Light.Shape.Quarter,
                                            new Vector2(Configuration.DefaultViewport.Width * 0.5f),
                                            size);

                // 2.3561945f = 135 Degrees
                lt.Rotation = 2.3561945f;

                // The offset is the light point negated and rotated by the same 135 degrees. For
                // example, a point at (10, 0) gives about (7.07, -7.07).
                lt.Offset = Vector2.Transform(new Vector2(-light_point.X, -light_point.Y),
                                            Matrix.CreateRotationZ(2.3561945f));

                lt.SetColour(ship.Template.LightColour);

                lt.CastDynamicShadows = true;
                ship.AttachComponent(lt);
            }
        }

        protected override void Initialise()
        {
            base.Initialise();
            TickMax = 0f;

            LoadDefaultControls();
        }

        protected override void Update(float delta)
        {
            switch (mPlayer.State)
            {
                case LocalPlayer.PlayerState.InSpace:
                    Vector2 direction = Vector2.Zero,
                            strafe = Vector2.Zero;
                    float speed = 0f,
                        cam_change = 0f;

                    int weapon_cycle = 0;
                    bool boost = false, fire = false, flight_mode_toggle = false;

                    CheckControls(out direction, out speed, out strafe, out boost, out weapon_cycle, out fire, out flight_mode_toggle, out cam_change);

                    Engine engine = Target.GetEquipment<Engine>();
                    Shield shield = Target.GetEquipment<Shield>();

                    // Boost needs a shield, forward speed and enough shield health to pay 500
                    // times delta. At delta 0.016 that costs 8 health and gives 2.5 times the
                    // engine output.
                    if (boost && shield != null && speed > 0f && shield.Health >= (float)PlayerController.ShieldBoostCost * delta)
                    {
                        shield.Damage((float)PlayerController.ShieldBoostCost * delta, DamageType.Environment);

                        Target.Power = engine.EngineOutput * PlayerController.BoostMultiplier;
                    }
                    else
                    {
                        Target.Power = engine.EngineOutput;
                    }

                    Target.Move(direction, speed);

                    // Strafe force is a quarter of current power, so boosting also strengthens
                    // strafing.
                    Target.ApplyForce(strafe * Target.Power * PlayerController.StrafeMultiplier);

                    if (weapon_cycle != 0)
                    {
                        mActiveWeapon += weapon_cycle;
                        // Wraps the index: moving past the last weapon goes to 0, and moving below
                        // 0 goes to the last weapon. With 3 weapons, index 2 plus 1 gives 0.
                        mActiveWeapon = mActiveWeapon >= 0 ? (mActiveWeapon >= Target.GetWeapons().Length ? 0 : mActiveWeapon) : (mActiveWeapon = Target.GetWeapons().Length - 1);
                    }

                    if (fire)
                        Target.Fire();

                    if (flight_mode_toggle)
                        ToggleFlightMode();

                    Camera cam = GetCamera();

                    if (cam != null)
                        cam.SetZoom(cam.Zoom - cam_change * PlayerController.ZoomIncrement * delta);

                    int piloting = Player.Player.GetTalent("Piloting");

                    if(piloting > 0)
                        Target.Rotation = Tools.LerpAngle(Target.Rotation, Target.TargetRotation, (Target.Power / Target.Mass) * delta * (piloting * ItemData.TalentPercentage));

                    // Adds delta/360 each frame, so 360 units of delta raise the rank by one.
                    engine.TemplateData.SpecialisationRank += delta / (3600f / 10f);
                    
                    int pirate_count = 0;
                    // Compares squared distances, which avoids a square root. The player's own
                    // ship shares its faction and is never counted.
                    float sq_range = mPlayer.GetSoundRange() * mPlayer.GetSoundRange();
                    foreach (SpaceShip p in ComponentOwner.FindObjectByType(typeof(SpaceShip)))
                    {
                        if (Target.FindDistanceSquared(p) < sq_range && Target.Faction != p.Faction)
                            pirate_count++;
                    }

                    SoundManager.SetPiratesVisible(pirate_count);

                    break;
                case LocalPlayer.PlayerState.InMenu:
                    // Passes the current velocity as the direction with a zero multiplier, so the
                    // target heading follows the direction of travel.
                    Target.Move(Target.Velocity, 0f);
                    break;
                case LocalPlayer.PlayerState.Loading:
                case LocalPlayer.PlayerState.Docked:
                case LocalPlayer.PlayerState.Ended:
                    throw new NotSupportedException(mPlayer.State.ToString() + " state not supported!");
            }
        }

        protected abstract void LoadDefaultControls();
        
        protected abstract void CheckControls(out Vector2 direction, out float speed, out Vector2 strafe, out bool boost,
                                    out int weaponCycle, out bool fire, out bool flightModeToggle, out float cameraChange);

        /// <summary>
        /// Left empty, so damage to the player's ship triggers no reaction from the controller.
        /// </summary>
        public override void DamagedBy(Pawn sender)
        {
            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Flips the mode, sets friction to match, and shows "Decelerators Disengaged" in red or
        /// "Engaged" in green on the HUD if one exists.
        /// </summary>
        private void ToggleFlightMode()
        {
            mFlightMode = !mFlightMode;

            if (mFlightMode)
                Target.Friction = 0f;
            else
                Target.Friction = 0.99f;

            HUD hud = mPlayer.GetHUD();

            if (hud != null)
                hud.AddBigMessage("Decelerators " + (mFlightMode ? "Disengaged" : "Engaged"),
                    mPlayer.GetPlayerShip(), 
                    mFlightMode ? DrawManager.SpaceSalvagerRed : Color.Green);
        }

        public abstract bool ActivateInteractable();
    }
}
