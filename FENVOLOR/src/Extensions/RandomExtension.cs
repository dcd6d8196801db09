/*
 * Adds a Random extension that returns a float spread evenly from min up to, but not including,
 * max.
 */
using System;

namespace FENVOLOR.Extensions
{
    public static class RandomExtension
    {
        public static float RandomBetween(this Random random, float min, float max)
        {
            // Random.NextDouble() is perfect for this

            return min + (float)random.NextDouble() * (max - min);
        }
    }
}
