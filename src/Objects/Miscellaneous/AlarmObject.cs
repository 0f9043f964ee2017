/*
 * A countdown alarm object: Update adds each frame delta to an elapsed count, and once that
 * reaches the limit given at construction, the assigned handler is raised. The handler keeps
 * firing on every later update until Reset sets the count back to zero. ToString shows the time
 * left as minutes and seconds.
 */
using System;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Objects.Miscellaneous
{
    public class AlarmObject : GameObject
    {
        float mMax;
        float mCurrent;
        EventHandler mEvent;

        public float Max
        {
            get { return mMax; }
        }

        public float Current
        {
            get { return mCurrent; }
        }

        public EventHandler Event
        {
            get { return mEvent; }
            set { mEvent = value; }
        }

        public AlarmObject(float time, Components.SalvagerComponent owner)
            : base(owner)
        {
            mMax = time;
        }

        protected override void Update(float delta)
        {
            mCurrent += delta;

            // With no handler set the count still grows, and HasGoneOff reports expiry either way.
            if (mEvent != null && mCurrent >= mMax)
                mEvent(this, null);
        }

        public override string ToString()
        {
            int seconds = (int)Math.Round(mMax - mCurrent);
            int min = 0;

            // Example: 125 seconds left gives 2 and 5, shown as "2:5". Past the deadline the seconds are
            // negative, so this branch is skipped and a value like "0:-3" results.
            if (seconds >= 60)
            {
                min = seconds / 60;
                seconds = seconds % 60;
            }

            return min.ToString() + ":" + seconds.ToString();
        }

        public int ToInt()
        {
            // Returns the elapsed time, not the remaining time, rounded to a whole number.
            return (int)Math.Round(mCurrent);
        }

        public bool HasGoneOff()
        {
            return mCurrent >= mMax;
        }

        public void Reset()
        {
            mCurrent = 0.0f;
        }
    }
}
