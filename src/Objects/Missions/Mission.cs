using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components.Space;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Managers;
using static SpaceSalvagerBeta.Objects.Data.SectorData;

namespace SpaceSalvagerBeta.Objects.Missions
{
    public class Mission : GameObject
    {
        #region Fields

        /// <summary>
        /// Reward and experience rates used with the mission's time limit.
        /// </summary>
        private const int CreditsPerMinute = 125, ExperiencePerMinute = 500;
        /// <summary>
        /// Time limits are in seconds; the +1 at construction makes 3600 reachable.
        /// </summary>
        private const int MinTime = 600, MaxTime = 3600;

        private SectorData mStart, mDestination;

        private float mMaxTime, mCurrentTime;
        private int mDifficulty;

        private LocalPlayer mPlayer;

        #endregion

        #region Properties

        public SectorData Start
        {
            get { return mStart; }
        }
        public SectorData Destination
        {
            get { return mDestination; }
            set
            {
                mDestination = value;
                // Marking the sector in use makes new missions skip it as a destination.
                mDestination.InUse = true;
                // Determine difficulty preset to use
                int numZones = 0;
                int placedZone = -1;
                foreach (SectorData sd in DataManager.Sectors)
                {
                    // placedZone is how many Planetary sectors precede or equal the destination
                    // in DataManager order. For example, position 2 of 4 with 6 presets gives
                    // round(0.5 * 6) = 3.
                    if (sd.Type == SectorType.Planetary) numZones++;
                    if (sd == mDestination) placedZone = numZones;
                }
                mDifficulty = (int)Math.Round((float)placedZone / numZones * DataManager.PresetShips.Length);
                // Add up or down difficulty
                mDifficulty += Configuration.Random.Next(-1, 2);
                // The result is kept between 0 and PresetShips.Length inclusive.
                mDifficulty = MathHelper.Clamp(mDifficulty, 0, DataManager.PresetShips.Length);
            }
        }
        public float TimeLeft
        {
            get { return mMaxTime - mCurrentTime; }
        }
        public int Difficulty
        {
            get { return mDifficulty; }
        }
        public LocalPlayer Player
        {
            get { return mPlayer; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="start"> The start location of the mission. </param>
        /// <param name="types"> SectorData types to target mission at. </param>
        public Mission(SectorData start, SectorType[] types)
            : base(null)
        {
            mStart = start;
            // Declare possible missions
            List<SectorData> destinations = new List<SectorData>();
            foreach (SectorData s in DataManager.Sectors)
            {
                // The start sector is never picked.
                if (s == start) continue; // Skip start
                // Iterate for any types that math sector data
                foreach (SectorType t in types)
                {
                    if (s.Type == t) // can get to since the types given are checked in mission stack
                    {
                        destinations.Add(s);
                        break;
                    }
                }
            }
            // Sectors already in use are only picked when every sector of these types is in use.
            List<SectorData> free = destinations.FindAll(s => !s.InUse);
            if (free.Count > 0)
                destinations = free;
            // Randomly pick destination
            Destination = destinations[Configuration.Random.Next(destinations.Count)];
            mMaxTime = Configuration.Random.Next(MinTime, MaxTime + 1);
            mCurrentTime = 0f;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Increments time passed so far and ticks fail mission if time runs out.
        /// </summary>
        /// <param name="delta"> Amount of time that has passed while this instance has been alive. </param>
        protected override void Update(float delta)
        {
            // delta is in seconds; the mission fails as soon as elapsed time reaches the limit.
            mCurrentTime += delta;
            if (mCurrentTime >= mMaxTime)
                Fail();  
        }
        /// <summary>
        /// Called when this mission instance is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            // Cleanup: detach from the ship, leave the player's list, and free the destination
            // sector.
            base.OnDestroy();
            // Detach if not already detached
            if (mPlayer.GetPlayerShip().ContainsComponent(this))
                mPlayer.GetPlayerShip().DetachComponent(this);
            // Remove self from local player missions
            mPlayer.RemoveMission(this);
            ComponentOwner.Game.MissionManager.FreeDestination(this);
        }
        /// <summary>
        /// Gets the destination <see cref="Space"/> instance in this instances game.
        /// </summary>
        /// <returns> The destination space instance. Used for comparing at mission type level. </returns>
        public Space GetDestination()
        {
            return ComponentOwner.Game.GetSpace(mDestination.Name);
        }
        /// <summary>
        /// Calculates the reward for this mission instance.
        /// </summary>
        /// <returns> Virtual amount of credits to give player. </returns>
        public virtual int GetReward()
        {
            // Calculate distance between two points
            int d = DataManager.FindDistance(mStart, Destination);
            // Have to travel there and over there to do mission, so x^2 should be fine
            d = d * d * 5;
            // MaxTime / mMaxTime is float division. A 600 s limit gives 3600/600*125 = 750, and
            // 3600 s gives 125.
            int time = (int)Math.Round(MaxTime / mMaxTime * CreditsPerMinute);
            return d + time;
        }
        /// <summary>
        /// Calculates the total XP gain for this mission instance.
        /// </summary>
        /// <returns> Virtual amount of XP gained from doing this instance. </returns>
        public virtual int GetXP()
        {
            int d = DataManager.FindDistance(mStart, Destination);
            // Experience scales with the share of time left. Half the time left gives 250 plus the
            // distance.
            int time = (int)Math.Round((mMaxTime - mCurrentTime) / mMaxTime * ExperiencePerMinute);
            return d + time;
        }
        /// <summary>
        /// Called when this instance is complete.
        /// </summary>
        protected virtual void Complete()
        {
            Destroy();
            // GetXP reads mCurrentTime, which is not reset, so finishing earlier pays more.
            int xp = GetXP();
            Player.Player.IncreaseXP(xp);
            // Show message
            int cred = GetReward();
            Player.Player.Credits += cred;
            HUD hud = mPlayer.GetHUD();
            if (hud != null)
            {
                string[] sys = new string[2]
                {
                    '+' + xp.ToString("###,##0") + " EXP",
                    '+' + cred.ToString("###,##0") + 'c', 
                };
                hud.AddBigMessage("Mission Complete!", mPlayer.GetPlayerShip(),
                    Color.Olive);
                hud.AddSystemMessage(sys, mPlayer.GetPlayerShip(), true, Color.Gold);
            }
        }
        /// <summary>
        /// Called when the fail state this instance is enabled.
        /// </summary>
        public virtual void Fail()
        {
            Destroy();
            // Apply punishment to player
            int penalty = GetReward() / 2;
            mPlayer.Player.Credits -= penalty;
            HUD hud = mPlayer.GetHUD();
            if (hud != null)
            {
                hud.AddBigMessage("Mission Failed!", mPlayer.GetPlayerShip(),
                    DrawManager.SpaceSalvagerRed);
                hud.AddSystemMessage('-' + penalty.ToString("###,##0") + 'c', 
                    mPlayer.GetPlayerShip(), true, Color.Gold);
            }
        }
        /// <summary>
        /// Called when the player takes a mission instance.
        /// </summary>
        /// <param name="player"> The player taking this mission. </param>
        public virtual void TakeMission(LocalPlayer player)
        {
            mPlayer = player;
            // The destination is looked up through the game's Space, and its in-use flag is set as
            // the player takes the mission.
            GetDestination().InUse = true;
        }

        #endregion
    }
}
