/*
 * Random selection helpers over lists: a weighted index, one element, or a sample without repeats.
 * Each draws from the XorRand passed in or, when that is null, the calling thread's shared
 * generator; ForEachItem just applies an action to every item.
 */
using System;
using System.Collections.Generic;

namespace Domain
{
    public static class Algorithm
    {
        /// <summary>
        /// Picks index i with probability weights[i] / sum of weights.
        /// </summary>
        public static int PickRandomIndex(IList<int> weights, XorRand rand = null)
        {
            var sum = 0;
            foreach (var weight in weights)
                sum += weight;

            var pick = XorRand.OrStatic(rand).Range(0, sum);
            // Walks the weights, subtracting each from pick until pick falls inside one: weights
            // {1, 3, 2} give sum 6, and pick 4 becomes 3 after the first, 0 after the second, and
            // index 2 is returned.
            for (int i = 0; i < weights.Count; i++)
            {
                if (pick < weights[i])
                    return i;
                pick -= weights[i];
            }
            // Reached for an empty list or all-zero weights, since pick is then 0 and no weight is
            // greater than it.
            return -1;
        }

        public static T PickRandom<T>(IList<T> list, XorRand rand = null)
        {
            // The list needs at least one element: Range(0, 0) returns 0, and index 0 is then out
            // of range.
            return list[XorRand.OrStatic(rand).Range(0, list.Count)];
        }

        /// <summary>
        /// Appends up to count distinct elements of source, in random order, to result.
        /// </summary>
        public static void PickDistinctRandomList<T>(IList<T> source, List<T> result, int count, XorRand rand)
        {
            // Works on a copy, so source is left unchanged. Each picked element is removed, so no
            // position is taken twice, though equal values at different positions can both appear.
            var rest = new List<T>(source);
            rand = XorRand.OrStatic(rand);
            for (int i = 0; i < count && rest.Count > 0; i++)
            {
                var index = rand.Range(0, rest.Count);
                result.Add(rest[index]);
                rest.RemoveAt(index);
            }
        }

        public static void ForEachItem<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ListExtensions
    {
        public static T PickRandom<T>(this IList<T> list)
        {
            return Algorithm.PickRandom(list);
        }
    }
}
