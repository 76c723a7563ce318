namespace NAudio.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Sorting utility class that can sort and IList
    /// </summary>
    class MergeSort
    {
        /// <summary>
        /// Sorts list[lowIndex..highIndex] inclusive and in place, and equal items keep their
        /// relative order.
        /// </summary>
        static void Sort<T>(IList<T> list, int lowIndex, int highIndex, IComparer<T> comparer)
        {
            // termination condition
            if (lowIndex >= highIndex)
                return;

            int middleIndex = (lowIndex + highIndex) / 2;

            // sort lower half
            Sort(list, lowIndex, middleIndex, comparer);

            // sort upper half
            Sort(list, middleIndex + 1, highIndex, comparer);

            // work out which section will be the one to be blended
            int i = middleIndex;  // end of lower section
            int j = middleIndex + 1; // start of upper section

            // merge sorting
            while (lowIndex <= i && j <= highIndex)
            {
                // if the two are equal we favour the lower one
                int comparison = comparer.Compare(list[lowIndex], list[j]); // IComparer
                // A tie takes the lower element, which keeps the sort stable.
                if (comparison <= 0)
                {
                    // lower one already in right place
                    lowIndex++;
                }
                else
                {
                    // need to swap the lowerindex one with j and push j down
                    T temp = list[j];
                    // Shifts lowIndex..j-1 up one slot to open lowIndex for list[j]. This shifting
                    // makes a merge quadratic in the worst case.
                    for (int k = j - 1; k >= lowIndex; k--)
                    {
                        list[k + 1] = list[k];
                    }
                    list[lowIndex] = temp;

                    // Everything moves up one
                    lowIndex++;
                    // The lower section moved up one slot, so its end and the start of the upper
                    // section both advance.
                    i++;
                    j++;
                }
            }
        }

        /// <summary>
        /// Sorts a list using the items default comparer
        /// </summary>
        /// <typeparam name="T">List item type</typeparam>
        /// <param name="list">List to sort</param>
        public static void Sort<T>(IList<T> list) where T : IComparable<T>
        {
            // An empty list gives highIndex -1 and a single item gives 0, so both return at once.
            Sort(list, 0, list.Count - 1, Comparer<T>.Default);
        }

        /// <summary>
        /// Sorts a list using a supplied IComparer implementation
        /// </summary>
        /// <typeparam name="T">List item type</typeparam>
        /// <param name="list">List to sort</param>
        /// <param name="comparer">IComparer to use</param>
        public static void Sort<T>(IList<T> list, IComparer<T> comparer)
        {
            Sort(list, 0, list.Count - 1, comparer);
        }
    }
}
