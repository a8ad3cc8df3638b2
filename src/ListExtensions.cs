using System.Collections.Generic;

namespace ObroVik
{
    public static class ListExtensions
    {
        /// <summary>
        /// Up to count elements from distinct random places of the list, in the order drawn.
        /// </summary>
        public static List<T> SelectRandom<T>(this List<T> list, int count)
        {
            List<T> left = new List<T>(list);
            List<T> selected = new List<T>();
            while (selected.Count < count && left.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, left.Count);
                selected.Add(left[index]);
                left.RemoveAt(index);
            }
            return selected;
        }
    }
}
