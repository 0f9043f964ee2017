using Microsoft.Xna.Framework;

using Lidgren.Network;

using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.RenderObjects;
using SpaceSalvagerBeta.Objects.CollisionObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Objects.Ships.Controllers.PlayerControllers;

namespace SpaceSalvagerBeta.Objects.ResourceObjects
{
    /// <summary>
    /// Exploration target spawned in Barren sectors. A player's ship that reaches it marks it
    /// visited, and it then leaves the sector. Exploration missions count those removals.
    /// </summary>
    public class Beacon : DrawableObject
    {
        #region Fields

        private bool mVisited;

        #endregion

        #region Properties

        /// <summary>
        /// True once a player's ship has reached this beacon.
        /// </summary>
        public bool Visited
        {
            get { return mVisited; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance. Game type constructor.
        /// </summary>
        /// <param name="position"> Starting position. </param>
        /// <param name="owner"> Owner of this instance. </param>
        public Beacon(Vector2 position, Space owner)
            : base(position, owner)
        {
        }

        /// <summary>
        /// Constructs a new instance. Multiplayer client constructor.
        /// </summary>
        /// <param name="owner"> The owner of this instance. </param>
        /// <param name="msg"> Message from server. </param>
        public Beacon(Level owner, NetIncomingMessage msg) :
            base(owner, msg)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The look and the collision are built here, so both constructors get them.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            mVisited = false;

            RenderComponent = new Sprite("barren_icon", this, 0.5f);

            // Only ships are tested against, so shots pass through the beacon.
            CollisionComponent = new CircularCollision(this);
            CollisionComponent.AddTypeToCollideWith(typeof(SpaceShip));
        }

        /// <summary>
        /// A ship driven by a player visits the beacon, which then leaves the sector. Other ships
        /// pass by.
        /// </summary>
        public override void Touch(DrawableObject other, Vector2 location, Vector2 normal)
        {
            if (!mVisited && (other as SpaceShip).GetController() is PlayerController)
            {
                mVisited = true;
                Destroy();
            }
        }

        #endregion
    }
}
