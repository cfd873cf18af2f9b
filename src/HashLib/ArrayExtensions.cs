/*
 * Array helpers: Clear zeroes every element of any array, and SubArray copies a range into a new
 * array; a count of -1 takes everything from the index to the end.
 */
using System;

namespace HashLib
{
    [System.Diagnostics.DebuggerStepThrough]
    public static class ArrayExtensions
    {
        public static void Clear(this Array a_array)
        {
            Array.Clear(a_array, 0, a_array.Length);
        }

        public static T[] SubArray<T>(this T[] a_array, int a_index, int a_count = -1)
        {
            if (a_count == -1)
                a_count = a_array.Length - a_index;

            var arr = new T[a_count];
            Array.Copy(a_array, a_index, arr, 0, a_count);

            return arr;
        }
    }
}
