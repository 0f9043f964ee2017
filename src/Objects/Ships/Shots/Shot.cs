/*
 * A projectile that spawns ahead of its firing ship, flies at the ship's velocity plus its muzzle
 * speed, fades over its last second and is destroyed after two seconds of life. When it touches
 * anything other than its owner, it damages that pawn, plays an impact sound, attaches explosion
 * and smoke emitters at the hit point and destroys itself. A hit that takes the target's last
 * health value to zero or below raises the weapon's specialisation rank. For multiplayer it sends
 * damage, owner id, weapon name and scale on creation, and its elapsed life on update; receiving
 * the weapon name rebuilds its sprite and collision.
 */
using System;
using Microsoft.Xna.Framework;
using Lidgren.Network;
using Lidgren.Network.Xna;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Effects.Particles;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.Ships.Shots
{
    public class Shot : PhysicsObject
    {
        const float MaxLifeSpan = 2f;
        const float MaxFadeTime = 1f;
        float mCurrentLife;

        WeaponData mWeapon;
        DamageType mDamageType;
        float mDamage;
        SpaceShip mShipOwner;

        public SpaceShip ShipOwner
        {
            get { return mShipOwner; }
        }

        /// <summary>
        /// The base position is already one ship radius ahead of the ship's centre along its
        /// facing.
        /// </summary>
        public Shot(float speed, WeaponData weapon, SpaceShip ship, RenderObject render)
            : base(speed, 1f, ship.Position + ship.GetFacingDirection() * ship.CollisionComponent.CircularRadius, ship.ComponentOwner)
        {
            mCurrentLife = 0f;
            mWeapon = weapon;
            mDamageType = weapon.DamageType;
            mShipOwner = ship;
            TickMax = 0f;
            RenderComponent = render;
            Friction = 0f;
            Velocity = ship.Velocity + ship.GetFacingDirection() * speed;
            // The shot spins one extra full turn (2π) on top of the ship's own spin.
            AngularVelocity = (float)Math.PI * 2f + ship.AngularVelocity;

            // Damage is worked out for the controlling player when the ship has a
            // PlayerController, and with null otherwise.
            PlayerController lCont = ship.GetController() as PlayerController;
            mDamage = weapon.GetDamage(lCont != null ? lCont.Player.Player : null);

            CollisionComponent = new PolygonCollision(this);
            CollisionComponent.AddTypeToCollideWith(typeof(Pawn));

            // This runs after the collision polygon exists so the shot's own radius is known. For
            // example, with a ship radius of 20 and a shot radius of 5, the centre ends up 25
            // units ahead of the ship.
            Position += ship.GetFacingDirection() * CollisionComponent.CircularRadius;
        }

        public Shot(Level owner, NetIncomingMessage msg)
            : base(owner, msg)
        {
        }

        protected override void Update(float delta)
        {
            base.Update(delta);
            mCurrentLife += delta;
            // Life runs from 0 to MaxLifeSpan, and the fade covers only the final MaxFadeTime. For
            // example, at 1.5 s the fade is (2 - 1.5) / 1 = 0.5, reaching 0 at 2 s.
            if (mCurrentLife > MaxLifeSpan)
            {
                Destroy();
            }
            else if (MaxLifeSpan - mCurrentLife <= MaxFadeTime)
            {
                RenderComponent.Fade = (MaxLifeSpan - mCurrentLife) / MaxFadeTime;
            }
        }

        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            // The firing ship can never be hit by its own shot.
            if (other != mShipOwner)
            {
                Pawn pOther = other as Pawn;
                // The last argument is true only when the target is not a SpaceShip.
                pOther.Damage(mDamage, mDamageType, location, mShipOwner, (!(pOther is SpaceShip)) );

                // Play Impact sound...
                ComponentOwner.PlaySoundEffect("impact_armour_small", this);
                #region Particle Effects
                if (ComponentOwner.ContainsObject(pOther))
                {                  
                    Vector2 lLocation1 = (location - pOther.Position);
                    // The hit offset is rotated back by both the render rotation and the body
                    // rotation, which gives the point in the target's unrotated frame.
                    lLocation1 = Vector2.Transform(lLocation1, Matrix.CreateRotationZ(-pOther.RenderComponent.Rotation - pOther.Rotation));
                    Rectangle lSource = pOther.GetExplosionSprite().Source;
                    Texture2D lTexture = pOther.GetExplosionSprite().Texture;
                    // The scale is the shot's box perimeter over the explosion sprite's, halved.
                    // For example, an 8x8 box against a 64x64 source gives 16 / 128 * 0.5 =
                    // 0.0625.
                    float lSize = (float)(GetBoundingBox().Width + GetBoundingBox().Height) / (float)(lSource.Width + lSource.Height) * 0.5f;

                    ExplosionEngine lParticleExplosion = new ExplosionEngine(0.1f, pOther, lLocation1, lSize, Color.DarkGray, lTexture);
                    lParticleExplosion.SourceRectangle = lSource;

                    ComponentOwner.AddGameObject(lParticleExplosion);

                    ExplosionSmokeEngine lSmokeParticles = new ExplosionSmokeEngine(0.001f, pOther, lLocation1, 0.125f, Color.DarkGray);

                    ComponentOwner.AddGameObject(lSmokeParticles);
                    float lAngle = Tools.Vector2ToRadians(location - pOther.Position);
                    // Both emitters spray in a 90° cone centred on the direction from the target's
                    // centre to the impact point.
                    lParticleExplosion.MinAngle = lSmokeParticles.MinAngle = lAngle - (float)Math.PI * 0.25f;
                    lParticleExplosion.MaxAngle = lSmokeParticles.MaxAngle = lAngle + (float)Math.PI * 0.25f;
                    lParticleExplosion.MaxParticles = 64;
                    lSmokeParticles.MaxParticles = 32;
                    lSmokeParticles.MaxLife = lParticleExplosion.MaxLife = 1f;
                    lSmokeParticles.MinLife = lParticleExplosion.MinLife = 0.25f;
                    lSmokeParticles.MaxVelocity = 100;
                    lParticleExplosion.MaxVelocity = 300;

                    SpaceShip lPawn = pOther as SpaceShip;
                    // The extra white burst appears only when the target's first health percentage
                    // is at or below zero after this hit.
                    if (lPawn != null && lPawn.GetHealthPercentages()[0] <= 0f)
                    {
                        
                        ExplosionEngine lElectricExplosion = new ExplosionEngine(0.001f, pOther, lLocation1, lSize, Color.White);
                        ComponentOwner.AddGameObject(lElectricExplosion);
                        lElectricExplosion.MinAngle = lAngle - (float)Math.PI * 0.25f;
                        lElectricExplosion.MaxAngle = lAngle + (float)Math.PI * 0.25f;
                        lElectricExplosion.MaxParticles = 64;
                        lElectricExplosion.MaxVelocity = 100;
                    }
                }
                #endregion

                if (mWeapon != null)
                {
                    float[] lHealth = pOther.GetHealthPercentages();
                    // Health is read after Damage above, so this counts only hits that emptied the
                    // last health value.
                    if (lHealth[lHealth.Length - 1] <= 0f)
                    {
                        mWeapon.SpecialisationRank += 1f;
                    }
                }
                // A shot is destroyed on its first valid hit.
                Destroy();
            }
        }

        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            base.GetUpdateNetworkData(msg);
            // Each value follows a string tag so the matching Take method can dispatch by name.
            msg.Write("LIFE");
            msg.Write(mCurrentLife);
        }

        protected override void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            base.GetCreationNetworkData(msg);
            msg.Write("DAMAGE_TYPE");
            msg.Write((int)mDamageType);
            msg.Write("DAMAGE_AMOUNT");
            msg.Write(mDamage);
            msg.Write("OWNED_ID");
            // The owner is sent as its tracked multiplayer id and read back as an Int64 under
            // OWNED_ID.
            msg.Write(ComponentOwner.Game.MultiplayerEntity.GetTrackedObject(mShipOwner).Value);
            msg.Write("WEAPON");
            msg.Write(mWeapon.Name);
            // The scale has no tag of its own and must stay directly after the weapon name,
            // because the WEAPON case reads it straight away.
            msg.Write(RenderComponent.Scale);
        }

        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "LIFE":
                    mCurrentLife = msg.ReadFloat();
                    break;
                default:
                    base.TakeUpdateNetworkData(name, msg);
                    break;
            }
        }

        protected override void TakeCreationNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "DAMAGE_TYPE":
                    mDamageType = (DamageType)msg.ReadInt32();
                    break;
                case "DAMAGE_AMOUNT":
                    mDamage = msg.ReadFloat();
                    break;
                case "OWNED_ID":
                    mShipOwner = ComponentOwner.Game.MultiplayerEntity.GetTrackedObject(msg.ReadInt64()) as SpaceShip;
                    break;
                case "WEAPON":
                    // The look and the hits the weapon gives its own shots.
                    mWeapon = (WeaponData)DataManager.GetItem(msg.ReadString()).Clone();
                    // Plasma cannon shots get an animated sprite, and every other weapon gets a
                    // static one.
                    RenderComponent = mWeapon is PlasmaCannonData
                        ? new SpriteAnimation(0.125f, mWeapon.SpritePath, this, 0.5f, Vector2.One, Color.White, SpriteEffects.None, 0f)
                        : new Sprite(mWeapon.SpritePath, this, 0.5f);
                    RenderComponent.Scale = msg.ReadVector2();
                    // The collision polygon is built after the render component is replaced, and
                    // it again collides only with pawns.
                    CollisionComponent = new PolygonCollision(this);
                    CollisionComponent.AddTypeToCollideWith(typeof(Pawn));
                    break;
                default:
                    base.TakeCreationNetworkData(name, msg);
                    break;
            }
        }
    }
}
