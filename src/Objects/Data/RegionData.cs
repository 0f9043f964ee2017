/*
 * Stores one map region's display data (name, image position, description, label and icon
 * positions, colour and a list of map points) and converts it to and from a tagged text format.
 * Values come either from the full constructor or from the reader constructor through the base
 * class, whose Save and Load hooks this class overrides. Each field is one line: a tag, then
 * tab-separated values. Map points follow their count line, one per line, and Load reads them from
 * the reader itself.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace SpaceSalvagerBeta.Objects.Data
 {
    public class RegionData: StorableData
     {
        private string mName;
        private Point mImageLocation;
        private Vector2 mNameLocation,
                        mIconLocation;
        private string mDescription;
        private Color mColour;
        /// <summary>
        /// Each entry becomes one line of Item1, X, Y and Item3, separated by tabs.
        /// </summary>
        private Tuple<string, Point, string>[] mMapPoints;        

        public string Name { get { return mName; } }
        public Point ImageLocation { get { return mImageLocation; } }
        public Vector2 NameLocation { get { return mNameLocation; } }
        public Vector2 IconLocation { get { return mIconLocation; } }
        public string Description { get { return mDescription; } }
        public Color Colour { get { return mColour; } }
        /// <summary>
        /// Hands out a new array on each call, so callers can't replace the stored entries; the
        /// tuples themselves are shared, and Tuple is immutable.
        /// </summary>
        public Tuple<string, Point, string>[] MapPoints
         {
            get
             {
                Tuple<string, Point, string>[] copy = new Tuple<string, Point, string>[mMapPoints.Length];

                mMapPoints.CopyTo(copy, 0);

                return copy;
             }
         }

        /// <summary>
        /// Sets nothing itself; fields come only from what the base constructor does with the
        /// reader. A tag never seen leaves its field at the default, and a missing MAP_POINTS
        /// leaves mMapPoints null.
        /// </summary>
        public RegionData(System.IO.StreamReader reader) : base(reader)
         {
            return;
         }
        public RegionData(string name, Point image_location, string description, Vector2 name_location, Vector2 icon_location, Color colour, Tuple<string, Point, string>[] map_points)
         {
            mName = name;
            mImageLocation = image_location;
            mDescription = description;
            mNameLocation = name_location;
            mIconLocation = icon_location;
            mColour = colour;
            // Copies the caller's array so later edits to it don't reach this region.
            mMapPoints = new Tuple<string, Point, string>[map_points.Length];
            map_points.CopyTo(mMapPoints, 0);

            return;
         }

        protected override void Save(System.IO.StreamWriter writer)
         {
            writer.WriteLine("NAME:\t" + mName);
            writer.WriteLine("IMAGE_LOCATION:\t" + mImageLocation.X + '\t' + ImageLocation.Y);
            writer.WriteLine("DESCRIPTION:\t" + mDescription);
            writer.WriteLine("NAME_LOCATION:\t" + mNameLocation.X + '\t' + mNameLocation.Y);
            writer.WriteLine("ICON_LOCATION:\t" + mIconLocation.X + '\t' + mIconLocation.Y);
            writer.WriteLine("COLOUR:\t" + mColour.R + '\t' + mColour.G + '\t' + mColour.B + '\t' + mColour.A);
            // Only the count goes on this line; the points follow, one line each, which is the
            // layout Load's MAP_POINTS case reads back.
            writer.WriteLine("MAP_POINTS:\t" + mMapPoints.Length);

            foreach(Tuple<string, Point, string> point in mMapPoints)
             {
                writer.WriteLine(point.Item1 + '\t' + point.Item2.X + '\t' + point.Item2.Y + '\t' + point.Item3);
             }
            return;
         }
        protected override void Load(string[] line, System.IO.StreamReader reader)
         {
            // Unknown tags match no case and are ignored; a known tag with too few fields throws
            // on the index.
            switch (line[0])
             {
                case "NAME:":
                    {
                        mName = line[1];
                        break;
                    }
                case "IMAGE_LOCATION:":
                    {
                        mImageLocation = new Point(int.Parse(line[1]), int.Parse(line[2]));
                        break;
                    }
                case "DESCRIPTION:":
                    {
                        mDescription = line[1];
                        break;
                    }
                case "NAME_LOCATION:":
                    {
                        mNameLocation = new Vector2(float.Parse(line[1]), float.Parse(line[2]));
                        break;
                    }
                case "ICON_LOCATION:":
                    {
                        mIconLocation = new Vector2(float.Parse(line[1]), float.Parse(line[2]));
                        break;
                    }
                case "COLOUR:":
                    {
                        // mColour is a struct field, so each assignment changes the stored colour
                        // in place.
                        mColour.R = byte.Parse(line[1]);
                        mColour.G = byte.Parse(line[2]);
                        mColour.B = byte.Parse(line[3]);
                        mColour.A = byte.Parse(line[4]);
                        break;
                    }
                case "MAP_POINTS:":
                    {
                        mMapPoints = new Tuple<string, Point, string>[int.Parse(line[1])];

                        // Consumes exactly the stated number of lines, e.g. "MAP_POINTS:\t2" reads
                        // the next two; if the stream ends first, ReadLine returns null and Split
                        // throws.
                        for(int i = 0; i < mMapPoints.Length; i += 1)
                         {
                            line = reader.ReadLine().Split('\t');

                            mMapPoints[i] = new Tuple<string, Point, string>(line[0], new Point(int.Parse(line[1]), int.Parse(line[2])), line[3]);
                         }
                        break;
                    }
             }
            return;
         }
        public override string GetDataName()
         {
            return @"REGION_DATA";
         }
     }
 }
