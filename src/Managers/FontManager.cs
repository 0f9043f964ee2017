/*
 * Loads each listed font family once as a small and a big SpriteFont and hands the pair out by
 * family name. Load must run before GetFont, and Dispose only empties the lookup, so GetFont after
 * it, like GetFont with any unlisted name, throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
namespace SpaceSalvagerBeta.Managers
{
	public static class FontManager
	{
		public struct SpriteFontManager
		{
			private SpriteFont mSmall, mBig;
			public SpriteFont Small{ get { return mSmall;}}
			public SpriteFont Big{ get { return mBig;}}
			/// <summary>
			/// For a path that combines Fonts and Consolas, this loads the assets Consolas_small
			/// and Consolas_big from that folder.
			/// </summary>
			public SpriteFontManager(string fullpath, ContentManager content)
			{
				mSmall = content.Load<SpriteFont> (fullpath+"_small");
				mBig = content.Load<SpriteFont> (fullpath+"_big");
			}
		}

		private static Dictionary<string, SpriteFontManager> mFonts;

		public static void Load(Game game)
		{
			mFonts = new Dictionary<string, SpriteFontManager> ();
			string[] names = new string[] {
				"Arial_Standard",
				"Arial_Title",
				"QuartzMS",
				"Spaceworm_Map",
				"Spaceworm_Title",
				"Consolas",
				"QuartzMS_Title"
			};
			foreach (string name in names)
			{
				mFonts.Add(name, new SpriteFontManager(Path.Combine("Fonts",name),game.Content));
			}
		}
		public static void Dispose()
		{
			mFonts.Clear ();
		}
		public static SpriteFontManager GetFont(string font)
		{
			return mFonts [font];
		}
	}
}
