/*
 * A pickup dropped into space that holds either a raw resource amount or a cloned item. It is
 * pushed out in a given heading when created and slows down under friction. It lives for LifeTime
 * seconds, fades out over FadeTime more, then destroys itself. When a player-controlled ship
 * touches it, the resource or item goes to that player, a HUD message reports it, and the loot is
 * destroyed. Creation and update messages carry its resource and remaining life so remote copies
 * match.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Lidgren.Network;

using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Space;

using SpaceSalvagerBeta.Objects.GameObjects;

using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;


using SpaceSalvagerBeta.Objects.CollisionObjects;

using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Controllers;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;

using SpaceSalvagerBeta.Objects.Menus.Menu_Items;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
    public class Loot : PhysicsObject
    {
        /// <summary>
        /// Seconds of fading after life reaches zero, making the whole lifetime LifeTime + FadeTime
        /// = 13 seconds.
        /// </summary>
        private const float FadeTime = 3.0f;

        private const float LifeTime = 10.0f;
        private const float AnimationTime = 0.5f;

        private ResourceData mResource;

        private float mLifeCurrent;
        private float mLifeMax;


        public new Space ComponentOwner
        {
            get { return (Space)base.ComponentOwner; }
            set { base.ComponentOwner = value; }
        }

        /// <summary>
        /// Loot gets zero power and a mass of 1, so it never drives itself and the launch force
        /// below turns straight into velocity.
        /// </summary>
        public Loot(float direction, string texture, Color colour, ResourceData data, Vector2 position, Space owner)
            : base(0.0f, 1.0f, position, owner)
        {
            mLifeMax = LifeTime;
            mLifeCurrent = mLifeMax;

            // Item drops are looked up by name among the registered items and cloned from that
            // entry, not from data.Item.
            if (data.Item != null)
            {
                // We must do this to re-clone the item in the dictionary instead of with a copy of the item
                // because we gain a seriously weird bug when assembling our recipes where the values for the ingredients
                // are wrong in a very annoying way.

                foreach(ItemData item in DataManager.GetItems(typeof(ItemData)))
                    if (data.Item.Name == item.Name)
                    {
                        mResource = new ResourceData(item.Clone());
                        break;
                    }

            }
            else
                mResource = data;

            Sprite sprite = new Sprite(
                texture,
                this,
                0.5f);
            sprite.SetColour(colour);
            // Scales the sprite so it is drawn at 60 x 60 pixels whatever the texture size.
            sprite.Scale = new Vector2(60) / new Vector2(sprite.Source.Width, sprite.Source.Height);
            RenderComponent = sprite;

            Sprite dashedCircle = new Sprite("dashed_circle", this, 0.5f);
            dashedCircle.SetColour(colour);
            dashedCircle.AttachEffect(new RotatorEffect((float)Math.PI/2.0f, dashedCircle));
            // The circle is sized to the sprite's diagonal plus 4 pixels; for a 60 x 60 sprite
            // that is about 88.9 px, enough to enclose the corners.
            dashedCircle.Scale = new Vector2(new Vector2(sprite.GetBounds().Width, sprite.GetBounds().Height).Length() + 4) / new Vector2(dashedCircle.Source.Width, dashedCircle.Source.Height);
            AttachComponent(dashedCircle);

            // The collision radius is a quarter of the sprite's diagonal, about 21 px for 60 x 60,
            // and only space ships are tested against it.
            float radius = new Vector2(RenderComponent.GetBounds().Width, RenderComponent.GetBounds().Height).Length();
            CollisionComponent = new CircularCollision(this, radius * 0.25f);
            CollisionComponent.AddTypeToCollideWith(typeof(SpaceShip));

            // Launch push of 250 in the given heading; ApplyForce scales it to 25000, and the next
            // Update turns it into velocity at mass 1.
            ApplyForce(Tools.RadiansToVector2(direction) * 250.0f);
        }

        public Loot(Level owner, NetIncomingMessage msg)
            : base(owner, msg) { }

        protected override void Initialise()
        {
            base.Initialise();

            // Set after base.Initialise, which zeroes friction, so the launch drift dies away.
            Friction = 0.9f;
        }

        protected override void Update(float delta)
        {
            base.Update(delta);

            mLifeCurrent -= delta;

            // Once life passes zero the loot fades, and once it is FadeTime past zero it is
            // destroyed. Example: a life of -1.5 gives a fade of (-1.5 + 3) / 3 = 0.5.
            if (mLifeCurrent + FadeTime <= 0.0f)
            {
                // Make sure to call destroy and not Visible = false so that we cause it's cleanup
                Destroy();
                return;
            }
            else if (mLifeCurrent < 0)
            {
                foreach (RenderObject render in this.ForEachComponent<RenderObject>())
                    render.Fade = (mLifeCurrent + FadeTime) / FadeTime;
            }
        }

        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            // Only ships with a PlayerController collect the loot; other touches leave it where it
            // is.
            PlayerController controller = (other as SpaceShip).GetController() as PlayerController;
            if (controller != null)
            {
                SpaceShip ship = other as SpaceShip;

                // The message starts as, for example, "+5" and gets the resource name added below,
                // giving "+5 Iron".
                string text = '+' + mResource.Amount.ToString();
                Color colour = Color.LightGray;

                string resourceName = null;

                switch (mResource.Type)
                {
                    case ResourceType.Aluminium:
                        resourceName = "Aluminium";
                        break;
                    case ResourceType.Iron:
                        resourceName = "Iron";
                        break;
                    case ResourceType.Tungsten:
                        resourceName = "Tungsten";
                        break;
                    case ResourceType.Machinery:
                        resourceName = "Machinery";
                        break;
                    case ResourceType.Electricals:
                        resourceName = "Electricals";
                        break;
                    case ResourceType.Loot:
                        // Item loot has to fit in the ship's cargo; if AddCargo refuses, the
                        // method returns before any message or Destroy, so the loot stays.
                        if (ship.AddCargo(mResource.Item))
                        {
                            text = '+' + mResource.Item.Name;
                            colour = Color.LightBlue;
                        }
                        else
                            return;
                        break;
                }

                // Only raw resource types set a name; item loot has already gone into cargo.
                if(!string.IsNullOrEmpty(resourceName))
                {
                    controller.Player.Player.IncreaseResource(resourceName, mResource.Amount);
                    text += ' ' + resourceName;
                }

                controller.Player.GetHUD().AddSystemMessage(
                    text,
                    this,
                    false,
                    colour);

                this.Destroy();
            }
        }

        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            base.GetUpdateNetworkData(msg);

            // Remaining life is sent with each update so remote copies fade and expire in step.
            msg.Write("CURRENT_LIFE");
            msg.Write(mLifeCurrent);
        }

        /// <summary>
        /// Creation data sends the resource type as an int, then the item name for item loot or the
        /// amount for anything else; TakeCreationNetworkData reads the same layout back.
        /// </summary>
        protected override void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            base.GetCreationNetworkData(msg);

            msg.Write("RESOURCE");
            msg.Write((int)mResource.Type);
            if (mResource.Type == ResourceType.Loot)
                msg.Write(mResource.Item.Name);
            else
                msg.Write(mResource.Amount);

            msg.Write("MAX_LIFE");
            msg.Write(mLifeMax);
        }

        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "CURRENT_LIFE":
                    {
                        mLifeCurrent = msg.ReadFloat();
                        break;
                    }
                default:
                    {
                        base.TakeUpdateNetworkData(name, msg);
                        break;
                    }
            }
        }

        protected override void TakeCreationNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "RESOURCE":
                    {
                        ResourceType type = (ResourceType)msg.ReadInt32();
                        // Item loot is rebuilt by looking its name up in DataManager, so both
                        // sides must have the same item names.
                        if (type != ResourceType.Loot)
                            mResource = new ResourceData(type, msg.ReadInt32());
                        else
                            mResource = new ResourceData(DataManager.GetItem(msg.ReadString()));
                        break;
                    }
                case "MAX_LIFE":
                    {
                        mLifeMax = msg.ReadFloat();
                        break;
                    }
                default:
                    {
                        base.TakeCreationNetworkData(name, msg);
                        break;
                    }
            }
        }
    }
}
