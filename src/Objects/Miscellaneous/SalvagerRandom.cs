using System;

namespace SpaceSalvagerBeta.Objects.Miscellaneous
{
    /// <summary>
    /// The shared random source. Its seed is a hash of a string that is the same on every run,
    /// and Reinitialise starts a fresh generator from that seed and a running count, so the
    /// sequence stays repeatable while each reinitialisation gives new numbers.
    /// </summary>
    public class SalvagerRandom : Random
    {
        private readonly int mSeed;
        private int mGeneration;
        private Random mRandom;

        public SalvagerRandom(string seed)
        {
            // FNV-1a over the characters; string.GetHashCode differs between runs.
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in seed)
                    hash = (hash ^ c) * 16777619;
                mSeed = hash;
            }
            mRandom = new Random(mSeed);
        }

        /// <summary>
        /// Replaces the generator with a new one, seeded from the string seed and the number of
        /// reinitialisations so far.
        /// </summary>
        public void Reinitialise()
        {
            mRandom = new Random(unchecked(mSeed + ++mGeneration));
        }

        public override int Next() { return mRandom.Next(); }
        public override int Next(int maxValue) { return mRandom.Next(maxValue); }
        public override int Next(int minValue, int maxValue) { return mRandom.Next(minValue, maxValue); }
        public override double NextDouble() { return mRandom.NextDouble(); }
        public override void NextBytes(byte[] buffer) { mRandom.NextBytes(buffer); }
        protected override double Sample() { return mRandom.NextDouble(); }
    }
}
