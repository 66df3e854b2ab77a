// A replacement for the small seeded random-number library that the game names; it hands on to
// System.Random, so that one seed always gives the same numbers. It is not part of the game.
using System.Collections.Generic;
using System.Linq;

namespace Scavenger
{
    public class Random
    {
        readonly System.Random random;

        public Random(int seed)
        {
            random = new System.Random(seed);
        }

        /// <summary>
        /// A number from 0 up to, not including, 1.
        /// </summary>
        public float NextFloat()
        {
            return (float)random.NextDouble();
        }

        /// <summary>
        /// One of the items, each as likely as the others.
        /// </summary>
        public T Pick<T>(IEnumerable<T> items)
        {
            var list = items.ToList();
            return list[random.Next(list.Count)];
        }
    }
}
