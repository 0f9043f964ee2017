/*
 * Drives an enemy fighter through four competing behaviours, attacking, fleeing, idling and
 * returning, which the fuzzy state machine it extends scores on each update. Target is the ship
 * this controller flies, and mTracking is the ship it is after, which is the weakest ship it has
 * seen or been damaged by. Each calculator turns distance, angles or health into an activation.
 * The winning state steers through Move, and the helpers below choose heading, thrust and when to
 * fire.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.GameObjects.Controllers;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Effects.LightAndShadows;
using System.Diagnostics.Contracts;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Ships.Controllers.AIControllers
{
    public class AIFighter : AIController_FuSM<AIFighter.AIState>
    {

        public enum AIState
        {
            Idle,
            Flee,
            Returning,
            Attack,
        }

        /// <summary>
        /// Thrust multiplier for idle drifting, an eighth of full power.
        /// </summary>
        private const float Tolerance = 0.125f;

        private SpaceShip mTracking;

        private SpaceShip Target
        {
            get { return base.Target as SpaceShip; }
        }
        private SpaceSalvagerBeta.Components.Space.Space ComponentOwner
        {
            get { return base.ComponentOwner as SpaceSalvagerBeta.Components.Space.Space; }
            set { base.ComponentOwner = value; }
        }

        public AIFighter(SpaceShip target, int level) :
            base(target, level, new Type[] { typeof(SpaceShip) })
        {
            // Three times the default viewport diagonal; a 1280 by 720 viewport gives about 4406
            // units.
            ViewRange = new Vector2(Managers.Configuration.DefaultViewport.Width, Managers.Configuration.DefaultViewport.Height).Length() * 3;
            target.Friction = 0.99f;
            target.RenderShadows = false;

            ShadowEngine.ShadowSize shadow = ShadowEngine.ShadowSize.Size64;

            foreach (Vector2 point in target.Template.LightPoints)
            {
                var light = new Light(target, Light.Shape.Quarter, new Vector2(Managers.Configuration.DefaultViewport.Width * 0.5f), shadow);
                light.Rotation = (float)(Math.PI * 0.75);
                // Each light point is negated, then rotated by the same 135 degrees as the light:
                // point (10,0) becomes (-10,0), then about (7.07,-7.07).
                light.Offset = Vector2.Transform(new Vector2(-point.X, -point.Y),
                                    Matrix.CreateRotationZ((float)(Math.PI * 0.75)));
                light.SetColour(target.Template.LightColour);
                light.CastDynamicShadows = true;
                target.AttachComponent(light);
            }
        }

        protected override void Initialise()
        {
            base.Initialise();

            AddStateEvent(AIState.Attack, AttackState, AttackCalculator);
            AddStateEvent(AIState.Flee, FleeState, FleeCalculator);
            AddStateEvent(AIState.Idle, IdleState, IdleCalculator);
            AddStateEvent(AIState.Returning, ReturningState, ReturningCalculate);
        }

        protected override void PlayerSeen(Pawn player)
        {
            SpaceShip ship = player as SpaceShip;

            if (mTracking != null)
            {
                Vector3 health = ship.GetHealth();
                // The weakest wins: a ship with health (0.3,0.4), squared length 0.25, replaces
                // one at (0.6,0.8), squared length 1.
                if (health.LengthSquared() < mTracking.GetHealth().LengthSquared())
                    mTracking = ship;
            }
            else
                mTracking = ship;
        }

        public override void DamagedBy(Pawn sender)
        {
            // Being hit counts as seeing the attacker, under the same weakest-wins rule.
            PlayerSeen(sender);
        }

        protected virtual float AttackCalculator(float delta)
        {
            if (mTracking == null || !ComponentOwner.ContainsObject(mTracking))
                return 0;
            // Difference between the tracked ship's rotation and the bearing to it, not wrapped. A
            // difference of 0 scores 1, and pi/2 scores 1 - tan(pi/4) = 0; beyond that, the score
            // falls steeply negative.
            float angle = mTracking.Rotation - Utilities.Tools.Vector2ToRadians(mTracking.Position - Target.Position);
            angle = angle < 0 ? -angle : angle;
            return (float)(1 - Math.Tan(angle * 0.5f));
        }

        protected virtual void AttackState(float delta)
        {
            // Closes on the tracked ship, then compares two aim angles relative to the current
            // rotation: the lead angle from GetFiringSolution and the direct bearing.
            Target.Move(Utilities.Tools.RadiansToVector2(GetAccelerationDirection(mTracking.Position)),
                GetAccelerationMultiplier());

            float firing_solution = GetFiringSolution();
            float solution = Utilities.Tools.Vector2ToRadians(mTracking.Position - Target.Position);
            solution -= Target.Rotation;
            solution = solution < 0 ? -solution : solution;

            if (float.IsNaN(firing_solution))
                firing_solution = float.MaxValue;
            else
            {
                firing_solution -= Target.Rotation;
                firing_solution = firing_solution < 0 ? -firing_solution : firing_solution;
            }
            float success = firing_solution < solution ? firing_solution : solution;

            // Fires when either aim is within 45 degrees, and only if a ray along the current
            // rotation, up to the target's distance, hits no pawn or hits the target itself.
            if (success < (float)Math.PI * 0.25f)
            {
                Vector2 unused;
                Pawn raytrace = Target.PerformRayTrace(typeof(Pawn), Target.Rotation, Vector2.Distance(Target.Position, mTracking.Position), out unused) as Pawn;

                if (raytrace == null || raytrace == mTracking)
                    Target.Fire();
            }
        }

        protected virtual float FleeCalculator(float delta)
        {
            if (mTracking == null || !ComponentOwner.ContainsObject(mTracking))
                return 0;

            // Angle between the tracked ship's facing and the direction from it to this fighter:
            // 0, pointing straight at the fighter, scores 1, and pi scores 0.
            float angle = Utilities.Tools.Vector2ToRadians(mTracking.GetFacingDirection()) - 
                Utilities.Tools.Vector2ToRadians(Target.Position - mTracking.Position);
            angle = angle < 0 ? -angle : angle;

            float value = (1 - angle / (float)Math.PI);
            float health = Target.GetHealth().LengthSquared();
            // Low health also drives fleeing: a squared health length of 0.36 gives 0.64, and the
            // larger of the two scores wins.
            float mod = 1 - health / 1;

            return value > mod ? value : mod;
        }

        protected virtual void FleeState(float delta)
        {
            Target.Move(Target.Position - mTracking.Position, 1);
        }

        protected virtual float IdleCalculator(float delta)
        {
            // With no reachable target, idling scores 1 outright.
            if (mTracking == null || !ComponentOwner.ContainsObject(mTracking) || Target.FindDistanceSquared(mTracking) > ViewRangeSq)
                return 1;
            
            float dist = Target.FindDistanceSquared(mTracking);
            dist = MathHelper.Clamp(dist / ViewRangeSq, 0, 1);
            // Grows with distance: at half the view range, d²/R² is 0.25 and tan(pi/8) is about
            // 0.41; at about 71 percent of the range, the ratio is 0.5 and the score is 1.
            return (float)Math.Tan(dist * ((float)Math.PI * 0.5f));
        }

        protected virtual void IdleState(float delta)
        {
            Target.Move(Utilities.Tools.RadiansToVector2(Target.TargetRotation), Tolerance);
        }

        protected virtual float ReturningCalculate(float delta)
        {
            // Zero inside the inner sphere and 1 outside the outer one. Between them, the score is
            // (d² - inner²) / (outer - inner)²: with radii 100 and 200, a point at 120 scores 4400
            // / 10000 = 0.44.
            var space_outer = ComponentOwner.OuterSphere;

            if (space_outer.Contains(new Vector3(Target.Position, 0)) == ContainmentType.Disjoint)
                return 1;

            if (ComponentOwner.InnerSphere.Contains(new Vector3(Target.Position, 0)) == ContainmentType.Disjoint)
            {
                float radius = ComponentOwner.OuterSphere.Radius - ComponentOwner.InnerSphere.Radius;
                float release_at = Vector2.DistanceSquared(Target.Position, new Vector2(ComponentOwner.OuterSphere.Center.X, ComponentOwner.OuterSphere.Center.Y));
                release_at -= (float)Math.Pow(ComponentOwner.InnerSphere.Radius, 2);

                return (release_at / (radius * radius));
            }

            return 0;
        }

        protected virtual void ReturningState(float delta)
        {
            // Steers toward the world origin, Vector2.Zero, at full thrust.
            Target.Move(Utilities.Tools.RadiansToVector2(
                GetAccelerationDirection(Vector2.Zero)), 1);
        }

        private float GetAccelerationDirection(Vector2 position)
        {
            // If the ship is still or faces within 45 degrees of its velocity, it points straight
            // at the goal; otherwise, it uses Tools.AngleBetweenTwoVector2s of velocity and the
            // wanted direction.
            Vector2 direction = position - Target.Position;

            float angle = Target.Rotation - Utilities.Tools.Vector2ToRadians(Target.Velocity);
            float desired_result = (float)(Math.PI * 0.25);

            if (Target.Velocity.LengthSquared() <= 0 ||
                (angle < desired_result && angle > -desired_result))
                return Utilities.Tools.Vector2ToRadians(direction);

            return Utilities.Tools.AngleBetweenTwoVector2s(
                                        Target.Velocity, direction);
        }

        private float GetAccelerationMultiplier()
        {
            // Cuts thrust only while facing within 45 degrees of the velocity and moving faster
            // than Power / Mass * 100; for example, Power 50 and Mass 10 cap the speed at 500.
            if (Target.Velocity == Vector2.Zero)
                return 1;

            float angle = Target.Rotation - Utilities.Tools.Vector2ToRadians(Target.Velocity);
            float desired_result = (float)(Math.PI * 0.25);

            if (angle < desired_result && angle > -desired_result)
            {
                if (Target.Velocity.Length() > Target.Power / Target.Mass * 100)
                    return 0;
                return 1;
            }

            return 1;
        }

        private bool WithinTolerance(float compare_with, float compare_to)
        {
            // True when compare_to minus compare_with lies strictly between -pi/4 and pi/4; the
            // angles are not wrapped.
            float comparison = compare_to - compare_with;

            float desired_result = (float)(Math.PI * 0.25);
            return (comparison < desired_result && comparison > -desired_result);
        }

        private float GetFiringSolution()
        {
            // Averages the speed of enabled, ready weapons other than lasers for the lead angle;
            // speeds of 400 and 600 give 500. Returns NaN when none qualify.
            Modules.Weapons.Weapon[] weapons = Target.GetWeapons();
            float speed = 0;
            int wep_count = 0;
            foreach (Modules.Weapons.Weapon weapon in weapons)
                if (weapon.Enabled && !(weapon is Modules.Weapons.Laser) && weapon.CanFire())
                {
                    speed += weapon.Speed;
                    wep_count++;
                }

            if (wep_count > 0)
                return Target.FindAttackAngle(mTracking, speed / wep_count);

            return float.NaN;
        }
    }
}
