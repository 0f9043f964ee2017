/*
 * Groups static SpriteBatch drawing helpers. A straight line is drawn as one textured rectangle
 * that is stretched and rotated between two points. A polyline hands each pair of neighbours to
 * that line routine. A circle or arc builds a vertex array and passes it to the polyline overload.
 * The text helpers draw words side by side in their own colours, or characters one at a time with
 * a one-unit outline.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;

namespace SpaceSalvagerBeta.Utilities
{
    public struct DrawManager
    {
        public static Color SpaceColour
        {
            get { return new Color( 033, 033, 033 ); }
        }

        public static Color SpaceSalvagerRed
        {
            get { return new Color( 133, 019, 019 ); }
        }

        public static string GetLoadingDots()
        {
            // TotalGameTime.Milliseconds is only the 0–999 part of the current second, so the
            // count cycles from 0 to 3. For example, 600 ms gives floor(2.4) = 2, which returns
            // "..".
            int count = (int)Math.Floor( Configuration.GameTime.TotalGameTime.Milliseconds / 250f );
            string retval = string.Empty;

            for ( int i = 0; i < count; i++ )
            {
                retval += '.';
            }

            return retval;
        }

        /// <summary>
        /// Draw a line between 2 vectors, sprite is used as texture for line.
        /// </summary>
        public static void DrawLine( SpriteBatch renderer, Texture2D sprite, Color colour, int width, Vector2 a, Vector2 b )
        {
            // Passing the full sprite bounds as the source stretches the whole texture along the
            // line.
            DrawLine( renderer, sprite, colour, width, a, b, sprite.Bounds );
        }

        /// <summary>
        /// Draw a line between 2 vectors, sprite is used as texture for line.
        /// </summary>
        public static void DrawLine( SpriteBatch renderer, Texture2D sprite, Color colour, int width, Vector2 a, Vector2 b, Rectangle source )
        {
            // The atan2 result is the direction from b to a. PiOver2 is subtracted because the
            // rectangle's height, not its width, lies along the line. For a = (0,10) and b =
            // (0,0), rad is 0, so the rectangle runs straight down from b.
            float rad = (float)Math.Atan2( a.Y - b.Y, a.X - b.X ) - MathHelper.PiOver2;
            float length = Vector2.Distance( a, b );

            // Half the width, rotated by the same angle, is taken off b. Because the rectangle
            // rotates about its top-left corner, this centres the line's thickness on the segment.
            Vector2 v = Vector2.Transform( new Vector2( width * 0.5f, 0 ), Matrix.CreateRotationZ( rad ) );

            Rectangle rect = new Rectangle( 
                (int)Math.Round( b.X - v.X ), 
                (int)Math.Round( b.Y - v.Y ), 
                width, 
                (int)Math.Round( length )
                );

            renderer.Draw( sprite, rect, source, colour, rad, Vector2.Zero, SpriteEffects.None, 1.0f );
        }

        /// <summary>
        /// Expects 3 or more vectors
        /// </summary>
        public static void DrawLine( SpriteBatch renderer, Texture2D sprite, int width, Tuple<Color,Vector2>[] vertices, Rectangle source )
        {
            // Each interior vertex i draws a segment from vertex i-1 to vertex i+1 in vertex i's
            // colour, so neighbouring segments overlap. Four vertices give the segments 0→2 and
            // 1→3, and fewer than three vertices draw nothing.
            for ( int i = 1; i < vertices.Length - 1; i++ )
            {
                Vector2 prev = vertices[i - 1].Item2;
                Vector2 next = vertices[i + 1].Item2;

                DrawLine( renderer, sprite, vertices[i].Item1, width, prev, next, source );
            }
        }

        public static void DrawCircle( 
            SpriteBatch renderer, Texture2D sprite, Color colour, int width, Vector2 centre, 
            float radius, float arc, float start, bool clockwise )
        {
            DrawCircle( renderer, sprite, colour, width, centre, radius, arc, start, clockwise, sprite.Bounds );
        }

        public static void DrawCircle( SpriteBatch renderer, Texture2D sprite, Color colour, int width, Vector2 centre,
            float radius, float arc, float start, bool clockwise, Rectangle source  )
        {
            // The angular step below is 2π / radius, so the points sit about 2π units apart along
            // the circumference and arc · radius / 2π of them span the arc. For radius 20 and arc
            // π, that gives ceil(10) = 10.
            int no_points = (int)Math.Ceiling( arc / MathHelper.TwoPi * radius );

            float step = MathHelper.TwoPi / radius;
            // Clockwise keeps a positive step. Otherwise the step is negated, so the arc runs the
            // other way from start.
            step = clockwise ? step : -step;

            Tuple<Color, Vector2>[] array = new Tuple<Color, Vector2>[no_points + 2]; //plus 1 for last draw step and 1 for last arc point

            for ( int i = 0; i < array.Length; i++ )
            {
                // The point (0,1) is rotated by start + step·i − π, scaled to the radius and moved
                // to the centre. The π offset sets where angle zero falls.
                Vector2 vertice = Vector2.TransformNormal( new Vector2( 0, 1 ), Matrix.CreateRotationZ( ( start + step * i ) - MathHelper.Pi ) ) * radius;
                array[i] = new Tuple<Color, Vector2>( colour, vertice + centre );
            }

            DrawLine( renderer, sprite, width, array, source );
        }

        public static void DrawColouredWords(SpriteBatch renderer, string[] text, Color[] colours, SpriteFont font, Vector2 position)
        {
            for ( int i = 0; i < text.Length; i++ )
            {
                renderer.DrawString( font, text[i], position, colours[i] );

                // The width of the word plus one space is added, so consecutive words are
                // separated by a single space. colours needs at least as many entries as text.
                position.X += font.MeasureString( text[i] + " " ).X;
            }
        }

        public static void DrawShadowedText( SpriteBatch renderer, string line, Color foreground, Color background, SpriteFont font, Vector2 position, Vector2 centre, Vector2 scale, float depth)
        {
            Vector2[] positions = new Vector2[]{
                    new Vector2(1, 0),
                    new Vector2(-1, 0),
                    new Vector2(0, 1),
                    new Vector2(0, -1)
                };

            char[] characters = line.ToCharArray();
            // Shifts the start so that the given centre, scaled, lands on position. After this
            // line the centre parameter is reused to hold each character's half-size.
            position = position - centre * scale;

            foreach ( char character in characters )
            {
                string text = character.ToString();
                // Each character is drawn about its own midpoint, so its top-left corner lands at
                // position and every character is spaced by its own width.
                centre = font.MeasureString( text ) * .5f;

                for ( int i = 0; i < positions.Length; i++ )
                {
                    // The four background copies are offset by one unit in each axis direction,
                    // scaled, which makes an outline behind the foreground glyph drawn next.
                    renderer.DrawString( font, text, position + ( centre + positions[i] ) * scale, background, 0, centre, scale, SpriteEffects.None, depth );
                }
                renderer.DrawString( font, text, position + (centre) * scale, foreground, 0, centre, scale, SpriteEffects.None, depth );

                // Moves on by the full scaled width of the character, which is twice its
                // half-size.
                position.X += centre.X * 2 * scale.X;
            }
        }
    }//class
}//namespace
