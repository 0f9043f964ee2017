using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Managers;
using Lidgren.Network;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
    /// <summary>
    /// The resource object class which represents floating multi use materials 
    /// in space.
    /// </summary>
    public abstract class Resource : Pawn
    {
        #region Fields

        /// <summary>
        /// Resource counts per metal and hit points. Hit points are kept apart from the metal
        /// totals, so a subclass decides how they relate.
        /// </summary>
        private int mTungsten, mAluminium, mIron, mHP;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the number of tungsten this resource holds.
        /// </summary>
        public int Tungsten
        {
            get { return mTungsten; }
            set { mTungsten = value; }
        }
        /// <summary>
        /// Gets and sets the number of aluminium this resource holds.
        /// </summary>
        public int Aluminium
        {
            get { return mAluminium; }
            set { mAluminium = value; }
        }
        /// <summary>
        /// Gets and sets the number of iron this resource holds.
        /// </summary>
        public int Iron
        {
            get { return mIron; }
            set { mIron = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance. Game type constructor.
        /// </summary>
        /// <param name="health"> The starting health for this instance. Not 
        /// the number of resources. </param>
        /// <param name="position"> The starting position of this instance. </param>
        /// <param name="owner"> The owner of this instance. </param>
        public Resource(int health, Vector2 position, Space owner) :
            base(0f, 0f, position, owner, string.Empty, 50)
        {
            // Mass is derived from the metal counts held at this moment, so it reflects whatever
            // values the fields have when the constructor runs.
            mHP = health;
            Mass = CalculateMass();
        }

        /// <summary>
        /// Constructs a new instance. Multiplayer client constructor.
        /// </summary>
        /// <param name="owner"> The owner of this instance. </param>
        /// <param name="msg"> Message from server. </param>
        public Resource(Level owner, NetIncomingMessage msg) :
            base(owner, msg)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();
            // RenderComponent is assigned before InitialiseLoot because subclasses such as
            // Asteroid set its Scale there.
            RenderComponent = new SpriteAnimation(1 / 30f, GetTexture(), this, 0.5f, Vector2.One, Color.White, SpriteEffects.None, 0f);
            // NextDouble is in [0, 1), so the spin is in [-pi/240, pi/240). For example, 0.75 -
            // 0.5 = 0.25, and 0.25 * pi/120 ≈ 0.0065.
            AngularVelocity = (float)(Configuration.Random.NextDouble() - 0.5) *
                ((float)Math.PI / 120f);
            CollisionComponent = SpawnCollision();
            // The subclass fills the three metal counts. Any totals it derives from them are set
            // here too.
            InitialiseLoot(out mTungsten, out mAluminium, out mIron);
            Friction = 0f;
        }
        /// <summary>
        /// The implementable method for the resource after damaged has been called.
        /// </summary>
        /// <param name="damage"> Magnitude of damage dealt to this resource. </param>
        /// <param name="type">
        /// The type of damage the resource is recovering from.
        /// </param>
        /// <param name="location"> The location the hit occured.</param>
        /// <param name="sender"> The subsequent sender of the damage call. </param>
        protected override void Damaged(float damage, DamageType type, Vector2 location, Pawn sender)
        {
            // Damage from anything not driven by a PlayerController is ignored, so only players
            // can harvest.
            PlayerController pc = sender.GetController() as PlayerController;
            // Only the client who shot this morsel can harvest the loot
            if (pc != null)
            {
                // Only physical bullet resources can harvest this. Lasers are just good to see them.
                if (type != DamageType.Laser)
                {
                    // Math.Round rounds halves to even, so 2.5 damage removes 2 points and 3.5
                    // removes 4.
                    SetHealth(mHP - (int)Math.Round(damage));
                    // OnTouch runs after the health change, so a subclass can overwrite the health
                    // just set.
                    OnTouch(pc);
                    // Play sound regardless
                    if (mHP <= 0)
                        ComponentOwner.PlaySoundEffect("destruction_large", this);
                }
            }
        }
        /// <summary>
        /// Callback method when the target of a controller set to this instance.
        /// </summary>
        /// <param name="renderer"> The spritebatch to draw onto. </param>
        /// <param name="colour"> The colour to render, foe drawing, the target. </param>
        /// <param name="rotation"> The orientation direction of the targeter. </param>
        protected override void DrawTarget(
            SpriteBatch renderer, 
            Color colour, 
            float rotation)
        {
            base.DrawTarget(renderer, colour, rotation);
            // Draw health bar underneath object
            float width = ((Sprite)RenderComponent).Source.Width / 3f * 2f;
            // Draw below the resource object
            Vector2 pos = Position + new Vector2(width * 0.5f, ((Sprite)RenderComponent).Source.Height * RenderComponent.Scale.Y);
            Texture2D blank = TextureManager.GetSpriteData("Blank", out _, out _);
            // Height is 0.3% of the viewport height
            int height = (int)Math.Round(Configuration.DefaultViewport.Height * 0.003f);
            // The bar's X scale is the remaining fraction times the width. For example, 150 of 300
            // left with a width of 60 draws 30 pixels before RenderComponent.Scale is applied.
            renderer.Draw(blank, pos, null, colour, 0f, Vector2.Zero,
                new Vector2((float)GetHealthMinMax().X / GetHealthMinMax().Y * width / blank.Width,
                    (float)height / blank.Height) * RenderComponent.Scale, SpriteEffects.None, 1f);
        }
        
        /// <summary>
        /// Defines a callback method for when the health of this instance is desired.
        /// </summary>
        /// <returns> Array containing values between 0 and 1 inclusive. </returns>
        public override float[] GetHealthPercentages()
        {
            // This returns a single entry, the current/maximum ratio from GetHealthMinMax.
            return new float[1] { (float)GetHealthMinMax().X / GetHealthMinMax().Y };
        }
        /// <summary>
        /// Each value is written after a string label. The receiving side switches on the label
        /// text, so the labels and the write order must match the reader.
        /// </summary>
        protected override void GetUpdateNetworkData(NetOutgoingMessage msg)
        {
            base.GetUpdateNetworkData(msg);
            msg.Write("HEALTH:");
            msg.Write(mHP);
            msg.Write("TUNGSTEN");
            msg.Write(mTungsten);
            msg.Write("ALUMINIUM");
            msg.Write(mAluminium);
            msg.Write("IRON");
            msg.Write(mIron);
        }
        /// <summary>
        /// Takes the network message sent by a server.
        /// This method is called on multiplayer clients.
        /// </summary>
        /// <param name="name"> The name of the data entry. </param>
        /// <param name="msg"> The message to read the entry value from. </param>
        protected override void TakeUpdateNetworkData(string name, NetIncomingMessage msg)
        {
            // Labels not handled here go to the base class, which must read its own value so the
            // message stays aligned.
            switch (name)
            {
                case "TUNGSTEN":
                    mTungsten = msg.ReadInt32();
                    break;
                case "ALUMINIUM":
                    mAluminium = msg.ReadInt32();
                    break;
                case "IRON":
                    mIron = msg.ReadInt32();
                    break;
                case "HEALTH:":
                    mHP = msg.ReadInt32();
                    break;
                default:
                    base.TakeUpdateNetworkData(name, msg);
                    break;
            }
        }
        /// <summary>
        /// Sets the health of this resource to the given value.
        /// </summary>
        /// <param name="health"> The number of health to resource to have. </param>
        protected void SetHealth(int health)
        {
            // Destroy is triggered for zero or negative health, and the value is still stored
            // afterwards.
            if (health <= 0) Destroy();
            mHP = health;
        }
        /// <summary>
        /// Retrieves the current health of this resource.
        /// </summary>
        /// <returns> Current number of health points. </returns>
        protected int GetHealth()
        {
            return mHP;
        }
        /// <summary>
        /// Returns true if this resource has some amount of health greater than 0.
        /// </summary>
        /// <returns> True if health it above 0. </returns>
        protected bool IsAlive()
        {
            return mHP > 0;
        }
        /// <summary>
        /// A non-null item makes the loot from that item. The Loot type takes its sprite from the
        /// item, so it needs one.
        /// </summary>
        protected void SpawnLoot(ResourceType type, int amount, ItemData item, float direction)
        {
            ResourceData loot;
            string sprite = String.Empty;
            Color color = Color.White;
            if (item == null) loot = new ResourceData(type, amount);
            else loot = new ResourceData(item);
            switch (type)
            {
                case ResourceType.Aluminium:
                    sprite = "MetalThumb";
                    break;
                case ResourceType.Electricals:
                    sprite = "ElectronicsThumb";
                    break;
                case ResourceType.Iron:
                    sprite = "MetalThumb";
                    break;
                case ResourceType.Loot:
                    sprite = item.SpritePath;
                    break;
                case ResourceType.Machinery:
                    sprite = "MechThumb";
                    break;
                case ResourceType.Tungsten:
                    sprite = "MetalThumb";
                    break;
            }
            // The loot appears at this resource's position, moving along the given direction in
            // radians.
            ComponentOwner.AddGameObject(new Loot(direction, sprite, color, loot, Position, (Space)ComponentOwner));
        }

        /// <summary>
        /// The default collision only reacts to other Resource objects.
        /// </summary>
        protected virtual CircularCollision SpawnCollision()
        {
            AnimatedPolygonCollision c = new AnimatedPolygonCollision(this);
            c.AddTypeToCollideWith(typeof(Resource));
            return c;
        }
        protected abstract void InitialiseLoot(out int tungsten, out int aluminium, out int iron);
        protected abstract void OnTouch(PlayerController pc);
        protected abstract Point GetHealthMinMax();
        /// <summary>
        /// Gets a sprite associated with the texture path.
        /// The texture path is taken from the local instance of this Resource.
        /// </summary>
        /// <returns> Sprite with texture of this Resource instances path. </returns>
        protected abstract string GetTexture();
        /// <summary>
        /// Mass comes from the first ship template's base mass plus the metal counts.
        /// </summary>
        private float CalculateMass()
        {
            return TemplateShipData.GetMassValue(
                DataManager.Ships[0].Mass,
                mIron,
                mAluminium,
                mTungsten);
        }

        #endregion
    }
}
