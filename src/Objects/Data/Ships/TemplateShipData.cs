/*
 * Describes a ship hull template: its hull, weapon and cargo limits, the metal, electronics and
 * machinery it needs, and its engine and light points with their colours. It is built either from
 * values, which copies the point arrays, or from a reader. In the reader case the StorableData
 * constructor feeds each tab-split line to Load, which takes its own tags and passes the rest to
 * ItemData. Save mirrors this, writing the base fields first and then its own, with each point
 * list as a count followed by one line per point. GetObjectFromData turns the template into a
 * SpaceShip, and the static helpers weight hull or mass by the iron, aluminium and tungsten
 * shares.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Components.Space;

namespace SpaceSalvagerBeta.Objects.Data.Ships
{
    /// <summary>
    /// Ship hull template: stats, material needs, and engine and light attachment points.
    /// </summary>
    public class TemplateShipData : ItemData
    {
        /// <summary>
        /// Base hull as loaded or constructed; the Hull property adds the specialisation bonus on
        /// top of it.
        /// </summary>
        private int mHull;
        private int mMaxWeapons;
        private int mCargoCapacity;
        private int mMetalRequirement;
        private int mElectronicRequirement;
        private int mMachineryRequirement;
        /// <summary>
        /// These start empty and are set before the base constructor runs Load, so a record without
        /// ENGINE_POINTS or LIGHT_POINTS yields no points instead of a null array; the colours
        /// likewise default to White.
        /// </summary>
        private Vector2[] mEnginePoints = new Vector2[0];
        private Color mEngineColour = Color.White;
        private Vector2[] mLightPoints = new Vector2[0];
        private Color mLightColour = Color.White;

        /// <summary>
        /// Each specialisation level adds 3% of base hull, e.g. 200 hull at level 2 gives 200 + 12
        /// = 212.
        /// </summary>
        public int Hull { get { return mHull + (int)System.Math.Round(mHull * ItemData.SpecialisationPercentage * this.SpecialisationLevel); } }
        public int MaxWeapons { get { return mMaxWeapons; } }
        public int CargoCapacity { get { return mCargoCapacity; } }
        public int MetalRequirement { get { return mMetalRequirement; } }
        public int ElectronicRequirement { get { return mElectronicRequirement; } }
        public int MachineryRequirement { get { return mMachineryRequirement; } }
        /// <summary>
        /// Returns a copy so callers cannot change the stored points.
        /// </summary>
        public Vector2[] EnginePoints { get { Vector2[] points = new Vector2[mEnginePoints.Length]; mEnginePoints.CopyTo(points, 0); return points; } }
        public Color EngineColour { get { return mEngineColour; } }
        public Vector2[] LightPoints { get { Vector2[] points = new Vector2[mLightPoints.Length]; mLightPoints.CopyTo(points, 0); return points; } }
        public Color LightColour { get { return mLightColour; } }

        /// <summary>
        /// Base cost is fixed at 0. Both point arrays are copied, so later changes to the caller's
        /// arrays do not reach this template; they must not be null because their Length is read.
        /// </summary>
        public TemplateShipData(int mass, int hull, int maxWeapons, int cargoCap, string name, string spritePath, int metalReq, int electronicsReq, int machineryReq, int pointReq, Vector2[] engine_points, Color engine_colour, Vector2[] light_points, Color light_colour)
            : base(name, spritePath, mass, pointReq, 0)
        {
            mHull = hull;
            mMaxWeapons = maxWeapons;
            mCargoCapacity = cargoCap;
            mMetalRequirement = metalReq;
            mElectronicRequirement = electronicsReq;
            mMachineryRequirement = machineryReq;
            mEngineColour = engine_colour;
            mEnginePoints = new Vector2[engine_points.Length];
            engine_points.CopyTo(mEnginePoints, 0);
            mLightColour = light_colour;
            mLightPoints = new Vector2[light_points.Length];
            light_points.CopyTo(mLightPoints, 0);
        }
        /// <summary>
        /// All fields are filled by Load during the base constructor; the field initialisers have
        /// already run, so the defaults above hold until a tag overrides them.
        /// </summary>
        public TemplateShipData(System.IO.StreamReader reader) : base(reader) { }
        protected override void Save(System.IO.StreamWriter writer)
        {
            base.Save(writer);
            // base.Save writes MASS before METAL_REQ, so on reload a saved positive mass stands,
            // and only a mass of 0 or less is replaced by the metal requirement.
            writer.WriteLine("HULL:\t" + mHull);
            writer.WriteLine("MAX_WEAPONS:\t" + mMaxWeapons);
            writer.WriteLine("CARGO_CAPACITY:\t" + mCargoCapacity);
            writer.WriteLine("METAL_REQ:\t" + mMetalRequirement);
            writer.WriteLine("ELECTRONICS_REQ:\t" + mElectronicRequirement);
            writer.WriteLine("MACHINERY_REQ:\t" + mMachineryRequirement);
            // Colours are stored as packed uint and points as a count followed by that many "X\tY"
            // lines, which Load reads back in the same order.
            writer.WriteLine("ENGINE_COLOUR:\t" + mEngineColour.PackedValue);
            writer.WriteLine("ENGINE_POINTS:\t" + mEnginePoints.Length);
            foreach(Vector2 point in mEnginePoints)
            {
                // Each point is one line of X and Y separated by a tab, matching the tab split in
                // Load.
                writer.WriteLine(point.X.ToString() + '\t' + point.Y.ToString());
            }
            writer.WriteLine("LIGHT_COLOUR:\t" + mLightColour.PackedValue);
            writer.WriteLine("LIGHT_POINTS:\t" + mLightPoints.Length);
            foreach (Vector2 point in mLightPoints)
            {
                writer.WriteLine(point.X.ToString() + '\t' + point.Y.ToString());
            }
        }

        protected override void Load(string[] line, System.IO.StreamReader reader)
        {
            // Own tags are handled here; every other tag, including the base fields, falls to the
            // default branch and ItemData.Load.
            switch (line[0])
            {
                case "HULL:":
                    mHull = int.Parse(line[1]);
                    break;
                case "MAX_WEAPONS:":
                    mMaxWeapons = int.Parse(line[1]);
                    break;
                case "CARGO_CAPACITY:":
                    mCargoCapacity = int.Parse(line[1]);
                    break;
                case "METAL_REQ:":
                    mMetalRequirement = int.Parse(line[1]);
                    // Mass falls back to the metal requirement when no positive mass has been read
                    // yet, so a MASS line after METAL_REQ overrides it.
                    if (Mass <= 0)
                    {
                        Mass = mMetalRequirement;
                    }
                    break;
                case "ELECTRONICS_REQ:":
                    mElectronicRequirement = int.Parse(line[1]);
                    break;
                case "MACHINERY_REQ:":
                    mMachineryRequirement = int.Parse(line[1]);
                    break;
                case "ENGINE_POINTS:":
                    // The count sizes the array, then exactly that many following lines are read
                    // straight from the reader, outside the StorableData loop. If a point line
                    // fails to parse, the exception ends this case and the remaining points stay
                    // (0, 0). Any unread point lines then reach Load as ordinary lines, where they
                    // match no tag.
                    mEnginePoints = new Vector2[int.Parse(line[1])];
                    for (int i = 0; i < mEnginePoints.Length; i++)
                    {
                        string[] pointText = reader.ReadLine().Split('\t');
                        mEnginePoints[i] = new Vector2(float.Parse(pointText[0]), float.Parse(pointText[1]));
                    }
                    break;
                case "ENGINE_COLOUR:":
                    // Color is a struct held in a field, so setting PackedValue here changes the
                    // stored colour in place, restoring the value that Save wrote as PackedValue.
                    mEngineColour.PackedValue = uint.Parse(line[1]);
                    break;
                case "LIGHT_POINTS:":
                    mLightPoints = new Vector2[int.Parse(line[1])];
                    for (int i = 0; i < mLightPoints.Length; i++)
                    {
                        string[] pointText = reader.ReadLine().Split('\t');
                        mLightPoints[i] = new Vector2(float.Parse(pointText[0]), float.Parse(pointText[1]));
                    }
                    break;
                case "LIGHT_COLOUR:":
                    mLightColour.PackedValue = uint.Parse(line[1]);
                    break;
                default:
                    base.Load(line, reader);
                    break;
            }
        }
        /// <summary>
        /// This is the header written by GetSaveData; it must equal the TEMPLATESHIP_DATA case in
        /// ItemData.GetItemData for the record to load back as this type.
        /// </summary>
        public override string GetDataName()
        {
            return "TEMPLATESHIP_DATA";
        }

        /// <summary>
        /// This lists mHull rather than Hull, so specialisation bonuses do not show here; e.g. hull
        /// 200 at level 2 still reads "200 Hull" while Hull returns 212.
        /// </summary>
        public override string GetDataString()
        {
            string str = string.Empty;
            str += Name + '\n' + '\n';
            str += Mass.ToString("#,##0") + "T" + '\n';
            str += mHull.ToString("#,##0") + " Hull" + '\n';
            str += mCargoCapacity.ToString("#,##0") + "m" + '³' + '\n';
            str += mMaxWeapons + " Max Weapons" + '\n';

            str += '\n';

            str += mElectronicRequirement.ToString("#,##0") + "m" + '³' + " Electricals" + '\n';
            str += mMachineryRequirement.ToString("#,##0") + "m" + '³' + " Machinery" + '\n';
            str += mMetalRequirement.ToString("#,##0") + "m" + '³' + " Metals";
            return str;
        }
        public override bool CanUseItem(PlayerData player)
        {
            // Usable only when player level reaches PointRequirement.
            return PointRequirement <= player.Level;
        }
        public override GameObject GetObjectFromData()
        {
            // The active ship data gets this template's mass, its base hull without the
            // specialisation bonus, and a reference to the template itself.
            return new SpaceShip(new ActiveShipData(this.Mass, mHull, this), "Unknown", null);
        }

        /// <summary>
        /// Cost and specialisation rank are not copied: the constructor gives the clone cost 0 and
        /// rank 0, and the point arrays come from the copying properties.
        /// </summary>
        public override ItemData Clone()
        {
            // Passes the specialised Hull as the clone's base hull, so bonuses stack on the copy
            // while its level restarts at 0.
            return new TemplateShipData(this.Mass, this.Hull,this.MaxWeapons, this.CargoCapacity, this.Name, this.SpritePath, this.MetalRequirement, this.ElectronicRequirement, this.MachineryRequirement, this.PointRequirement, this.EnginePoints, mEngineColour, this.LightPoints, mLightColour);
        }

        /// <summary>
        /// Rank thresholds per level: rank 1 reaches level 1, rank 10 level 2 and rank 100 level 3,
        /// with at most one level gained per assignment of SpecialisationRank.
        /// </summary>
        public override int[] SpecialisationRanks()
        {
            return new int[] { 1, 10, 100 };
        }

        /// <summary>
        /// Weights each metal's share of metalReq: iron 1, aluminium 0.5, tungsten 2. E.g. total
        /// 100 with 50 iron and 50 tungsten out of 100 gives 50 + 100 = 150. A metalReq of 0 gives
        /// infinite or NaN shares.
        /// </summary>
        public static int GetHullValue(int hullTotal, int metalReq, int iron, int aluminium, int tungsten)
        {
            // Each count is cast to float before dividing, since integer division would turn 50 of
            // 100 into 0.
            return GetHullValue(hullTotal, (float)iron / (float)metalReq, (float)aluminium / (float)metalReq, (float)tungsten / (float)metalReq);
        }
        /// <summary>
        /// The shares need not sum to 1, and the total is rounded once at the end, e.g. 200 hull
        /// with 0.5 iron and 0.5 aluminium gives 100 + 50 = 150.
        /// </summary>
        public static int GetHullValue(int hullTotal, float ironPercent, float aluminiumPercent, float tungstenPercent)
        {
            float floatTotal = 0;
            floatTotal += hullTotal * ironPercent * 1.0f;
            floatTotal += hullTotal * aluminiumPercent * 0.5f;
            floatTotal += hullTotal * tungstenPercent * 2.0f;
            return (int)System.Math.Round(floatTotal);
        }
        /// <summary>
        /// Shares are computed as in the hull overload and weighted the same way, e.g. mass 40,
        /// metalReq 40 and all tungsten gives 80.
        /// </summary>
        public static int GetMassValue(int massTotal, int metalReq, int iron, int aluminium, int tungsten)
        {
            return GetHullValue(massTotal, (float)iron / (float)metalReq, (float)aluminium / (float)metalReq, (float)tungsten / (float)metalReq);
        }
        /// <summary>
        /// Uses the same weights as the hull calculation, iron 1, aluminium 0.5 and tungsten 2,
        /// e.g. mass 30 with an aluminium share of 1 gives 15.
        /// </summary>
        public static int GetMassValue(int massTotal, float ironPercent, float aluminiumPercent, float tungstenPercent)
        {
            float floatTotal = 0;
            floatTotal += massTotal * ironPercent * 1.0f;
            floatTotal += massTotal * aluminiumPercent * 0.5f;
            floatTotal += massTotal * tungstenPercent * 2.0f;
            // Math.Round rounds halves to the even integer, so a total of 12.5 gives 12 and 13.5
            // gives 14.
            return (int)System.Math.Round(floatTotal);
        }
    }
}
