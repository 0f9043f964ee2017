// Writes the placeholder content the game loads (sprite sheets and their maps, full textures,
// fonts, sounds and effects) into the Content folder given as the first argument, as XNB files in
// the MonoGame 3.8 DesktopGL layout. Run: dotnet run --file tools/ContentGen.cs -- "<out>/Content"
// The art is plain shapes; the same input always gives the same bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// The Content folder to write into; every asset path below is relative to it, and a missing
// argument throws.
string root = args[0];

// Sprite sheets ---------------------------------------------------------------------------------
Sheet sprites = new Sheet(256, 256);
// Each sprite is placed by hand in the 256x256 sheet. Plot overwrites pixels, so overlapping
// rectangles would clobber each other, and the map would still list both.
sprites.Add("fuzzy_circle", 0, 0, 64, 64, Shapes.Glow);
sprites.Add("explosion", 64, 0, 64, 64, Shapes.Glow);
sprites.Add("smoke", 128, 0, 64, 64, Shapes.Glow);
sprites.Add("filled_circle", 192, 0, 64, 64, Shapes.Disc);
sprites.Add("dashed_circle", 0, 64, 64, 64, Shapes.Dashed);
// The optional colour is 0xRRGGBB; sprites without one are white, the default in Add.
sprites.Add("planet 00", 64, 64, 64, 64, Shapes.Disc, 0x503C3C);
sprites.Add("planet 01", 128, 64, 64, 64, Shapes.Disc, 0x3C5040);
sprites.Add("planet 02", 192, 64, 64, 64, Shapes.Disc, 0x403C58);
sprites.Add("Lorry_1", 0, 128, 64, 32, Shapes.Lorry);
sprites.Add("Fighter_1", 64, 128, 48, 32, Shapes.Triangle);
sprites.Add("Cruiser_1", 112, 128, 80, 48, Shapes.Wedge);
sprites.Add("tractor_beam", 192, 128, 32, 8, Shapes.Box);
sprites.Add("Mass Drivers Bullets", 224, 128, 8, 8, Shapes.Disc);
// A 4x1 strip of 12x12 frames (48 / 4 by 12 / 1), each frame turned 0.4 rad further than the one
// before.
sprites.Add("Plasma Cannons Bullets", 192, 144, 48, 12, Shapes.Disc, 0xFFFFFF, 4, 1);
sprites.Add("mouse_0", 0, 176, 16, 16, Shapes.Pointer);
sprites.Add("TriangleBlue", 16, 176, 16, 16, Shapes.Up, 0x508CFF);
sprites.Add("TriangleGreen", 32, 176, 16, 16, Shapes.Up, 0x50DC50);
sprites.Add("TriangleWhite", 48, 176, 16, 16, Shapes.Up);
sprites.Add("TriangleRed", 64, 176, 16, 16, Shapes.Up, 0xE63C3C);
sprites.Add("Arrow", 80, 176, 16, 16, Shapes.Triangle);
sprites.Add("Cross Hair", 0, 192, 32, 32, Shapes.CrossHair);
sprites.Add("asteroid_icon", 32, 192, 32, 32, Shapes.Disc);
sprites.Add("barren_icon", 64, 192, 32, 32, Shapes.Ring);
sprites.Add("salvage_icon", 96, 192, 32, 32, Shapes.Square);
sprites.Add("pirate_icon", 128, 192, 32, 32, Shapes.Triangle);
sprites.Add("Galaxy1", 160, 192, 32, 32, Shapes.Galaxy);
sprites.Add("Inner Ring", 192, 192, 32, 32, Shapes.Ring);
sprites.Add("Outer Ring", 224, 192, 32, 32, Shapes.Dashed);
sprites.Add("EngineThumb", 0, 224, 32, 32, Shapes.Triangle);
sprites.Add("ShieldThumb", 32, 224, 32, 32, Shapes.Ring);
sprites.Add("MassDriverThumb", 64, 224, 32, 32, Shapes.Disc);
sprites.Add("LaserThumb", 96, 224, 32, 32, Shapes.Bar);
sprites.Add("PlasmaCannonThumb", 128, 224, 32, 32, Shapes.Glow);
sprites.Add("MetalThumb", 160, 224, 32, 32, Shapes.Square);
sprites.Add("MechThumb", 192, 224, 32, 32, Shapes.Plus);
sprites.Add("ElectronicsThumb", 224, 224, 32, 32, Shapes.Diamond);
// Writes TextureMaps/sprites.xnb and TextureMaps/sprites_data.txt.
sprites.Save(root, "sprites");

// The whole bridge texture is white: the gate animates over all of it and Blank's root texture
// is drawn whole.
Sheet bridge = new Sheet(160, 160);
// A 5x5 grid of 32x32 frames covering the whole canvas. A Box is 1 everywhere whatever the turn,
// so all 25 frames stay solid white.
bridge.Add("bridge_sheet", 0, 0, 160, 160, Shapes.Box, 0xFFFFFF, 5, 5);
// Blank reuses the top-left 4x4 corner of the first frame; drawing it white again changes no
// pixel, it only adds a map line.
bridge.Add("Blank", 0, 0, 4, 4, Shapes.Box);
bridge.Save(root, "bridge_sheet");

Sheet salvage = new Sheet(128, 128);
// A 2x2 grid of 64x64 frames. Each square spans 70% of its frame, and later frames are turned
// further, so the corners rotate between frames.
salvage.Add("salvage_sheet", 0, 0, 128, 128, Shapes.Square, 0xB4B4BE, 2, 2);
salvage.Save(root, "salvage_sheet");

Sheet asteroid = new Sheet(128, 128);
asteroid.Add("asteroid_sheet", 0, 0, 128, 128, Shapes.Rock, 0x968C82, 2, 2);
asteroid.Save(root, "asteroid_sheet");

// Full textures ---------------------------------------------------------------------------------
Canvas logo = new Canvas(256, 64);
// Frame inks only the edges. On 256x64 the 0.03 side band is about 3.8 px and the 0.1 top and
// bottom band about 3.2 px, giving a nearly even border.
logo.Draw(0, 0, 256, 64, 0, Shapes.Frame, 0xFFFFFF);
Xnb.Texture(root, "FullTextures/logo", logo);
// Both dot fields start from seed 1, so every run yields identical bytes; dustfield has half as
// many dots, each 2x2.
Xnb.Texture(root, "FullTextures/starfield", Canvas.Dots(256, 256, 80, 1, 1));
Xnb.Texture(root, "FullTextures/dustfield", Canvas.Dots(256, 256, 40, 2, 2));
// Left untouched, so every byte is zero and the 4x4 texture is fully transparent.
Xnb.Texture(root, "FullTextures/overlayer", new Canvas(4, 4));
Canvas background = new Canvas(64, 36);
background.Draw(0, 0, 64, 36, 0, Shapes.Box, 0x101420);
Xnb.Texture(root, "FullTextures/station_background", background);
Canvas station = new Canvas(128, 256);
// Two discs stacked in the 128x256 canvas. The small white disc at (48, 176) lies inside the lower
// disc and, drawn last, overwrites its centre.
station.Draw(0, 0, 128, 128, 0, Shapes.Disc, 0x9A9AA8);
station.Draw(0, 128, 128, 128, 0, Shapes.Disc, 0xB0B0BE);
station.Draw(48, 176, 32, 32, 0, Shapes.Disc, 0xFFFFFF);
Xnb.Texture(root, "FullTextures/station_sheet", station);

// Fonts: one hand-made 5x8 bitmap, scaled 2x for _small and 4x for _big ------------------------
foreach (string name in new string[] { "Arial_Standard", "Arial_Title", "QuartzMS", "QuartzMS_Title", "Spaceworm_Title", "Consolas", "Spaceworm_Map" })
{
    // Every family name gets the same glyphs; only the scale differs, 2 for _small and 4 for _big.
    Xnb.Font(root, "Fonts/" + name + "_small", 2);
    Xnb.Font(root, "Fonts/" + name + "_big", 4);
}

// Sounds: 0.1 s of silence each ----------------------------------------------------------------
List<string> sounds = new List<string> { "Music/NoAction_01", "Music/NoAction_02", "Music/High_Action", "Music/Low_Action", "Music/Menu_Music" };
// Adds Stinger-00 through Stinger-04.
for (int i = 0; i < 5; i++)
{
    sounds.Add("Music/Stinger-0" + i);
}
// The names are split on single spaces, so a doubled space would add an empty name and an asset
// called Effects/.
foreach (string effect in ("credits_change construction level_up beep click mass_driver laser plasma_cannon shield_collision alarm clink_0 clink_1 clink_2 " +
    "jumpgate_ambient jumping_0 jumping_1 destruction_large destruction_small destruction_medium impact_shield_small impact_shield_medium " +
    "impact_armour_large impact_armour_medium impact_armour_small engine_medium engine_small impact_shield_large").Split(' '))
{
    sounds.Add("Effects/" + effect);
}
foreach (string sound in sounds)
{
    // Every sound gets the same body; only the asset path differs.
    Xnb.Write(root, "Sounds/" + sound, new string[] { Xnb.Readers + "SoundEffectReader" }, w =>
    {
        // 18 is the byte count of the header fields that follow: 2 + 2 + 4 + 4 + 2 + 2 + 2.
        w.Write(18);
        w.Write((ushort)1);
        w.Write((ushort)1);
        w.Write(22050);
        w.Write(44100);
        w.Write((ushort)2);
        w.Write((ushort)16);
        w.Write((ushort)0);
        // 4410 zero bytes at the 44100 bytes a second written above last 0.1 s, which is 2205
        // two-byte samples.
        w.Write(4410);
        w.Write(new byte[4410]);
        w.Write(0);
        // 2205 matches the sample count above, and 100 is the same 0.1 s in milliseconds.
        w.Write(2205);
        w.Write(100);
    });
}

// Effects: ResolveShadows passes copy their input, except DrawShadows (white) and
// BlurVerticallyAndAttenuate (radial falloff), so lit scenes are not black ----------------------
Xnb.Effect(root, "Reduction_Effect", 0x5E0001, new string[] { "SourceTexture", "TextureDimensions" }, 1, 0,
    new string[] { "HorizontalReduction", "Copy" }, new int[] { 0, 0 });
// renderTargetSize (index 0) is the Vector2 and InputTexture (index 1) is the sampled texture.
// DrawShadows uses pixel shader 1 (white), BlurVerticallyAndAttenuate uses 2 (falloff), and the
// other three copy.
Xnb.Effect(root, "ResolveShadows_Effect", 0x5E0002, new string[] { "renderTargetSize", "InputTexture", "ShadowMapTexture" }, 0, 1,
    new string[] { "ComputeDistances", "Distort", "DrawShadows", "BlurHorizontally", "BlurVerticallyAndAttenuate" }, new int[] { 0, 0, 1, 0, 2 });
// A vector index of -1 matches no parameter, so SourceTexture is written as a texture and sampled
// as index 0.
Xnb.Effect(root, "Bloom_Effect", 0x5E0003, new string[] { "SourceTexture" }, -1, 0, new string[] { "Copy" }, new int[] { 0 });
Xnb.Effect(root, "Glow_Effect", 0x5E0004, new string[] { "SourceTexture" }, -1, 0, new string[] { "Copy" }, new int[] { 0 });

/// <summary>
/// Alpha of each placeholder shape at (u, v), both running from -1 to 1 across the box.
/// </summary>
static class Shapes
{
    public static float Box(float u, float v) => 1;
    /// <summary>
    /// Pixels whose centre falls inside the unit circle are fully opaque, so the disc touches all
    /// four sides of its box.
    /// </summary>
    public static float Disc(float u, float v) => u * u + v * v <= 1 ? 1 : 0;
    public static float Glow(float u, float v)
    {
        // Alpha falls from 1 at the centre to 0 at radius 1 and is squared, so at half radius it
        // is 0.25.
        float d = Math.Max(0, 1 - MathF.Sqrt(u * u + v * v));
        return d * d;
    }
    /// <summary>
    /// Keeps radii from 0.75 to 1, since 0.5625 is 0.75 squared.
    /// </summary>
    public static float Ring(float u, float v) => u * u + v * v <= 1 && u * u + v * v >= 0.5625f ? 1 : 0;
    /// <summary>
    /// Atan2 × 8 / π splits the full turn into 16 sectors; only the even ones are kept, leaving 8
    /// dashes of the ring.
    /// </summary>
    public static float Dashed(float u, float v) => Ring(u, v) * (((int)MathF.Floor(MathF.Atan2(v, u) * 8 / MathF.PI) & 1) == 0 ? 1 : 0);
    /// <summary>
    /// The dashed ring plus a solid core of radius 1/3, because the coordinates are tripled.
    /// </summary>
    public static float Galaxy(float u, float v) => Math.Max(Dashed(u, v), Disc(u * 3, v * 3));
    public static float Square(float u, float v) => Math.Abs(u) <= 0.7f && Math.Abs(v) <= 0.7f ? 1 : 0;
    /// <summary>
    /// Only the outer band of the box is inked: |u| ≥ 0.97 on the sides and |v| ≥ 0.9 on the top
    /// and bottom.
    /// </summary>
    public static float Frame(float u, float v) => Math.Abs(u) >= 0.97f || Math.Abs(v) >= 0.9f ? 1 : 0;
    public static float Bar(float u, float v) => Math.Abs(v) <= 0.2f ? 1 : 0;
    public static float Plus(float u, float v) => Math.Min(Math.Abs(u), Math.Abs(v)) <= 0.25f && Math.Max(Math.Abs(u), Math.Abs(v)) <= 0.9f ? 1 : 0;
    public static float Diamond(float u, float v) => Math.Abs(u) + Math.Abs(v) <= 1 ? 1 : 0;
    /// <summary>
    /// Full height at u = -1, narrowing to a point at u = 1, so it points right.
    /// </summary>
    public static float Triangle(float u, float v) => Math.Abs(v) <= (1 - u) * 0.5f ? 1 : 0;
    /// <summary>
    /// Swapping the axes turns Triangle so the wide edge is at v = 1 and the point at v = -1; v
    /// grows down the canvas, so it points up.
    /// </summary>
    public static float Up(float u, float v) => Triangle(-v, u);
    public static float Wedge(float u, float v) => Math.Abs(v) <= 0.3f + (1 - u) * 0.35f ? 1 : 0;
    /// <summary>
    /// Half height is 0.8 up to u = 0.5, then 1.6 × (1 - u): still 0.8 at u = 0.5, so there is no
    /// step, and 0 at the front edge.
    /// </summary>
    public static float Lorry(float u, float v) => Math.Abs(v) <= (u < 0.5f ? 0.8f : 1.6f * (1 - u)) ? 1 : 0;
    /// <summary>
    /// Kept where u ≤ v and u + v ≤ 0.6, which puts the tip at the top-left corner (-1, -1).
    /// </summary>
    public static float Pointer(float u, float v) => u <= v && u + v <= 0.6f ? 1 : 0;
    /// <summary>
    /// The ring plus two lines within 0.07 of either axis.
    /// </summary>
    public static float CrossHair(float u, float v) => Math.Max(Ring(u, v), Math.Min(Math.Abs(u), Math.Abs(v)) <= 0.07f ? 1 : 0);
    /// <summary>
    /// Radius 0.8 varying by ±0.15 with five lobes around the turn.
    /// </summary>
    public static float Rock(float u, float v) => MathF.Sqrt(u * u + v * v) <= 0.8f + 0.15f * MathF.Cos(5 * MathF.Atan2(v, u)) ? 1 : 0;
}

/// <summary>
/// A premultiplied RGBA (SurfaceFormat.Color) image.
/// </summary>
class Canvas
{
    public readonly int Width, Height;
    /// <summary>
    /// Four bytes per pixel, R, G, B, A, row by row from the top-left; a new canvas is all zeros,
    /// so it is transparent.
    /// </summary>
    public readonly byte[] Pixels;

    public Canvas(int width, int height)
    {
        Width = width;
        Height = height;
        Pixels = new byte[width * height * 4];
    }

    /// <summary>
    /// Fills the box with the shape in the colour 0xRRGGBB, turned by the given angle.
    /// </summary>
    public void Draw(int x, int y, int w, int h, float angle, Func<float, float, float> shape, int rgb)
    {
        float cos = MathF.Cos(angle), sin = MathF.Sin(angle);
        for (int py = 0; py < h; py++)
        {
            for (int px = 0; px < w; px++)
            {
                // Maps pixel centres onto -1..1: for w = 4, px 0 gives -0.75 and px 3 gives 0.75,
                // so the shape never samples the exact edge.
                float u = (px + 0.5f) / w * 2 - 1, v = (py + 0.5f) / h * 2 - 1;
                // Rotates the sample point by angle before asking the shape, which turns the drawn
                // shape within its box.
                float a = shape(u * cos + v * sin, v * cos - u * sin);
                // Zero alpha leaves the existing pixel alone, so only inked parts replace earlier
                // drawing.
                if (a > 0)
                {
                    Plot(x + px, y + py, rgb, a);
                }
            }
        }
    }

    /// <summary>
    /// Overwrites the pixel rather than blending. There is no bounds check, so the caller must keep
    /// the point inside the canvas.
    /// </summary>
    public void Plot(int x, int y, int rgb, float alpha)
    {
        int i = (y * Width + x) * 4;
        // Channels are premultiplied by alpha: red 0x50 (80) at alpha 0.5 is stored as 40.
        Pixels[i] = (byte)Math.Round((rgb >> 16 & 255) * alpha);
        Pixels[i + 1] = (byte)Math.Round((rgb >> 8 & 255) * alpha);
        Pixels[i + 2] = (byte)Math.Round((rgb & 255) * alpha);
        Pixels[i + 3] = (byte)Math.Round(255 * alpha);
    }

    /// <summary>
    /// A transparent image with a fixed pseudo-random scatter of white dots of the given size.
    /// </summary>
    public static Canvas Dots(int width, int height, int count, int size, uint seed)
    {
        Canvas canvas = new Canvas(width, height);
        for (int i = 0; i < count; i++)
        {
            // Unchecked uint arithmetic wraps modulo 2^32, so the same seed always yields the same
            // sequence.
            seed = seed * 1664525 + 1013904223;
            // The shift leaves at most 24 bits, so the int is never negative, and the modulo keeps
            // the dot inside: for width 256 and size 2, x runs 0..253.
            int x = (int)(seed >> 8) % (width - size);
            seed = seed * 1664525 + 1013904223;
            int y = (int)(seed >> 8) % (height - size);
            canvas.Draw(x, y, size, size, 0, Shapes.Box, 0xFFFFFF);
        }
        return canvas;
    }
}

/// <summary>
/// A sprite sheet texture and its "_data.txt" map, one sprite per line.
/// </summary>
class Sheet
{
    /// <summary>
    /// One canvas collects every Add and is written once by Save.
    /// </summary>
    private Canvas mCanvas;
    /// <summary>
    /// Map lines are appended in Add order, one per sprite.
    /// </summary>
    private StringBuilder mMap = new StringBuilder();

    public Sheet(int width, int height)
    {
        mCanvas = new Canvas(width, height);
    }

    /// <summary>
    /// Draws the shape into every frame of a cols x rows grid (each frame turned a little further,
    /// so animations move) and registers the name.
    /// </summary>
    public void Add(string name, int x, int y, int w, int h, Func<float, float, float> shape, int rgb = 0xFFFFFF, int cols = 1, int rows = 1)
    {
        // Frame size is the box split evenly; integer division drops any remainder, so cols and
        // rows should divide w and h.
        int fw = w / cols, fh = h / rows;
        for (int i = 0; i < cols * rows; i++)
        {
            // Frame i sits at column i % cols and row i / cols and is turned i × 0.4 rad. Example:
            // frame 7 of a 5-wide grid is column 2, row 1, at 2.8 rad.
            mCanvas.Draw(x + i % cols * fw, y + i / cols * fh, fw, fh, i * 0.4f, shape, rgb);
        }
        // Tab-separated name, x, y, w and h; cols and rows are added only for grids of more than
        // one frame, e.g. "bridge_sheet\t0\t0\t160\t160\t5\t5".
        mMap.Append(name + "\t" + x + "\t" + y + "\t" + w + "\t" + h + (cols * rows > 1 ? "\t" + cols + "\t" + rows : "") + "\n");
    }

    /// <summary>
    /// Writes the texture and its map side by side in TextureMaps.
    /// </summary>
    public void Save(string root, string name)
    {
        Xnb.Texture(root, "TextureMaps/" + name, mCanvas);
        File.WriteAllText(Path.Combine(root, "TextureMaps", name + "_data.txt"), mMap.ToString());
    }
}

/// <summary>
/// Writers for the XNB container and the four asset kinds.
/// </summary>
static class Xnb
{
    public const string Readers = "Microsoft.Xna.Framework.Content.";
    /// <summary>
    /// 32 symbols, so IndexOf gives 0..31 and each glyph row holds 5 bits.
    /// </summary>
    private const string Digits = "0123456789abcdefghijklmnopqrstuv";
    /// <summary>
    /// The 5x8 font, one base-32 digit per row (bit 4 is the left column), for ASCII 32-126 and '³'.
    /// </summary>
    private const string Glyphs =
        "0000000044444040aa000000aavavaa04fke5u40op248j30cik8lid044000000248884208422248004lel400044v4400" +
        "00000448000v00000000004011248gg0ehjlphe04c4444e0eh1248v0v2421he026aiv220vgu11he068guhhe0v1248880" +
        "ehhehhe0ehhf12c00040040000400448248g842000v0v00084212480eh124040eh1dlle0ehhvhhh0uhhuhhu0ehggghe0" +
        "sihhhis0vgguggv0vgguggg0ehgnhhf0hhhvhhh0e44444e072222ic0hikokih0ggggggv0hrllhhh0hhpljhh0ehhhhhe0" +
        "uhhuggg0ehhhlid0uhhukih0fgge11u0v4444440hhhhhhe0hhhhha40hhhllla0hha4ahh0hhha4440v1248gv0e88888e0" +
        "gg842110e22222e04ah000000000000v8400000000e1fhf0ggmphhu000egghe011djhhf000ehvge0698s888000fhhf1e" +
        "ggmphhh040c444e0206222icggikoki0c44444e000qllhh000mphhh000ehhhe000uhhugg00fhhf1100mpggg000fge1u0" +
        "88s8896000hhhjd000hhha4000hhlla000ha4ah000hhhf1e00v248v03448443044444440o44244o0008l2000s4c4s000";

    public static void Texture(string root, string asset, Canvas canvas)
    {
        Write(root, asset, new string[] { Readers + "Texture2DReader" }, w => Body(w, canvas));
    }

    /// <summary>
    /// A SpriteFont with proportional glyphs: each is cropped to its inked columns and followed by
    /// one scaled pixel of space. The default character is '?'.
    /// </summary>
    public static void Font(string root, string asset, int scale)
    {
        // Eight digits per glyph, one per row. The first 95 glyphs map to ASCII 32..126 and any
        // further one to '³'.
        int count = Glyphs.Length / 8;
        List<int[]> glyphs = new List<int[]>();
        int x = 0, y = 0;
        for (int c = 0; c < count; c++)
        {
            int left = 5, right = -1;
            for (int i = 0; i < 40; i++)
            {
                // Bit i walks the 5x8 grid row by row: row i / 5, column i % 5, with column 0 read
                // from bit 4.
                if ((Digits.IndexOf(Glyphs[c * 8 + i / 5]) >> (4 - i % 5) & 1) != 0)
                {
                    left = Math.Min(left, i % 5);
                    right = Math.Max(right, i % 5);
                }
            }
            // A blank glyph (the space) is three columns wide.
            if (right < 0)
            {
                left = 0;
                right = 2;
            }
            // Width counts only inked columns: ink in columns 1 to 3 at scale 2 gives 6 px.
            int width = (right - left + 1) * scale;
            // Wraps to a new row when the glyph would pass the 128 × scale texture width; rows are
            // 8 × scale + 1 apart, leaving a 1 px gap.
            if (x + width > 128 * scale)
            {
                x = 0;
                y += 8 * scale + 1;
            }
            // g holds texture x, texture y, pixel width and the first inked column, the crop
            // offset used when drawing.
            glyphs.Add(new int[] { x, y, width, left });
            x += width + 1;
        }
        // The height ends at the bottom of the last row used.
        Canvas canvas = new Canvas(128 * scale, y + 8 * scale);
        for (int c = 0; c < count; c++)
        {
            int[] g = glyphs[c];
            for (int i = 0; i < 40; i++)
            {
                if ((Digits.IndexOf(Glyphs[c * 8 + i / 5]) >> (4 - i % 5) & 1) != 0)
                {
                    // Shifts each ink pixel left by the cropped columns so the glyph starts at its
                    // slot's x.
                    canvas.Draw(g[0] + (i % 5 - g[3]) * scale, g[1] + i / 5 * scale, scale, scale, 0, Shapes.Box, 0xFFFFFF);
                }
            }
        }
        // The reader order fixes the one-based type indices written below: 2 is Texture2DReader, 3
        // the Rectangle list, 5 the char list and 7 the Vector3 list.
        string[] readers = { "SpriteFontReader", "Texture2DReader", "ListReader`1[[Microsoft.Xna.Framework.Rectangle]]", "RectangleReader",
            "ListReader`1[[System.Char]]", "CharReader", "ListReader`1[[Microsoft.Xna.Framework.Vector3]]", "Vector3Reader" };
        Write(root, asset, Array.ConvertAll(readers, r => Readers + r), w =>
        {
            // One-based index 2 selects readers[1], the Texture2DReader, for the texture that
            // follows.
            w.Write7BitEncodedInt(2);
            Body(w, canvas);
            // Writes two rectangle lists: glyph bounds in the texture, then cropping rectangles.
            for (int list = 0; list < 2; list++)
            {
                w.Write7BitEncodedInt(3);
                w.Write(count);
                foreach (int[] g in glyphs)
                {
                    // Cropping rectangles have x and y 0 with the same size, so each glyph is
                    // drawn at its pen position with no offset.
                    w.Write(list == 0 ? g[0] : 0);
                    w.Write(list == 0 ? g[1] : 0);
                    w.Write(g[2]);
                    // Every glyph is the full 8 × scale rows high, so all glyphs share one
                    // baseline.
                    w.Write(8 * scale);
                }
            }
            w.Write7BitEncodedInt(5);
            w.Write(count);
            for (int c = 0; c < count; c++)
            {
                w.Write(c < 95 ? (char)(32 + c) : '³');
            }
            // Line spacing equals the glyph height, and the extra spacing between characters is 0.
            w.Write(8 * scale);
            w.Write(0f);
            w.Write7BitEncodedInt(7);
            w.Write(count);
            foreach (int[] g in glyphs)
            {
                w.Write(0f);
                // Each kerning entry is 0 before the glyph, its width, and scale after it, which
                // gives the one scaled pixel of space.
                w.Write((float)g[2]);
                w.Write((float)scale);
            }
            // A default character is present, so characters missing from the font draw as '?'.
            w.Write(true);
            w.Write('?');
        });
    }

    /// <summary>
    /// An MGFX v10 (OpenGL) effect: one vertex shader and three pixel shaders (copy the sampled
    /// texture, plain white, copy times a radial falloff). The parameter at index vector is a
    /// Vector2, the rest are textures, and the copy and falloff shaders sample the one at index
    /// sampled. Each technique has one pass with the pixel shader given by its index (0 copy,
    /// 1 white, 2 falloff).
    /// </summary>
    public static void Effect(string root, string name, int key, string[] parameters, int vector, int sampled, string[] techniques, int[] pixelShaders)
    {
        // Slot 0 is the vertex shader and slots 1 to 3 are the copy, white and falloff pixel
        // shaders; the pass indices below rely on this order.
        string[] shaders =
        {
            "uniform vec4 posFixup; attribute vec4 vs_v0; attribute vec4 vs_v1; varying vec4 vTexCoord0;\n" +
            "void main() { gl_Position = vs_v0; vTexCoord0 = vs_v1; gl_Position.y = gl_Position.y * posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww; }\n",
            "uniform sampler2D ps_s0; varying vec4 vTexCoord0;\nvoid main() { gl_FragColor = texture2D(ps_s0, vTexCoord0.xy); }\n",
            "void main() { gl_FragColor = vec4(1.0); }\n",
            "uniform sampler2D ps_s0; varying vec4 vTexCoord0;\n" +
            "void main() { gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * clamp(1.0 - 2.0 * length(vTexCoord0.xy - 0.5), 0.0, 1.0); }\n"
        };
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        w.Write("MGFX"u8);
        w.Write((byte)10);
        w.Write((byte)0);
        // The key varies per effect, from 0x5E0001 to 0x5E0004 in the calls above.
        w.Write(key);
        w.Write(0);
        w.Write(shaders.Length);
        for (int s = 0; s < shaders.Length; s++)
        {
            // True only for slot 0, marking it as the vertex shader.
            w.Write(s == 0);
            w.Write(shaders[s].Length);
            w.Write(Encoding.ASCII.GetBytes(shaders[s]));
            // Only the copy (1) and falloff (3) shaders sample a texture; each binds ps_s0 to the
            // parameter at index sampled.
            bool sampler = s == 1 || s == 3;
            w.Write((byte)(sampler ? 1 : 0));
            if (sampler)
            {
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(false);
                w.Write("ps_s0");
                w.Write((byte)sampled);
            }
            w.Write((byte)0);
            // The vertex shader declares two attributes, vs_v0 and vs_v1; pixel shaders declare
            // none.
            w.Write((byte)(s == 0 ? 2 : 0));
            if (s == 0)
            {
                w.Write("vs_v0");
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((short)0);
                w.Write("vs_v1");
                w.Write((byte)2);
                w.Write((byte)0);
                w.Write((short)1);
            }
        }
        w.Write(parameters.Length);
        for (int p = 0; p < parameters.Length; p++)
        {
            // The parameter at the vector index is written as a Vector2 with a zero default; every
            // other parameter is written as a texture with no default data.
            bool isVector = p == vector;
            w.Write((byte)(isVector ? 1 : 3));
            w.Write((byte)(isVector ? 3 : 7));
            w.Write(parameters[p]);
            w.Write("");
            w.Write(0);
            w.Write((byte)(isVector ? 1 : 0));
            w.Write((byte)(isVector ? 2 : 0));
            w.Write(0);
            w.Write(0);
            if (isVector)
            {
                w.Write(0f);
                w.Write(0f);
            }
        }
        w.Write(techniques.Length);
        for (int t = 0; t < techniques.Length; t++)
        {
            w.Write(techniques[t]);
            w.Write(0);
            // Each technique has exactly one pass, named P0.
            w.Write(1);
            w.Write("P0");
            w.Write(0);
            w.Write(0);
            // Adds 1 because slot 0 holds the vertex shader: DrawShadows' pixel shader 1 becomes
            // slot 2, the white shader.
            w.Write(pixelShaders[t] + 1);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }
        // The blob ends with the same four bytes it started with.
        w.Write("MGFX"u8);
        byte[] blob = stream.ToArray();
        // The XNB body is the blob's length followed by the blob itself.
        Write(root, "Effects/" + name, new string[] { Readers + "EffectReader" }, x =>
        {
            x.Write(blob.Length);
            x.Write(blob);
        });
    }

    /// <summary>
    /// Writes an uncompressed DesktopGL XNB holding one primary object and no shared resources.
    /// </summary>
    public static void Write(string root, string asset, string[] readers, Action<BinaryWriter> body)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter w = new BinaryWriter(stream);
        // Magic and platform byte, then version 5 and flags 0, meaning uncompressed.
        w.Write("XNBd"u8);
        w.Write((byte)5);
        w.Write((byte)0);
        // The total file size is not known yet; this zero is overwritten after the body is
        // written.
        w.Write(0);
        w.Write7BitEncodedInt(readers.Length);
        foreach (string reader in readers)
        {
            w.Write(reader);
            // Reader version 0 for each listed reader.
            w.Write(0);
        }
        // No shared resources, then one-based reader index 1, which selects readers[0] for the
        // primary object.
        w.Write7BitEncodedInt(0);
        w.Write7BitEncodedInt(1);
        body(w);
        // Offset 6 is just past the 4 magic bytes and the version and flags bytes, where the size
        // placeholder sits.
        w.Seek(6, SeekOrigin.Begin);
        w.Write((int)stream.Length);
        string path = Path.Combine(root, asset + ".xnb");
        // Creates any missing subfolder, such as Fonts or Sounds/Music, before writing.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, stream.ToArray());
    }

    private static void Body(BinaryWriter w, Canvas canvas)
    {
        // Surface format 0, matching the RGBA byte layout of Canvas, then width and height.
        w.Write(0);
        w.Write(canvas.Width);
        w.Write(canvas.Height);
        // One mip level, whose byte count and pixels follow.
        w.Write(1);
        w.Write(canvas.Pixels.Length);
        w.Write(canvas.Pixels);
    }
}
