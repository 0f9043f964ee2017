/*
 * Runs a mission to remove a set number of one kind of object in a chosen sector. The constructor
 * turns the target type into the sector types a destination may have, and throws for types it does
 * not handle. TakeMission tops the destination up to MaxUnitCount targets, either locally or
 * through a multiplayer request, then resets the counter and subscribes to the destination's
 * ObjectRemoved event. Each matching removal made while the player's ship is in that space lowers
 * the counter, and the mission completes at zero. Complete and Fail both unsubscribe from the
 * event.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.Missions
{
    public class Harvest_Mission : Mission
    {
        #region Fields

        /// <summary>
        /// Number of targets the destination is topped up to, which is also the number the player
        /// must remove.
        /// </summary>
        public const int MaxUnitCount = 16;

        private Type mTargetType;
        private int mCurrentCount;

        #endregion

        #region Properties

        public Type TargetType
        {
            get { return mTargetType; }
        }
        public int CurrentCount
        {
            get { return mCurrentCount; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="start"> The start location of the mission. </param>
        /// <param name="target"> Target <see cref="Type"/> to harvest. </param>
        public Harvest_Mission(SectorData start, Type target)
            : base(start, GetSupportedTypes(target))
        {
            mTargetType = target;
            TickMax = 1f;
        }
        #endregion

        #region Methods

        public override void TakeMission(LocalPlayer player)
        {
            base.TakeMission(player);
            // Only the shortfall is spawned. With 10 matching objects already present, 6 are
            // added; with 20 present the result is -4, which the next line clamps to 0.
            int amountSpawned = MaxUnitCount - GetCurrentCount(mTargetType);
            amountSpawned = amountSpawned < 0 ? 0 : amountSpawned;
            // Branches are tested in order, so the first of Asteroid, Salvage, SpaceShip and
            // Beacon that the check accepts decides what is spawned.
            if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), mTargetType))
            {
                // Without a multiplayer client the sector is populated directly. Otherwise the
                // server is asked to populate it, given the sector by name along with Difficulty
                // and the count.
                if (ComponentOwner.Game.MultiplayerClient == null)
                    GetDestination().AddAsteroids(amountSpawned, true);
                else ComponentOwner.Game.MultiplayerClient.RequestPopulation(typeof(Asteroid),
                    Difficulty, amountSpawned, GetDestination().Sector.Name);
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), mTargetType))
            {
                if (ComponentOwner.Game.MultiplayerClient == null)
                    GetDestination().AddDebris(amountSpawned, true);
                else ComponentOwner.Game.MultiplayerClient.RequestPopulation(typeof(Salvage),
                    Difficulty, amountSpawned, GetDestination().Sector.Name);
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), mTargetType))
            {
                if (ComponentOwner.Game.MultiplayerClient == null)
                    GetDestination().AddFighters(amountSpawned, Difficulty, true);
                else ComponentOwner.Game.MultiplayerClient.RequestPopulation(typeof(SpaceShip),
                    Difficulty, amountSpawned, GetDestination().Sector.Name);
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), mTargetType))
            {
                // Beacons are spawned as a fixed amount of 1 rather than amountSpawned.
                if (ComponentOwner.Game.MultiplayerClient == null)
                    GetDestination().AddBeacons(1f, true);
                else ComponentOwner.Game.MultiplayerClient.RequestPopulation(typeof(Beacon),
                    Difficulty, 1f, GetDestination().Sector.Name);
            }
            // The counter starts at the full MaxUnitCount whether or not targets already existed,
            // so the player must remove 16 matching objects.
            mCurrentCount = MaxUnitCount;
            GetDestination().ObjectRemoved += OnTargetDestroyed;
        }
        public override int GetReward()
        {
            int amount = base.GetReward();
            if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), mTargetType))
            {
                amount += 160;
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), mTargetType))
            {
                amount += 160;
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), mTargetType))
            {
                // Ship targets scale with difficulty. At Difficulty 3 this adds 4800 credits on
                // top of the base reward.
                amount +=  1600 * Difficulty;
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), mTargetType))
            {
                amount += 400;
            }
            return amount;
        }
        protected override void Complete()
        {
            base.Complete();
            // Unsubscribing stops a finished mission from reacting to later removals in the same
            // space.
            GetDestination().ObjectRemoved -= OnTargetDestroyed;
        }
        public override void Fail()
        {
            base.Fail();
            GetDestination().ObjectRemoved -= OnTargetDestroyed;
        }
        private int GetCurrentCount(Type target)
        {
            int total = 0;
            // FindObjectByType's result is only enumerated here, so matches are counted one by
            // one.
            foreach (GameObject go in GetDestination().FindObjectByType(target))
                total++;
            return total;
        }

        /// <summary>
        /// Static because the constructor calls it in its base initializer, before the instance
        /// exists. Unsupported target types end construction with NotSupportedException.
        /// </summary>
        private static SectorData.SectorType[] GetSupportedTypes(Type target)
        {
            if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), target))
            {
                return new SectorData.SectorType[]
                {
                    SectorData.SectorType.Asteroids,
                    SectorData.SectorType.Barren
                };
            } 
            else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), target))
            {
                return new SectorData.SectorType[]
                {
                    SectorData.SectorType.Debris,
                    SectorData.SectorType.Barren
                };
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), target))
            {
                return new SectorData.SectorType[]
                {
                    SectorData.SectorType.Pirates,
                    SectorData.SectorType.Barren
                };
            }
            else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), target))
            {
                return new SectorData.SectorType[]
                {
                    SectorData.SectorType.Barren
                };
            }
            else throw new NotSupportedException("Type not supported!");
        }
        private void OnTargetDestroyed(object sender, Components.SalvagerComponent.ObjectsChangedEventArgs args)
        {
            // The sender is treated as the destination Space. A removal counts only when the
            // player's ship is in that space and the removed object's type passes the check
            // against TargetType.
            if ((sender as Space).ContainsObject(Player.GetPlayerShip()) &&
                Tools.CheckTypeIsSubClassOf(TargetType, args.Object.GetType()))
            {
                mCurrentCount--;
                // Using <= keeps completion triggered even if the counter passes zero, and
                // Complete unsubscribes so it is not called again.
                if (mCurrentCount <= 0)
                {
                    Complete();
                }
            }
        }
        #endregion
    }
}
