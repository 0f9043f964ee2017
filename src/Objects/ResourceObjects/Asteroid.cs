using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;
using SpaceSalvagerBeta.Objects.RenderObjects.Effects;
using SpaceSalvagerBeta.Managers;
using Lidgren.Network;
using Lidgren.Network.Xna;


namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
    /// <summary>
    /// Destroyable resource object that spawns in usage blocks.
    /// Contains colour variant by default. Tungsten coloured.
    /// </summary>
    public class Asteroid : Resource
    {
        #region Fields

        /// <summary>
        /// Random.Next excludes its upper bound, so a rolled total is 100 to 299.
        /// </summary>
        private const int MinResource = 100, MaxResource = 300;
        private const float TungstenChance = 0.30f, IronChance = 0.30f, AluminiumChance = 0.40f;

        private int mMaxResources;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance. Game type constructor.
        /// </summary>
        /// <param name="position"> Starting position. </param>
        /// <param name="owner"> Owner of this instance. </param>
        public Asteroid(Vector2 position, Space owner)
            : base(int.MaxValue, position, owner)
        {
        }

        /// <summary>
        /// Constructs a new instance. Multiplayer client constructor.
        /// </summary>
        /// <param name="owner"> The owner of this instance. </param>
        /// <param name="msg"> Message from server. </param>
        public Asteroid(Level owner, NetIncomingMessage msg) :
            base(owner, msg)
        {

        }

        #endregion

        #region Methods

        protected override void InitialiseLoot(out int tungsten, out int aluminium, out int iron)
        {
            // Each slot is a random fraction of its chance weight; the slots are then normalised
            // to sum to 1.
            float[] weights = new float[3]
            {
                (float)Configuration.Random.NextDouble() * TungstenChance,
                (float)Configuration.Random.NextDouble() * AluminiumChance,
                (float)Configuration.Random.NextDouble() * TungstenChance,
            };
            // Normalise weights
            float total = 0;
            for (int i = 0; i < weights.Length; i++) total += weights[i];
            // For example, raw weights 0.1, 0.2 and 0.1 (total 0.4) become 0.25, 0.5 and 0.25.
            for (int i = 0; i < weights.Length; i++) weights[i] = weights[i] / total;
            // Calculate number of resources
            int totalRes = Configuration.Random.Next(MinResource, MaxResource);
            // Set resource
            tungsten = (int)Math.Round(totalRes * weights[0]);
            // Each share is rounded separately, so the sum can differ slightly from totalRes.
            // mMaxResources uses the actual sum.
            aluminium = (int)Math.Round(totalRes * weights[1]);
            iron = (int)Math.Round(totalRes * weights[2]);
            mMaxResources = tungsten + aluminium + iron;
            // Set scale
            RenderComponent.Scale = new Vector2(mMaxResources / (float)MaxResource) + Vector2.One;
        }
        /// <summary>
        /// Callback method for when this instance is hit by a player.
        /// Gives loot to the player that damaged this instance.
        /// </summary>
        /// <param name="pc"> The controller of the player that damaged this instance. </param>
        protected override void OnTouch(PlayerController pc)
        {
            // Only metals with stock left can be chosen. When all are empty, the hit yields
            // nothing.
            List<ResourceType> hit = new List<ResourceType>();
            // Calculate resource type
            if (Aluminium > 0) hit.Add(ResourceType.Aluminium);
            if (Iron > 0) hit.Add(ResourceType.Iron);
            if (Tungsten > 0) hit.Add(ResourceType.Tungsten);
            if (hit.Count <= 0)
                return;
            // Determine loot
            ResourceType type = hit[Configuration.Random.Next(0, hit.Count)];
            int amount = 0;
            switch (type)
            {
                case ResourceType.Aluminium:
                    amount = GetRandomResourceAmount(Aluminium);
                    Aluminium -= amount;
                    break;
                case ResourceType.Iron:
                    amount = GetRandomResourceAmount(Iron);
                    Iron -= amount;
                    break;
                case ResourceType.Tungsten:
                    amount = GetRandomResourceAmount(Tungsten);
                    Tungsten -= amount;
                    break;

            }
            // Each Mining talent point adds 3%. For example, 100 with talent 5 gives 115.
            amount = (int)Math.Round(amount + (amount * (ItemData.TalentPercentage * pc.Player.Player.GetTalent(
                "Mining"))));
            SpawnLoot(type, amount, null, 
                (float)Configuration.Random.NextDouble() * 2f * (float)Math.PI);
            // While metal remains, health resets to the original total so damage never destroys
            // the asteroid. Empty stock sets zero and destroys it.
            if (Aluminium > 0 || Iron > 0 || Tungsten > 0)
                SetHealth(GetHealthMinMax().Y);
            else SetHealth(0);
        }
        protected override Point GetHealthMinMax()
        {
            // X is the metal remaining and Y the original total; the health bar and percentages
            // read this.
            return new Point(Tungsten + Aluminium + Iron, mMaxResources);
        }
        /// <summary>
        /// Callback method for sub classes to add to their update sequence.
        /// </summary>
        /// <param name="delta"> The amount of seconds to pass before this instance updates again. </param>
        protected override void Update(float delta)
        {
            base.Update(delta);
            // Loop the animation back to the first frame once the last row has been reached
            SpriteAnimation anim = RenderComponent as SpriteAnimation;
            // After the last column of row 11, the animation wraps back to the first frame.
            if (anim.Source.Right >= anim.AnimationBounds.Right)
            {
                int maxAnimY = 11 * anim.Source.Height;
                if (anim.Source.Bottom >= maxAnimY)
                    anim.Source = new Rectangle(0, 0, anim.Source.Width, anim.Source.Height);
            }
        }
        public override Color[] GetHealthColours()
        {
            return new Color[1] { Color.Brown };
        }
        public override Sprite GetExplosionSprite()
        {
            return new Sprite("Mass Drivers Bullets", this, 0.3f);
        }
        protected override string GetTexture()
        {
            return "asteroid_sheet";
        }
        protected override void GetCreationNetworkData(NetOutgoingMessage msg)
        {
            base.GetCreationNetworkData(msg);
            // Creation data is label/value pairs matched by TakeCreationNetworkData below.
            msg.Write("MAX_RESOURCES");
            msg.Write(mMaxResources);

            msg.Write("RENDER_SCALE");
            msg.Write(RenderComponent.Scale);
        }
        protected override void TakeCreationNetworkData(string name, NetIncomingMessage msg)
        {
            switch (name)
            {
                case "MAX_RESOURCES":
                    mMaxResources = msg.ReadInt32();
                    break;
                case "RENDER_SCALE":
                    RenderComponent.Scale = msg.ReadVector2();
                    break;
                default:
                    base.TakeCreationNetworkData(name, msg);
                    break;
            }
        }
        /// <summary>
        /// Calculates a random value, between 100 and <paramref name="resource"/>, of 
        /// points to remove from the resource this instance holds.
        /// </summary>
        /// <param name="resource"> Resource pool to remove from. </param>
        /// <returns> Random remove amount. </returns>
        private int GetRandomResourceAmount(int resource)
        {
            // Pools of 100 or less are taken whole. Larger pools give 100 up to resource - 1.
            if (resource <= MinResource)
                return resource;
            return Configuration.Random.Next(MinResource, resource);
        }
        #endregion
    }
}
