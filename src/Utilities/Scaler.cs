/*
 * Static helpers for scaling sizes, converting vectors to points and angles, and testing whether
 * two positions lie within a box of each other.
 */
using System;

using Microsoft.Xna.Framework;

namespace SpaceSalvagerBeta.Utilities
{
    public struct Scaler
    {
        public static int GetRelativeSize(int size, float scale)
        {
            // Rounds with Math.Round's default half-to-even rule, so size 5 at scale 0.5 gives 2,
            // not 3; the Vector2 overloads scale by X only.
            return (int)Math.Round((float)size * scale);
        }

        public static float GetRelativeSize(float size, float scale)
        {
            return size * scale;
        }

        public static int GetRelativeSize(int size, Vector2 scale)
        {
            return (int)Math.Round((float)size * scale.X);
        }

        public static float GetRelativeSize(float size, Vector2 scale)
        {
            return size * scale.X;
        }

        public static Point Vector2ToPoint(Vector2 vector2)
        {
            return new Point((int)Math.Round(vector2.X), (int)Math.Round(vector2.Y));
        }

        public static float Vector2ToRadians(Vector2 vector2)
        {
            return (float)Math.Atan2(vector2.Y, vector2.X);
        }

        public static bool CheckDistance(Vector2 a, Vector2 b, Vector2 size)
        {
            Vector2 dif = Vector2.Subtract(a, b);

            // Bounds are strict on both axes: a = (5, 0), b = (0, 0) and size (5, 5) give false.
            return dif.X < size.X && dif.X > -size.X && dif.Y < size.Y && dif.Y > -size.Y;
        }
    }
}
