/*
 * A ship Pawn built from ActiveShipData. SetShipData turns the template's equipment list into
 * attached Equipment components and adds the sprite, radiation damage, hull, collision and engine
 * trails. Attaching or detaching equipment keeps the template list, Mass and XP in step, and cargo
 * does the same for Mass. Damage passes through shield, then armour, then hull, each taking what
 * it can. An empty hull destroys the ship and leaves Salvage. Networking sends the template and
 * fitting names at creation and the three health values on update, each tagged by a string the
 * reader must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Lidgren.Network;


using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Utilities;

using SpaceSalvagerBeta.Objects.Ships.Modules;
using SpaceSalvagerBeta.Objects.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;

using SpaceSalvagerBeta.Objects.Ships.Components;

using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers;
using SpaceSalvagerBeta.Objects.Ships.Shots;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Effects.Particles;

using SpaceSalvagerBeta.Objects.ResourceObjects;

using SpaceSalvagerBeta.Components.Space;

namespace SpaceSalvagerBeta.Objects.Ships.Ships
{
    /*
     * The class that encapsulates an individual ship object in the gameworld.
     * Derived from the Pawn object.
     */
    public class SpaceShip : Pawn
    {
        /// <summary>
        /// The network constructor leaves this unset until a "SHIP_NAME" entry arrives.
        /// </summary>
        private ActiveShipData mTemplate;

        /// <summary>
        /// The data used in the construction of this Space Ship.
        /// </summary>
        public ActiveShipData Template { get { return mTemplate; } }

        /// <summary>
        /// These casts throw if the base holds a different type.
        /// </summary>
        public Sprite RenderComponent
        {
            get { return (Sprite)base.RenderComponent; }
            set { base.RenderComponent = value; }
        }

        public Space ComponentOwner
        {
            get { return (Space)base.ComponentOwner; }
            set { base.ComponentOwner = value; }
        }

        /// <summary>
        /// Created on the first audible Move and released once the ship falls silent.
        /// </summary>
        private SoundEffectInstance mEngineSoundEffect;

        /*
         * Space Ships are concerned with shields, weapons and cargo.  Should only really be constructed through here with a world, faction
         * and attached template data.
         */
        public SpaceShip(ActiveShipData data, string faction, Space owner): base(0, data.Mass, Vector2.Zero, owner, faction, 0)
        {
            SetShipData(data);
        }

        // This version is used to take in network ship data.
        public SpaceShip(Space owner, NetIncomingMessage msg): base(owner, msg)
        {

        }

        /*
         * Update space ship logic, firing timers and health logic, as well as statistic regen.
         */
        protected override void Update(float delta)
        {
            base.Update(delta);
        }

        /*
         * Draw health bars and debug information to the screen.
         */
        protected override void Draw(SpriteBatch renderer)
        {
            base.Draw(renderer);
        }

        /// <summary>
        /// Contact damage is taken from the outermost layer still standing. It equals a full
        /// shield, a quarter of the armour, or half the hull. Example: shield down and armour 80
        /// gives 20.
        /// </summary>
        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            base.Touch(other, location, normal);

            Shield shield = GetEquipment<Shield>();
            Armour armour = GetEquipment<Armour>();
            Hull hull = GetEquipment<Hull>();

            if (shield != null && shield.Health > 0)
            {
                Damage(shield.Health, DamageType.Environment, location, this);
            }
            else if (armour != null && armour.Health > 0)
            {
                Damage(armour.Health * 0.25f, DamageType.Environment, location, this);

            }
            else if (hull != null)
            {
                Damage(hull.Health * 0.5f, DamageType.Environment, location, this);
            }
        }

        /// <summary>The settings of the explosion to create when this ship gets destroyed.</summary>
        public override Sprite GetExplosionSprite()
        {
            // The 0.0 timer is passed as the animation's TickMax.
            return new SpriteAnimation(0.0f, "salvage_sheet", this, 0.3f, Vector2.One, Color.White, SpriteEffects.None, 0);
        }

        // Main functions

        /// <summary>
        /// Get the percentages of shield, armour and hull components relative to their maximum on this object.
        /// </summary>
        /// <returns>The three percentages</returns>
        public override float[] GetHealthPercentages()
        {
            // Missing layers stay 0. The order shield, armour, hull matches GetHealthColours and
            // GetHealth.
            float[] results = new float[3];

            Shield shield = GetEquipment<Shield>();
            if (shield != null)
                results[0] = shield.GetHealthPercentage();

            Armour armour = GetEquipment<Armour>();
            if (armour != null)
                results[1] = armour.GetHealthPercentage();

            Hull hull = GetEquipment<Hull>();
            if (hull != null)
                results[2] = hull.GetHealthPercentage();

            return results;
        }

        /// <summary>
        /// Returns the colours of the health bars that will be drawn over the ship.
        /// </summary>
        public override Color[] GetHealthColours()
        {
            // The hull bar uses the colour for HealthData.
            return new Color[] { DataManager.GetItemColour(typeof(ShieldData)), DataManager.GetItemColour(typeof(ArmourData)), DataManager.GetItemColour(typeof(HealthData)) };
        }

        /*
         * Move the Space Ship forward.
         */
        public override void Move(Vector2 direction, float multiplier)
        {
            base.Move(direction, multiplier);

            float volume = ComponentOwner.GetSoundVolume(this);

            if (volume > 0)
            {
                // A new instance starts at zero volume so it can rise smoothly.
                if (mEngineSoundEffect == null)
                {
                    mEngineSoundEffect = SoundManager.GetSoundEffect("engine_medium").CreateInstance();
                    mEngineSoundEffect.IsLooped = true;
                    mEngineSoundEffect.Volume = 0.0f;
                }

                // A sound that is already playing is left alone.
                switch (mEngineSoundEffect.State)
                {
                    case SoundState.Paused:
                        mEngineSoundEffect.Resume();
                        break;
                    case SoundState.Stopped:
                        mEngineSoundEffect.Play();
                        break;
                }

                // The target is half of volume times multiplier, e.g. 0.8 at multiplier 1 gives
                // 0.4. The step depends on the frame's elapsed seconds.
                mEngineSoundEffect.Volume = Tools.LerpAngle(mEngineSoundEffect.Volume, volume * multiplier * 0.5f, (float)Configuration.GameTime.ElapsedGameTime.TotalSeconds * 0.5f);
            }
            else if (mEngineSoundEffect != null)
            {
                // Stopped immediately and dropped, so the next audible Move creates a new
                // instance.
                mEngineSoundEffect.Stop(true);
                mEngineSoundEffect = null;
            }
        }

        /*
         * Attach a weapon or equipment.
         * Return true if successful.
         */
        public bool AttachEquipment(Equipment equipment)
        {
            // count holds attached equipment whose type Tools.CheckTypeIsSubClassOf relates to the
            // new item's type, in either direction.
            int count = 0;

            // Count all the equipment that is already of this type and return false if attached.
            foreach (Equipment current in ForEachComponent<Equipment>())
            {
                // The same instance cannot be attached twice.
                if (current == equipment)
                    return false;

                if (Tools.CheckTypeIsSubClassOf(current.GetType(), equipment.GetType()) || Tools.CheckTypeIsSubClassOf(equipment.GetType(), current.GetType()))
                    count++;
            }

            // If we are trying to attach a weapon.
            if (equipment.TemplateData is WeaponData)
            {
                // Weapons may stack up to MaxWeapons related items, while any other kind allows
                // only one.
                if (count >= mTemplate.MaxWeapons)
                {
                    return false;
                }
            }
            else
            {
                if (count > 0)
                    return false;
            }

            // Equipment without template data attaches but adds no mass and no template entry. XP
            // is recomputed last because it sums the costs of all attached equipment.
            this.AttachComponent(equipment);
            equipment.Owner = this;
            if (equipment.TemplateData != null)
            {
                mTemplate.AddEquipment(equipment.TemplateData);
                Mass += equipment.TemplateData.Mass;
            }
            XP = GetXP();
            return true;
        }

        /// <summary>
        /// Attach equipment using it's data template.
        /// </summary>
        /// <param name="data">The equipment to attach</param>
        /// <returns></returns>
        public bool AttachEquipment(ItemData data)
        {
            return AttachEquipment(data.GetObjectFromData() as Equipment);
        }

        public bool DetachEquipment(Equipment equipment)
        {
            // If the component was not attached, nothing else changes.
            if (DetachComponent(equipment))
            {
                equipment.Owner = null;
                if (equipment.TemplateData != null)
                {
                    mTemplate.RemoveEquipment(equipment.TemplateData);
                    Mass -= equipment.TemplateData.Mass;
                }
                XP = GetXP();
                return true;
            }
            return false;
        }

        public bool DetachEquipment(ItemData data)
        {
            foreach (Equipment equip in ForEachComponent<Equipment>())
            {
                // Only the first item with a matching name is detached.
                if (equip.TemplateData.Name == data.Name)
                    return DetachEquipment(equip);
            }
            return false;
        }

        public bool AddCargo(ItemData cargo)
        {
            // The space check uses cargo Size, the unit CargoUsed sums.
            if (CargoSpaceLeft() >= cargo.Size)
            {
                // Example: capacity 20 with 15 used accepts an item of size 5, since the check is
                // >=.
                mTemplate.AddCargo(cargo);
                Mass += cargo.Mass;
                return true;
            }
            return false;
        }

        public bool RemoveCargo(ItemData cargo)
        {
            // Mass drops only when the template actually held the item.
            if (mTemplate.RemoveCargo(cargo))
            {
                Mass -= cargo.Mass;
                return true;
            }
            return false;
        }

        // Network methods
        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            // The tags, trailing colon included, must match those written in GetUpdateNetworkData.
            switch (name)
            {
                case "SHIELD:":
                    GetEquipment<Shield>().Health = msg.ReadFloat();
                    break;
                case "ARMOUR:":
                    GetEquipment<Armour>().Health = msg.ReadFloat();
                    break;
                case "HULL:":
                    GetEquipment<Hull>().Health = msg.ReadFloat();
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
                case "SHIP_NAME":
                    // Creation data carries the template name, then each fitting by name. The
                    // ship rebuilds them from DataManager on the receiving side.
                    SetShipData(new ActiveShipData(DataManager.GetItem(msg.ReadString()) as TemplateShipData));
                    break;
                case "EQUIPMENT":
                    // Each fitting is cloned before it is attached. It then goes through
                    // AttachEquipment(ItemData), which adds it back to the template.
                    AttachEquipment(DataManager.GetItem(msg.ReadString()).Clone());
                    break;
                default:
                    base.TakeCreationNetworkData(name, msg);
                    break;
            }
        }

        /// <summary>
        /// The template must be set first, because AttachEquipment reads MaxWeapons and records
        /// fittings in it.
        /// </summary>
        private void SetShipData(ActiveShipData data)
        {
            mTemplate = data;
            // Attach equipment.
            foreach (ItemData equip in data.ForEachEquipment())
            {
                // Each item is removed before attaching because AttachEquipment adds its data back
                // to the template. Without this, every fitting would be listed twice.
                data.RemoveEquipment(equip);
                AttachEquipment(equip.GetObjectFromData() as Equipment);
            }
            RenderComponent = new Sprite(data.SpritePath, this, 0.5f, Vector2.One, Color.White, SpriteEffects.None, 0.0f);

            // Create envirnomental damage
            AttachComponent(new RadiationDamage(this));
            // Every ship gets a hull built from its data, subject to the same one-per-type rule as
            // other equipment.
            AttachEquipment(new Hull(data));

            // Create the engine trails at the locations
            CollisionComponent = new PolygonCollision(this);
            CollisionComponent.AddTypeToCollideWith(typeof(SpaceShip));
            CollisionComponent.AddTypeToCollideWith(typeof(Resource));

            foreach (Vector2 engine in data.EnginePoints)
            {
                EngineTrail trail = new EngineTrail(this);
                trail.SetColour(data.EngineColour);
                // X and Y are swapped, so an engine point (a, b) becomes trail offset (b, a).
                trail.Offset = new Vector2(engine.Y, engine.X);
                AttachComponent(trail);
            }
        }

        // Helper Methods

        /*
         * Count how much cargo space is currently used.
         */
        public int CargoUsed()
        {
            int current = 0;

            foreach (ItemData data in mTemplate.ForEachCargo())
            {
                // Cargo is measured by Size, not by item count.
                current += data.Size;
            }

            return current;
        }

        /*
         * Return how much cargo space is left on this Ship.
         */
        public int CargoSpaceLeft()
        {
            // This is the value AddCargo compares with an item's Size.
            return mTemplate.CargoCapacity - CargoUsed();
        }

        /// <summary>
        /// Returns the first component of type T, or default (null for classes) if there is none.
        /// Callers check for null.
        /// </summary>
        public T GetEquipment<T>()
        {
            foreach (T component in ForEachComponent<T>())
            {
                return component;
            }
            return default(T);
        }

        /*
         * Get an array of all the weapon on this space ship.
         */
        public Weapon[] GetWeapons()
        {
            // MaxWeapons is only the starting capacity, and the list grows if more weapons match.
            List<Weapon> weapons = new List<Weapon>(mTemplate.MaxWeapons);

            foreach (GameObject component in ForEachComponent())
            {
                // Only weapons whose template is WeaponData are returned.
                if (component is Weapon && ((Weapon)component).TemplateData is WeaponData)
                {
                    weapons.Add((Weapon)component);
                }
            }

            return weapons.ToArray();
        }

        public ItemData[] GetCargo()
        {
            List<ItemData> cargo = new List<ItemData>();

            foreach (ItemData data in mTemplate.ForEachCargo())
            {
                cargo.Add(data);
            }

            return cargo.ToArray();
        }

        public Vector2 GetFacingDirection()
        {
            return Tools.RadiansToVector2(Rotation);
        }

        public Vector3 GetHealth()
        {
            float[] percentages = GetHealthPercentages();
            // x is the shield, y the armour and z the hull.
            return new Vector3(percentages[0], percentages[1], percentages[2]);
        }

        /// <summary>
        /// XP is the controller level times 10 plus 1% of each fitting's cost, rounded once at the
        /// end. Example: level 3 with costs 1000 and 300 gives 30 + 13 = 43.
        /// </summary>
        private int GetXP()
        {
            int xp = 0;

            // A ship with no controller earns nothing from level.
            if (GetController() != null)
                xp = GetController().Level * 10;

            float costXP = 0;

            foreach (Equipment equip in ForEachComponent<Equipment>())
            {
                if (equip.TemplateData != null)
                    costXP += equip.TemplateData.Cost * 0.01f;
            }

            return xp + (int)Math.Round(costXP);
        }

        // Networking
        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            // Only layers that exist are written, each as a tag followed by its health.
            Shield shield = GetEquipment<Shield>();

            if (shield != null)
            {
                msg.Write("SHIELD:");
                msg.Write(shield.Health);
            }

            Armour armour = GetEquipment<Armour>();

            if (armour != null)
            {
                msg.Write("ARMOUR:");
                msg.Write(armour.Health);
            }

            Hull hull = GetEquipment<Hull>();

            if (hull != null)
            {
                msg.Write("HULL:");
                msg.Write(hull.Health);
            }

            // Base data follows the ship's own entries.
            base.GetUpdateNetworkData(msg);
        }

        protected override void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            // The ship and its fittings come before the XP, which fitting counts again.
            msg.Write("SHIP_NAME");
            msg.Write(mTemplate.Name);
            foreach (Equipment equipment in ForEachComponent<Equipment>())
            {
                // The hull is skipped because the receiver's SetShipData builds its own Hull from
                // the template.
                if (!(equipment is Hull))
                {
                    msg.Write("EQUIPMENT");
                    msg.Write(equipment.TemplateData.Name);
                }
            }

            base.GetCreationNetworkData(msg);
        }

        protected override void Damaged(float damage, DamageType type, Vector2 location, Pawn sender)
        {
            // Each layer's Damage returns the amount that gets past it, and that remainder goes on
            // to the next layer.
            Shield shield = GetEquipment<Shield>();
            Armour armour = GetEquipment<Armour>();
            Hull hull = GetEquipment<Hull>();

            // Damage shields
            if (damage > 0 && shield != null && shield.Health > 0)
                damage = shield.Damage(damage, type);

            // Damage armour
            if (damage > 0 && armour != null && armour.Health > 0)
            {
                damage = armour.Damage(damage, type);
            }

            if (damage > 0 && hull != null)
            {
                damage = hull.Damage(damage, type);
                // The template's CurrentHull is kept in step with the hull component.
                mTemplate.CurrentHull = hull.Health;
                if (hull.Health <= 0)
                {
                    // On destruction, the sound and explosion are added first. The ship is then
                    // destroyed and Salvage made from it is placed at its position.
                    ComponentOwner.PlaySoundEffect("destruction_medium", this);

                    ExplosionEngine exp = new ExplosionEngine(0.01f, this, Vector2.Zero);

                    ComponentOwner.AddGameObject(exp);

                    Destroy();
                    ComponentOwner.AddGameObject(new Salvage(Position, this, ComponentOwner));
                }
            }
        }

        /* Shortcut function to allow firing of weapons, should this Space Ship have any. */
        public void Fire()
        {
            // Every enabled weapon tries to fire. Those still on their refire timer return false
            // without firing.
            foreach (Weapon weapon in ForEachComponent<Weapon>())
            {
                if (weapon.Enabled)
                    weapon.Fire();
            }
        }
    }
}
