using System.Collections.Generic;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// Every ordering of a set of items (n! of them), the items' own order first. Used by
    /// CourseConversionHelper.
    /// </summary>
    public class Permutations<T>
    {
        private readonly T[] items;

        public Permutations(T[] items)
        {
            this.items = items;
        }

        public T[][] getPermutations()
        {
            List<T[]> result = new List<T[]>();
            Permute(new List<T>(), new List<T>(items), result);
            return result.ToArray();
        }

        private static void Permute(List<T> chosen, List<T> remaining, List<T[]> result)
        {
            // An empty item array gives exactly one empty ordering, because remaining starts out
            // empty.
            if (remaining.Count == 0)
            {
                result.Add(chosen.ToArray());
                return;
            }

            for (int i = 0; i < remaining.Count; i++)
            {
                T item = remaining[i];
                chosen.Add(item);
                remaining.RemoveAt(i);
                Permute(chosen, remaining, result);
                // Reinserting at index i restores remaining exactly, so each later step sees the
                // original order and the items' own order comes out first.
                remaining.Insert(i, item);
                chosen.RemoveAt(chosen.Count - 1);
            }
        }
    }
}
