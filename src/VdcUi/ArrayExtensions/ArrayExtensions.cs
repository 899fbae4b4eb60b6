/*
 * Calls an action once for every index tuple of an array of any rank. The first dimension varies
 * fastest, like an odometer.
 */
using System;

namespace VdcUi.ArrayExtensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // Returns early because the walker would otherwise still visit the all-zero position
            // once.
            if (array.LongLength == 0) return;
            ArrayTraverse walker = new ArrayTraverse(array);
            // The same Position array is passed each time and mutated between calls, so callers
            // must copy it to keep it.
            do action(array, walker.Position);
            while (walker.Step());
        }
    }

    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// Example for a 2x3 array: positions go [0,0], [1,0], [0,1], [1,1], [0,2], [1,2], then
        /// false.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
