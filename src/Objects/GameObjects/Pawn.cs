/*
 * Base for game objects that turn toward a target heading, carry a faction and an XP reward, and
 * are driven by an attached Controller component. Update eases the rotation toward the target
 * heading at a rate set by power over mass, while Move only changes that target and thrusts along
 * the current facing. Damage passes hits to the subclass and notifies the controller. If the pawn
 * has then left its owner's objects, Damage spawns explosion effects, rewards a player attacker
 * and reports a player's own death. Faction, XP and target rotation travel in network messages as
 * tag-and-value pairs, and the Take overrides dispatch on the same tags the Get overrides write.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.GameObjects.Controllers;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Effects.Particles;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;

namespace SpaceSalvagerBeta.Objects.GameObjects
{
    public abstract class Pawn : PhysicsObject
    {
        #region Instance Variables

        private string mFaction;
        private float mTargetRotation;
        /// <summary>
        /// XP given to a player-controlled attacker when this pawn is removed after taking damage.
        /// </summary>
        private int mXP;

        #endregion

        #region Properties

        public string Faction
        {
            get { return mFaction; }
            set { mFaction = value; }
        }

        public float TargetRotation
        {
            get { return mTargetRotation; }
            set { mTargetRotation = value; }
        }

        protected int XP
        {
            get { return mXP; }
            set { mXP = value; }
        }

        #endregion

        public Pawn(float force, float mass, Vector2 position, Level owner, string faction, int xp)
            : base(force, mass, position, owner)
        {
            mXP = xp;
            mFaction = faction;
        }

        // Used for network creation
        public Pawn(Level owner, NetIncomingMessage msg) : base(owner, msg) { }

        protected override void Initialise()
        {
            base.Initialise();

            RenderShadows = true;

            TickMax = 0f;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            // The lerp factor is power over mass times delta, so heavier or weaker ships turn more
            // slowly. For example, power 200, mass 100 and delta 0.016 give a factor of 0.032.
            Rotation = Tools.LerpAngle(Rotation, mTargetRotation, (Power / Mass) * delta);

        }

        public abstract Sprite GetExplosionSprite();

        public override void Move(Vector2 direction, float multiplier)
        {
            // Move sets only the desired heading; thrust goes along the current facing, so the
            // ship turns toward the new direction over following frames. A zero direction has no
            // heading and keeps the one set before.
            if (direction != Vector2.Zero)
                mTargetRotation = Tools.Vector2ToRadians(direction);

            base.Move(Tools.RadiansToVector2(Rotation), multiplier);
        }

        protected abstract void Damaged(float damage, DamageType type, Vector2 location, Pawn sender);

        /// <summary>
        /// Returns the first attached Controller, or null when there is none; SetController leaves
        /// only the controller it is given.
        /// </summary>
        public Controller GetController()
        {
            Controller controller = null;

            foreach (Controller con in this.ForEachComponent<Controller>())
            {
                controller = con;
                break;
            }

            return controller;
        }

        /// <summary>
        /// The tag must match the case label in TakeUpdateNetworkData exactly, colon included,
        /// because the reader dispatches on the tag string.
        /// </summary>
        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            // Target Rotation
            msg.Write("TARGET_ROTATION:");
            msg.Write(mTargetRotation);

            base.GetUpdateNetworkData(msg);
        }

        protected override void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            // Base creation data is written before this class's fields, whereas update data writes
            // this class's tag before the base's. Each tag is followed directly by its value.
            base.GetCreationNetworkData(msg);

            // Faction
            msg.Write("FACTION");
            msg.Write(mFaction);
            // XP
            msg.Write("XP");
            msg.Write(mXP);
        }

        /// <summary>
        /// Removes every attached Controller before adding the new one; passing null leaves the
        /// pawn without a controller.
        /// </summary>
        public void SetController(Controller controller)
        {
            // Detach Existing Controller(s)
            foreach (Controller c in this.ForEachComponent<Controller>())
                DetachComponent(c);

            // Add New Controller
            if(controller != null)
                AttachComponent(controller);
        }

        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                // Target Rotation
                case "TARGET_ROTATION:":
                    mTargetRotation = msg.ReadFloat();
                    break;
                default:
                    base.TakeUpdateNetworkData(name, msg);
                    break;
            }
        }

        protected override void TakeCreationNetworkData(string name, NetIncomingMessage msg)
        {
            // Reads the tags written in GetCreationNetworkData; any other tag goes to the base
            // class.
            switch (name)
            {
                case "FACTION":
                    mFaction = msg.ReadString();
                    break;
                case "XP":
                    mXP = msg.ReadInt32();
                    break;
                default:
                    base.TakeCreationNetworkData(name, msg);
                    break;
            }
        }

        /// <summary>
        /// Damage under 1 shows no message. The format uses thousands separators and no decimals,
        /// so 1234.6 shows as "-1,235 HP".
        /// </summary>
        public void Damage(float damage, DamageType type, Vector2 location, Pawn sender, bool suppress_message)
        {
			// If the attacker is player controlled, its HUD gets the message; otherwise the
			// victim's HUD gets it when this pawn belongs to a player.
			if (!suppress_message && damage >= 1f)
			{
				// Damage Message
				if (sender.GetController() is PlayerController)
				{
					HUD hud = (sender.GetController() as PlayerController).Player.GetHUD();

					if(hud != null)
						hud.AddSystemMessage("-" + damage.ToString("###,###,##0") + " HP", this, true, DrawManager.SpaceSalvagerRed);
				}
				else if (GetController() is PlayerController)
				{
					HUD hud = (GetController() as PlayerController).Player.GetHUD();

					if(hud != null)
						hud.AddSystemMessage("-" + damage.ToString("###,###,##0") + " HP", this, true, DrawManager.SpaceSalvagerRed);
				}
			}

			// The subclass applies the hit here. The check below treats the pawn's absence from
			// ComponentOwner after this call as its destruction.
			Damaged(damage, type, location, sender);

			Controller pawn_controller = GetController();

			if (pawn_controller != null)
				pawn_controller.DamagedBy(sender);

            if (!ComponentOwner.ContainsObject(this))
            {
                // Particles for the debris are cut from the subclass's explosion sprite region and
                // texture.
                Rectangle source = GetExplosionSprite().Source;
                Texture2D texture = GetExplosionSprite().Texture;

                // Smoke
                ExplosionSmokeEngine smoke = new ExplosionSmokeEngine(0.01f, this, Vector2.Zero, 0.5f, Color.DarkGray);
                ComponentOwner.AddGameObject(smoke);

                // Bits
                ExplosionEngine exp = new ExplosionEngine(0.01f, this, Vector2.Zero, texture);
                exp.SourceRectangle = source;
                ComponentOwner.AddGameObject(exp);

                exp.MaxParticles = 512;
                smoke.MaxParticles = 256;

                exp.MaxLife = smoke.MaxLife = 1f;
                exp.MinLife = smoke.MinLife = 0.25f;

                smoke.MaxVelocity = 100f;
                exp.MaxVelocity = 500f;

                // XP
                if (sender.GetController() is PlayerController)
                {
                    PlayerController pc = (sender.GetController() as PlayerController);

                    // Suppressed kills give no XP and no level-up or XP messages, but NotifyOfKill
                    // is still called for missions.
                    if (!suppress_message)
                    {
                        if (pc.Player.Player.IncreaseXP(mXP))
                        {
                            // A killer with no HUD (dead or docked while its shot flies on) gets
                            // the XP without the messages.
                            pc.Player.GetHUD()?.AddBigMessage("Level Up!", this, Color.Gold);
                        }

                        // New XP
                        pc.Player.GetHUD()?.AddSystemMessage('+' + mXP.ToString("###,##0") + " EXP", this, false, Color.Gold);
                    }
                    
                    // MISSION CHECK
                    pc.Player.Player.NotifyOfKill(this, type);
                }

                // A destroyed player-controlled pawn starts the player's death handling.
                if (this.GetController() is PlayerController)
                    (this.GetController() as PlayerController).Player.PlayerDeath();
            }
        }

        /// <summary>
        /// Same as the full overload with messages shown.
        /// </summary>
        public void Damage(float damage, DamageType type, Vector2 location, Pawn sender)
        {
            Damage(damage, type, location, sender, false);
        }

        public abstract float[] GetHealthPercentages();

        public abstract Color[] GetHealthColours();

        /// <summary>
        /// Draws one arc per health bar, from the outermost ring inward, using additive blending.
        /// The previous blend state is restored afterwards.
        /// </summary>
        public void RenderHealth(SpriteBatch renderer, int width, float radius)
        {
            BlendState prev = renderer.GraphicsDevice.BlendState;

            renderer.GraphicsDevice.BlendState = BlendState.Additive;

            float[] bars = GetHealthPercentages();
            Color[] colours = GetHealthColours();

            // Arcs start at pi plus a quarter pi, and a full bar spans pi/2. Only the last bar's
            // span is halved, to pi/4.
            float deg = (float)(Math.PI * 0.25f);
            float start = (float)Math.PI + deg;
            float percentage = (float)Math.PI - (deg * 2f);

            // Example: width 4, radius 20 and two bars give a starting radius of 32. Bar 0 is
            // drawn at radius 32 over up to pi/2, and bar 1 at radius 28 over up to pi/4.
            radius += (width * (bars.Length + 1));

            Rectangle s = Rectangle.Empty;
            Texture2D texture = TextureManager.GetSpriteData("fuzzy_circle", out s, out s);

            // colours must have at least as many entries as bars.
            for (int i = 0; i < bars.Length; i++)
            {
                if (i >= bars.Length - 1)
                    percentage *= 0.5f;

                DrawManager.DrawCircle(renderer, texture, colours[i], width, Position, radius, percentage * bars[i], start, true, s);

                radius -= width;
            }

            renderer.GraphicsDevice.BlendState = prev;
        }
    }
}
