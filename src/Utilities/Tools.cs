/*
 * Collects stateless helpers for colour blending, random points, angle and vector arithmetic, a
 * one-sided line draw, tab-separated vector text and a width scale based on view range. Each
 * method depends only on its arguments, apart from CalculateWidth, which reads the default
 * viewport width. The colour overloads feed into one another: byte alpha becomes a float fraction,
 * and the float version does the premultiplying.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;

namespace SpaceSalvagerBeta.Utilities
{
    public struct Tools
    {
        public static Color CreateColour( Color colour, byte alpha )
        {
            // Keeps the RGB channels and replaces only the alpha byte.
            return new Color( colour.R, colour.G, colour.B, alpha );
        }

        public static Color CreateColour( Color colour, float alpha )
        {
            // The float alpha is in the 0–1 range, matching the Vector4 Color constructor.
            return new Color( new Vector4( colour.ToVector3(), alpha ) );
        }

        /*
         * Removes difference between Additive and Alpha BlendStates
         */
        public static Color PremultiplyAlpha( Color colour )
        {
            // Uses the colour's own alpha as the premultiply factor.
            return PremultiplyAlpha( colour, colour.A );
        }

        /*
         * Removes difference between Additive and Alpha BlendStates
         */
        public static Color PremultiplyAlpha( Color colour, byte alpha )
        {
            // Converts 0–255 to the 0–1 fraction, so 128 becomes about 0.502.
            return PremultiplyAlpha( colour, alpha / (float)byte.MaxValue );
        }

        /*
         * Removes difference between Additive and Alpha BlendStates
         */
        public static Color PremultiplyAlpha( Color colour, float alpha )
        {
            // At full opacity the RGB values stay as they are and only alpha is forced to 255.
            if ( alpha >= 1f )
            {
                colour.A = byte.MaxValue;
                return colour;
            }

            // Each channel is scaled by alpha and rounded.
            colour.R = (byte)Math.Round( colour.R * alpha );
            colour.G = (byte)Math.Round( colour.G * alpha );
            colour.B = (byte)Math.Round( colour.B * alpha );

            int count = 0;
            float average = 0;

            // The new alpha is the average of the scaled channels that are not zero. For (200,
            // 100, 0) at 0.5, the channels become (100, 50, 0) and alpha becomes 75.
            if ( colour.R > 0 )
            {
                average += colour.R;
                count++;
            }

            if ( colour.G > 0 )
            {
                average += colour.G;
                count++;
            }

            if ( colour.B > 0 )
            {
                average += colour.B;
                count++;
            }

            if ( count > 0 )
            {
                average = average / count;
                colour.A = (byte)Math.Round( average );
            }
            else
            {
                // When every scaled channel is zero, alpha falls back to 255 × alpha.
                colour.A = (byte)Math.Round( byte.MaxValue * alpha );
            }

            return colour;
        }

        public static float RandomBetween( float min, float max, Random random )
        {
            // NextDouble lies in [0, 1), so the result lies in [min, max).
            return min + (float)random.NextDouble() * (max - min);
        }

        public static Point Vector2ToPoint( Vector2 vector )
        {
            // Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Point( (int)Math.Round( vector.X ), (int)Math.Round( vector.Y ) );
        }

        public static float Vector2ToRadians( Vector2 vector )
        {
            // Normalising does not change the angle that atan2 gives. It only scales the vector.
            vector.Normalize();
            return (float)Math.Atan2( vector.Y, vector.X );
        }

        public static float AngleBetweenTwoVector2s( Vector2 source, Vector2 destination )
        {
            source.Normalize();
            destination.Normalize();

            // Both vectors are normalised first, and then the direction from source's unit point
            // to destination's is returned. For source (1, 0) and destination (0, 1), the
            // difference is (−1, 1), which gives 3π/4.
            return (float)Math.Atan2( ( destination.Y - source.Y ), ( destination.X - source.X ) );
        }

        public static Vector2 RandomNormalVector2( Random random )
        {
            // The length is the first NextDouble value in [0, 1), so the result lies inside the
            // unit circle rather than on it.
            return Vector2.Transform( new Vector2( (float)random.NextDouble(), 0f ), Matrix.CreateRotationZ( (float)random.NextDouble() * MathHelper.TwoPi ) );
        }

        public static Vector2 RandomVector2( Random random, Rectangle rectangle )
        {
            // Each component starts in [−0.5, 0.5) and is multiplied by twice the size, which
            // gives [−width, width) around rectangle.X. For example, the rectangle (10, 20, 4, 6)
            // yields X in [6, 14) and Y in [14, 26).
            Vector2 retval = new Vector2( (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f );

            retval.X *= ( rectangle.Width * 2.0f );
            retval.Y *= ( rectangle.Height * 2.0f );

            retval.X += rectangle.X;
            retval.Y += rectangle.Y;

            return retval;
        }

        public static Vector2 RandomVector2( Random random, BoundingSphere sphere )
        {
            // Scaling the random vector by the radius keeps the point within the sphere's radius
            // of its centre, using only the X and Y of the centre.
            Vector2 retval = RandomNormalVector2( random );

            retval *= sphere.Radius;

            retval.X += sphere.Center.X;
            retval.Y += sphere.Center.Y;

            return retval;
        }

        public static Point RandomPoint( Random random, Rectangle rectangle )
        {
            return new Point(
                random.Next( rectangle.Left, rectangle.Right + 1 ),
                random.Next( rectangle.Top, rectangle.Bottom + 1 )
                );
        }

        public static void ClampRotation( ref float rotation )
        {
            // Values of 2π or more are wrapped by modulo. A negative value gets 2π added only
            // once, so inputs below −2π stay negative.
            if ( rotation >= MathHelper.TwoPi )
            {
                rotation = rotation % MathHelper.TwoPi;
            }
            if ( rotation < 0 )
            {
                rotation += MathHelper.TwoPi;
            }
        }

        public static float LerpAngle( float current, float target, float amount )
        {
            float adjusted_current = current;
            float difference;

            // The target is taken either as it is or shifted by 2π, whichever lies closer to
            // current, so the lerp goes the short way round. For current 0.1 and target 6.1, the
            // shifted value −0.18 is used.
            if ( target < current )
            {
                adjusted_current = target + MathHelper.TwoPi;
                difference = adjusted_current - current;

                // A shifted gap larger than the direct gap keeps the plain target.
                if ( difference > current - target )
                {
                    adjusted_current = target;
                }
            }
            else if ( target > current )
            {
                adjusted_current = target - MathHelper.TwoPi;
                difference = target - current;

                // The plain target is kept only when the direct gap is no larger than the gap to
                // the shifted target.
                if ( difference <= current - adjusted_current )
                {
                    adjusted_current = target;
                }
            }

            // An equal current and target skip both branches and lerp current to itself. WrapAngle
            // returns the result in [−π, π].
            return MathHelper.WrapAngle( MathHelper.Lerp( current, adjusted_current, amount ) );
        }

        public static float LerpFloat( float current, float target, float amount )
        {
            return MathHelper.Lerp( current, target, amount );
        }

        /// <summary>
        /// a X b. Get ( a x b ).Z for for 2D cross product
        /// </summary>
        public static float CrossProduct( Vector2 a, Vector2 b )
        {
            // The sign shows which way b turns from a, and zero means the two are parallel.
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Draw a line between 2 vectors, sprite is used as texture for line.
        /// </summary>
        public static void DrawLine( SpriteBatch renderer, Texture2D sprite, Color colour, int width, Vector2 a, Vector2 b )
        {
            // The angle points from b toward a. Unlike the DrawManager version, the rectangle's
            // width runs along the line, and its thickness extends to one side of the segment
            // rather than being centred.
            float rad = (float)Math.Atan2( a.Y - b.Y, a.X - b.X );
            float length = Vector2.Distance( a, b );

            renderer.Draw(
                sprite, new Rectangle( (int)b.X, (int)b.Y, (int)length, width ), null, colour, rad, Vector2.Zero, SpriteEffects.None, 1.0f
                );
        }

        public static string Vector2ToString( Vector2 vector )
        {
            // Gives the tab-separated pair that StringToVector2 reads back.
            return vector.X.ToString() + '\t' + vector.Y.ToString();
        }

        public static Vector2 StringToVector2( string line )
        {
            Vector2 retval = Vector2.Zero;

            // A part that fails to parse leaves 0 for that component. A line with no tab makes the
            // [1] index throw.
            float.TryParse( line.Split( '\t' )[0], out retval.X );
            float.TryParse( line.Split( '\t' )[1], out retval.Y );

            return retval;
        }

        public static Vector2 RadiansToVector2( float radians )
        {
            return new Vector2( (float)Math.Cos( radians ), (float)Math.Sin( radians ) );
        }

        /// <summary>
        /// Returns true of Sub is a sub class of Super OR if its equal to Super
        /// </summary>
        public static bool CheckTypeIsSubClassOf( Type super, Type sub )
        {
            // The equality check is needed because IsSubclassOf returns false when both types are
            // the same.
            return sub == super ? true : sub.IsSubclassOf( super );
        }

        public static int CalculateWidth( float radius )
        {
            // The radius is clamped to half the default viewport width, so the ratio below stays
            // between 0 and 1.
            float max_range = Configuration.DefaultViewport.Width / 2.0f;
            radius = MathHelper.Clamp( radius, 0, max_range );

            float ratio = radius / max_range;

            if ( ratio < 1 )
            {
                // The sine eases the ratio so that the width grows fastest at small radii. Half of
                // the maximum range gives sin(π/4) ≈ 0.707, and the width comes out as ceil(11.3)
                // = 12.
                ratio = (float)Math.Sin( ratio * MathHelper.PiOver2 );
            }

            ratio *= 16;

            // The result ranges from 0 for a radius of 0 up to 16 for the maximum range.
            return (int)Math.Ceiling( ratio );
        }
    }//class
}//namespace
