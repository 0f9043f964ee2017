/*
 * Loads every sprite sheet, full texture and shader effect once through the content pipeline into
 * static dictionaries, then answers lookups by name. Each sprite sheet pairs a texture with a
 * tab-separated data file that lists named regions, including optional animation grids, and each
 * sheet is retried up to DataManager.MaxTries times. Load must run before any lookup, and Dispose
 * clears the sprite dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceSalvagerBeta.Managers
{
    public static class TextureManager
    {
        /*
         * Holds every sprite (from sprite sheets and full textures) and shader effect used by the game, keyed by name.
         */
        private static Dictionary<string, SpriteData> mTextureMaps;
        private static Dictionary<string, Effect> mEffects;

        public static void Load(Game game)
        {
            mEffects = new Dictionary<string, Effect>();
            mTextureMaps = new Dictionary<string, SpriteData>();

            //Load sprite sheets, giving each a few attempts.
            string[] maps = new string[] { "sprites", "bridge_sheet", "salvage_sheet", "asteroid_sheet" };
            foreach (string map in maps)
            {
                // A sheet that fails every attempt is simply absent, and looking up its sprites
                // later throws.
                for (int attempt = 0; attempt < DataManager.MaxTries; attempt++)
                    if (LoadTextureMap(ref mTextureMaps, game.Content, Path.Combine("TextureMaps", map)))
                        break;
            }

            //Load full textures.
            string[] textures = new string[] { "dustfield", "overlayer", "starfield", "station_background", "station_sheet" };
            foreach (string name in textures)
            {
                Texture2D texture = LoadTexture(game.Content, Path.Combine("FullTextures", name));
                // Full textures use their whole bounds as both source and frame; Add throws if a
                // sheet already supplied the same name.
                mTextureMaps.Add(name, new SpriteData(texture, texture.Bounds, texture.Bounds));
            }

            //Load effects.
            string[] effects = new string[] { "Reduction_Effect", "ResolveShadows_Effect", "Bloom_Effect", "Glow_Effect" };
            foreach (string name in effects)
                mEffects.Add(name, game.Content.Load<Effect>(Path.Combine("Effects", name)));
        }

        public static void Dispose()
        {
            if (mTextureMaps != null)
                mTextureMaps.Clear();
        }

        public static Texture2D GetSpriteData(string name, out Rectangle source, out Rectangle frame)
        {
            // An unknown name throws KeyNotFoundException from the dictionary indexer.
            frame = mTextureMaps[name].Frame;
            source = mTextureMaps[name].Source;
            return mTextureMaps[name].RootTexture;
        }

        public static Texture2D GetSprite(string name)
        {
            Rectangle unused = Rectangle.Empty;
            // The same variable receives both rectangles and is then discarded, so only the
            // texture is returned.
            return GetSpriteData(name, out unused, out unused);
        }

        public static Effect GetEffect(string name)
        {
            return mEffects[name];
        }

        public static IEnumerable<string> ForEachTexture()
        {
            // Keys are yielded lazily, so changing the dictionary while a caller is still
            // enumerating throws.
            foreach (string name in mTextureMaps.Keys)
                yield return name;
        }

        private static bool LoadTextureMap(ref Dictionary<string, SpriteData> dictionary, ContentManager content, string filepath)
        {
            string dataPath = Path.Combine(content.RootDirectory, filepath);
            Texture2D texture = LoadTexture(content, filepath);
            // The texture and the stream are opened before the try block, so failures there
            // propagate out of the retry loop instead of returning false.
            StreamReader reader = DataManager.GetStream(dataPath + "_data.txt");

            try
            {
                //Each line: name, x, y, width, height and optionally the column and row counts.
                while (!reader.EndOfStream)
                {
                    string[] values = reader.ReadLine().Split(new char[] { '\t' });
                    // Lines with fewer than five fields or with non-numeric values throw here, and
                    // the catch turns that into a failed attempt.
                    Rectangle source = new Rectangle(int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]), int.Parse(values[4]));

                    Rectangle? frame = null;
                    if (values.Length > 6)
                    {
                        Point frames = new Point(int.Parse(values[5]), int.Parse(values[6]));
                        // Example: a 256 by 128 region with 4 columns and 2 rows gives a 64 by 64
                        // frame at the region's top-left corner. Lines without both counts leave
                        // the frame null.
                        frame = new Rectangle(source.X, source.Y, (int)Math.Floor((float)source.Width / (float)frames.X), (int)Math.Floor((float)source.Height / (float)frames.Y));
                    }

                    // Entries added by an earlier failed attempt are skipped rather than added
                    // again, so a retry doesn't throw on duplicate names; the first definition of
                    // a name wins.
                    if (!dictionary.ContainsKey(values[0]))
                        dictionary.Add(values[0], new SpriteData(texture, source, frame));
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                reader.Dispose();
            }
        }

        private static Texture2D LoadTexture(ContentManager content, string filepath)
        {
            return content.Load<Texture2D>(filepath);
        }

        private struct SpriteData
        {
            private Texture2D mRootTexture;
            private Rectangle mSource;
            private Rectangle mFrame;

            public Texture2D RootTexture { get { return mRootTexture; } }
            public Rectangle Source { get { return mSource; } }
            public Rectangle Frame { get { return mFrame; } }

            public SpriteData(Texture2D texture, Rectangle? source, Rectangle? frame)
            {
                mRootTexture = texture;

                if (source.HasValue)
                    mSource = source.Value;
                else
                    mSource = texture.Bounds;

                // The frame falls back first to the given frame, then to the source, then to the
                // full texture.
                if (frame.HasValue)
                    mFrame = frame.Value;
                else if (source.HasValue)
                    mFrame = source.Value;
                else
                    mFrame = texture.Bounds;
            }
        }
    }
}
