/*
 * Keeps a fixed pool of eight mission offers, each paired with the seconds left before it is
 * replaced. The constructor gives the offers staggered lifetimes, so they expire one at a time.
 * Update counts every timer down and refills any slot that reaches zero with a fresh offer lasting
 * a full hour. Taking a mission empties its slot but leaves the timer running. A destination is
 * marked free only when no offer or player mission still points at it. New offers start in a
 * sector that matches a current player's station.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;

namespace SpaceSalvagerBeta.Objects.Missions
{
    public class MissionManager : SalvagerComponent
    {
        #region Constants
        
        public const int MaxMissions = 8;
        /// <summary>
        /// Measured in seconds, because Update subtracts elapsed seconds.
        /// </summary>
        private const int MaxMissionLife = 60 * 60; //one hour.
        
        #endregion

        #region Variables
        
        /// <summary>
        /// Tuples are immutable, so every change replaces the whole entry. A null mission marks a
        /// slot that has been taken.
        /// </summary>
        private Tuple<Mission, float>[] mMissions;

        #endregion

        #region Constructors

        public MissionManager(SalvagerGame game) : base(game)
        {
            mMissions = new Tuple<Mission,float>[MaxMissions];
            for(int i = 0; i < mMissions.Length; i++)
            {
                // Slot i gets (i+1)/8 of an hour, so slot 0 expires after 450 s and slot 7 after
                // 3600 s.
                mMissions[i] = new Tuple<Mission,float>(GenerateMission(),((float)(i+1) / mMissions.Length)*MaxMissionLife);
            }
        }

        #endregion

        #region Override Methods

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            for(int i = 0; i < mMissions.Length; i++)
            {
                mMissions[i] = new Tuple<Mission, float>(mMissions[i].Item1, mMissions[i].Item2 - (float)gameTime.ElapsedGameTime.TotalSeconds);

                // A taken slot also waits out its timer before it receives a new offer.
                if (mMissions[i].Item2 <= 0)
                {
                    // An offer nobody took frees its destination for new missions.
                    if (mMissions[i].Item1 != null)
                        FreeDestination(mMissions[i].Item1);
                    mMissions[i] = new Tuple<Mission, float>(GenerateMission(), MaxMissionLife);
                }
            }
        }

        #endregion

        #region Accessing Methods

        /// <summary>
        /// Gets an IEnumerable Collection of all missions and
        /// their expiry time.
        /// </summary>
        public IEnumerable<Tuple<Mission, float>> ForEachMission()
        {
            for (int i = 0; i < mMissions.Length; i++)
                yield return mMissions[i];
        }

        /// <summary>
        /// Gets an array of available missions.
        /// </summary>
        public Mission[] GetMissions()
        {
            Mission[] missions = new Mission[mMissions.Length];
            for (int i = 0; i < mMissions.Length; i++)
                missions[i] = mMissions[i].Item1;

            return missions;
        }
        
        /// <summary>
        /// Gets the remaining expiry of the 
        /// queried mission.
        /// </summary>
        public float GetMissionExpiry(Mission mission)
        {
            foreach(Tuple<Mission,float> tup in mMissions)
            {
                if(tup.Item1 == mission)
                {
                    return tup.Item2;
                }
            }

            // A mission not in the pool, such as one already taken, reports zero.
            return 0f;
        }

        /// <summary>
        /// Accepts the queried mission, removes it from the 
        /// mission lists.
        /// </summary>
        public void TakeMission(Mission mission)
        {
            for (int i = 0; i < mMissions.Length; i++)
            {
                if (mMissions[i].Item1 == mission)
                {
                    // Every slot holding this mission is cleared, and its timer keeps counting
                    // down.
                    mMissions[i] = new Tuple<Mission, float>(null, mMissions[i].Item2);
                }
            }
        }

        /// <summary>
        /// Frees the mission's destination for new missions and for Space.Reset, unless another
        /// offer or a player's mission still goes there.
        /// </summary>
        public void FreeDestination(Mission mission)
        {
            List<Mission> missions = new List<Mission>(GetMissions());
            foreach (LocalPlayer player in Game.MyServices.Players)
                missions.AddRange(player.GetMissions());
            // The mission itself may still be in the pool or in a player's list, so it is excluded
            // by reference. Nulls from taken slots are skipped.
            if (!missions.Exists(m => m != null && m != mission && m.Destination == mission.Destination))
                mission.Destination.InUse = false;
        }

        #endregion

        #region Generating Methods

        private Mission GenerateMission()
        {
            /*** Gets all sectors workable by current players. ***/
            List<SectorData> sectors = new List<SectorData>();
            foreach(LocalPlayer player in Game.MyServices.Players)
            {
                foreach(SectorData data in DataManager.Sectors)
                {
                    if(data.Name == player.Player.Station)
                    {
                        sectors.Add(data);
                    }
                }
            }

            // When no player's station matches a sector, the first sector is used, so
            // DataManager.Sectors must not be empty.
            if (sectors.Count <= 0) sectors.Add(DataManager.Sectors[0]);

            // A sector is listed once for each player stationed there, so shared stations are
            // picked more often.
            SectorData start = sectors[Configuration.Random.Next(0, sectors.Count)];

            /*** Chooses mission available in this sector.***/
            Mission mission = null;
            switch (Configuration.Random.Next(0, 5))
            {   
                case 0:
                    mission = new Harvest_Mission(start, typeof(SpaceShip));
                    break;
                    
                case 1:
                    mission = new Harvest_Mission(start, typeof(Asteroid));
                    break;

                case 2:
                    mission = new Harvest_Mission(start, typeof(Salvage));
                    break;

                case 3:
                    mission = new Harvest_Mission(start, typeof(Beacon));
                    break;
                    
                case 4:
                    mission = new Transport_Mission(start);
                    break;

                default:
                    throw new Exception("Random number failed!");
            }

            mission.ComponentOwner = this;
            return mission;
        }

        #endregion
    }
}
