/*
 * Base class for ship weapons. A refire timer counts down by delta each update, and a weapon can
 * fire once it reaches zero or below. Fire restarts the timer from the fire rate, then calls the
 * subclass's Firing hook, builds the shot with GetShot, adds it to the space and plays the sound.
 * Subclasses supply the shot, the firing side effects and the status text and fraction.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;

using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Shots;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;

namespace SpaceSalvagerBeta.Objects.Ships.Modules.Weapons
{
    public abstract class Weapon : Equipment
    {
        private string mSoundEffect;
        private float mSpeed;
        private float mRefireTimer;

        public float Speed { get { return mSpeed; } }

        protected float RefireTimer { get { return mRefireTimer; } set { mRefireTimer = value; } }

        public Weapon(float speed, WeaponData template, string sound) : base(template)
        {
            mSpeed = speed;
            mRefireTimer = 0.0f;
            mSoundEffect = sound;
        }

        protected override void Update(float delta)
        {
            // The timer keeps falling below zero while idle. CanFire only checks that it is at or
            // below zero.
            mRefireTimer -= delta;
        }

        public float GetROF()
        {
            // player stays null unless a PlayerController owns the ship, so the template computes
            // the rate without player data.
            PlayerData player = null;

            if (Owner.GetController() is PlayerController)
                player = ((PlayerController)Owner.GetController()).Player.Player;

            return ((WeaponData)TemplateData).GetROF(player);
        }

        /*
         * The function to call when firing this weapon.
         */
        public bool Fire()
        {
            if (CanFire())
            {
                // The timer is set before Firing so a subclass can override it, as PlasmaCannon
                // does on overheat.
                mRefireTimer = GetROF();

                Firing();

                GameObject shot = GetShot();

                // If GetShot returns an object the space already holds, it is not added a second
                // time.
                if (!ComponentOwner.ContainsObject(shot))
                    ComponentOwner.AddGameObject(shot);

                if (!String.IsNullOrEmpty(mSoundEffect))
                    Owner.ComponentOwner.PlaySoundEffect(mSoundEffect, Owner);
                    
                return true;
            }
            return false;
        }

        public bool CanFire()
        {
            return mRefireTimer <= 0;
        }

        public abstract float GetPercentageState();
        public abstract string GetState();
        protected abstract void Firing();

        protected abstract GameObject GetShot();
    }
}
