/*
 * Base for stored items: it keeps name, sprite path, mass, point requirement, cost and
 * specialisation state, and writes and reads them as tab-separated tag lines. GetItemData reads a
 * record's header line and builds the matching subclass from the same reader. The reader
 * constructors shown here chain to StorableData, which passes each following line to the
 * overridden Load until DATA_END. Subclasses handle their own tags and pass the rest down to
 * ItemData.Load, and their Save calls this Save first. Assigning SpecialisationRank raises the
 * level against thresholds that each subclass supplies through SpecialisationRanks.
 */
using System;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Data.Ships;

namespace SpaceSalvagerBeta.Objects.Data
{
    /// <summary>
    /// Base for items: shared fields, tagged-line save format, and a factory that picks the type
    /// from the header line.
    /// </summary>
    public abstract class ItemData : StorableData
    {
        public const float AttributePercentage = 0.05f;
        public const float TalentPercentage = 0.03f;
        public const float SpecialisationPercentage = 0.03f;

        private string mName;
        private string mSpritePath;
        private int mMass;
        private int mPointRequirement;
        private int mCost;

        /// <summary>
        /// The level counts thresholds passed, reaching at most 3 through the setter; the rank is
        /// the running value compared against those thresholds.
        /// </summary>
        private int mSpecialisationLevel;
        private float mSpecialisationRank;

        public abstract bool CanUseItem(PlayerData player);
        public abstract GameObject GetObjectFromData();
        public abstract ItemData Clone();
        /// <summary>
        /// Thresholds for each level step, read at index SpecialisationLevel; the setter reads
        /// indices 0 to 2, so an override needs at least three entries.
        /// </summary>
        public abstract int[] SpecialisationRanks();

        public string Name { get { return mName; } }
        public string SpritePath { get { return mSpritePath; } }
        public int Mass { get { return mMass; } protected set { mMass = value; } }
        /// <summary>
        /// Size is ten times mass, e.g. mass 3 gives 30 m³.
        /// </summary>
        public int Size { get { return mMass * 10; } }
        public int PointRequirement { get { return mPointRequirement; } }
        public int Cost { get { return mCost; } }
        public int SpecialisationLevel { get { return mSpecialisationLevel; } }
        public float SpecialisationRank
        {
            get
            {
                return mSpecialisationRank;
            }
            set
            {
                mSpecialisationRank = value;
                // Raises at most one level per assignment, up to level 3, with the thresholds from
                // SpecialisationRanks indexed by the current level.
                if (mSpecialisationLevel < 3 && mSpecialisationRank >= SpecialisationRanks()[mSpecialisationLevel])
                {
                    mSpecialisationLevel++;
                }
            }
        }
        /// <summary>
        /// Loading happens inside the StorableData constructor, which calls the overridden Load
        /// once per line, so subclass constructor bodies run only after every line has been read.
        /// </summary>
        public ItemData(System.IO.StreamReader reader) : base(reader) { }
        /// <summary>
        /// New items start at specialisation level 0 and rank 0.
        /// </summary>
        public ItemData(string name, string spritePath, int mass, int pointReq, int cost)
        {
            mName = name;
            mSpritePath = spritePath;
            mMass = mass;
            mPointRequirement = pointReq;
            mCost = cost;
        }
        protected override void Load(string[] line, System.IO.StreamReader reader)
        {
            // Unknown tags are ignored, so subclasses pass any tag they do not handle here.
            switch (line[0])
            {
                case "NAME:":
                    mName = line[1];
                    break;
                case "SPRITE_PATH:":
                    mSpritePath = line[1];
                    break;
                case "MASS:":
                    mMass = int.Parse(line[1]);
                    break;
                case "POINT_REQUIREMENT:":
                    mPointRequirement = int.Parse(line[1]);
                    break;
                case "COST:":
                    mCost = int.Parse(line[1]);
                    break;
                case "SPECIALISATION:":
                    mSpecialisationLevel = int.Parse(line[1]);
                    break;
                case "SPECIALISATION_RANK:":
                    // This assigns the field, not the property, so loading a rank never raises the
                    // level; the saved SPECIALISATION line restores the level instead.
                    mSpecialisationRank = float.Parse(line[1]);
                    break;
            }
        }
        /// <summary>
        /// Writes one line per field as tag, tab, value; GetSaveData adds the type header before it
        /// and DATA_END after it, and subclasses call this first.
        /// </summary>
        protected override void Save(System.IO.StreamWriter writer)
        {
            writer.WriteLine("NAME:\t" + mName);
            writer.WriteLine("SPRITE_PATH:\t" + mSpritePath);
            writer.WriteLine("MASS:\t" + mMass);
            writer.WriteLine("POINT_REQUIREMENT:\t" + mPointRequirement);
            writer.WriteLine("COST:\t" + mCost);
            writer.WriteLine("SPECIALISATION:\t" + mSpecialisationLevel);
            writer.WriteLine("SPECIALISATION_RANK:\t" + mSpecialisationRank);
        }

        /// <summary>
        /// Produces the name, a blank line, then mass, size and cost with digit grouping, e.g. mass
        /// 1200 and cost 5000 give "1,200T", "12,000m³" and "5,000c" with the current culture's
        /// separator.
        /// </summary>
        public virtual string GetDataString()
        {
            string str = string.Empty;
            str += mName + '\n' + '\n';
            str += mMass.ToString("#,##0") + "T" + '\n';
            str += Size.ToString("#,##0") + "m" + '³' + '\n';
            str += mCost.ToString("#,##0") + "c";
            return str;
        }
        /// <summary>
        /// The header line must be the exact type name that GetDataName writes; anything else
        /// throws.
        /// </summary>
        public static ItemData GetItemData(System.IO.StreamReader reader)
        {
            // The chosen subclass constructor reads the rest of the record from the same reader;
            // at end of stream the header is null, matches no case and also throws.
            string typeText = reader.ReadLine();
            switch (typeText)
            {
                case "ENGINE_DATA":
                    return new EngineData(reader);
                case "ARMOUR_DATA":
                    return new ArmourData(reader);
                case "SHIELD_DATA":
                    return new ShieldData(reader);
                case "LASER_DATA":
                    return new LaserData(reader);
                case "MASSDRIVER_DATA":
                    return new MassDriverData(reader);
                case "PLASMACANNON_DATA":
                    return new PlasmaCannonData(reader);
                case "TEMPLATESHIP_DATA":
                    return new TemplateShipData(reader);
                case "ACTIVESHIP_DATA":
                    return new ActiveShipData(reader);
            }
            throw new NotSupportedException("Unknown item data type: " + typeText);
        }
    }
}
