using System;
using System.Linq;
using System.IO;


namespace SpaceSalvagerBeta.Objects.Data
{
    /// <summary>
    /// This class is responsible for containing all the data for each sector in the game
    /// </summary>
    public class SectorData : StorableData
    {
        /// <summary>
        /// This enumerator is a helper for telling what type of sector you are in
        /// </summary>
        public enum SectorType { Planetary = 0, Pirates, Asteroids, Debris, Barren };

        //The name of the sector
        private string mName;
        //The name of the region this sector belongs to
        private string mRegion;
        //The radius of the sector
        private float mRadius;
        //The type of sector it is
        private SectorType mType;
        //The names of the sectors the bridges in this sector lead to
        private string[] mBridges;
        //If this sector is currently streaming data.
        private bool mInUse;


        /// <summary>
        /// Gets the name of this sector
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
        }
        /// <summary>
        /// Gets the region of this sector
        /// </summary>
        public string Region
        {
            get
            {
                return mRegion;
            }
        }
        /// <summary>
        /// Gets the radius of this sector
        /// </summary>
        public float Radius
        {
            get
            {
                return mRadius;
            }
        }
        /// <summary>
        /// Gets the type of this sector
        /// </summary>
        public SectorType Type
        {
            get
            {
                return mType;
            }
        }
        /// <summary>
        /// Gets the bridges for this sector
        /// </summary>
        public string[] Bridges
        {
            get
            {
                return mBridges;
            }
        }
        /// <summary>
        /// Gets or sets if this sector is streaming in data
        /// </summary>
        public bool InUse
        {
            get
            {
                return mInUse;
            }
            set
            {
                mInUse = value;
            }
        }


        /// <summary>
        /// Constructor for when this data file is loaded from the hard drive
        /// </summary>
        /// <param name="reader">The reader from the file</param>
        public SectorData(StreamReader reader)
            : base(reader)
        {
            // InUse is never saved, so a loaded sector always starts as not in use.
            mInUse = false;
        }
        /// <summary>
        /// Constructor for when this data file is created inside the engine
        /// </summary>
        /// <param name="name">The name of the sector</param>
        /// <param name="region">The region name of this sector</param>
        /// <param name="radius">The radius of the secotr</param>
        /// <param name="type">The type of sector</param>
        /// <param name="bridges">The names of the bridges leading to other sectors</param>
        public SectorData(string name, string region, float radius, SectorType type, string[] bridges)
        {
            mInUse = false;
            mName = name;
            mRegion = region;
            mRadius = radius;
            mType = type;

            // The bridge names are copied into a new array, so later changes to the caller's array
            // do not reach this sector. A null array throws here.
            mBridges = new string[bridges.Length];
            for (int i = 0; i < mBridges.Length; i++)
            {
                mBridges[i] = bridges[i];
            }
        }


        /// <summary>
        /// Saves this data file
        /// </summary>
        /// <param name="writer">The writer for the file</param>
        protected override void Save(StreamWriter writer)
        {
            writer.WriteLine("NAME:\t" + mName);
            writer.WriteLine("REGION:\t" + mRegion);
            writer.WriteLine("RADIUS:\t" + mRadius);
            // The type is stored as its number, so reordering the SectorType members would change
            // the meaning of existing files.
            writer.WriteLine("TYPE:\t" + (int)mType);

            // The count must be written before the bridge lines, because Load sizes the array from
            // it and then reads that many lines at once.
            writer.WriteLine("BRIDGES:\t" + mBridges.Length);
            for (int i = 0; i < mBridges.Length; i++)
            {
                writer.WriteLine("BRIDGE_" + i + ":\t" + mBridges[i]);
            }
        }
        /// <summary>
        /// Loads this data file
        /// </summary>
        /// <param name="line">The line that was read from the file</param>
        /// <param name="reader">The reader for the file</param>
        protected override void Load(string[] line, StreamReader reader)
        {
            // Keys not listed below are ignored.
            switch (line[0])
            {
                case "NAME:":
                    mName = line[1];
                    break;
                case "REGION:":
                    mRegion = line[1];
                    break;
                case "RADIUS:":
                    mRadius = float.Parse(line[1]);
                    break;
                case "TYPE:":
                    // Any integer is accepted here. A value outside 0 to 4 becomes a SectorType
                    // with no named member rather than an error.
                    mType = (SectorType)int.Parse(line[1]);
                    break;

                case "BRIDGES:":
                    // The count line is followed by exactly that many bridge lines, which are read
                    // here straight from the reader rather than through the caller's loop. For
                    // example, "BRIDGES:\t2" consumes the next two lines. Only the text after the
                    // first tab is kept, and the BRIDGE_i label is not checked.
                    mBridges = new string[int.Parse(line[1])];
                    for (int i = 0; i < mBridges.Length; i++)
                    {
                        string[] innerLines = reader.ReadLine().Split('\t');
                        mBridges[i] = innerLines[1];
                    }
                    break;
            }
        }


        /// <summary>
        /// Gets the name of this data type.  This will always return the same name every time.
        /// </summary>
        public override string GetDataName()
        {
            return "SECTOR_DATA";
        }
        /// <summary>
        /// Converts this object to a string
        /// </summary>
        public override string ToString()
        {
            return GetDataName() + " - " + mName;
        }
    }
}
