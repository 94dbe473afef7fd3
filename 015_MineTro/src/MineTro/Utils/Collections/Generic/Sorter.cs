using System;
using System.Collections.Generic;

namespace MineTro.Utils.Collections.Generic
{
    /// <summary>
    /// Sorting helpers for lists.
    /// </summary>
    public static class Sorter
    {
        #region QuickSort
        public static void QuickSort<T>(IList<T> array)
        {
            QuickSort<T>(array, 0, array.Count, new Comparison<T>(Comparer<T>.Default.Compare), new Swap<T>(SwapItems<T>));
        }

        public static void QuickSort<T>(IList<T> array, Comparison<T> comparison)
        {
            QuickSort<T>(array, 0, array.Count, comparison, new Swap<T>(SwapItems<T>));
        }

        public static void QuickSort<T>(IList<T> array, int index, int count)
        {
            QuickSort<T>(array, index, count, new Comparison<T>(Comparer<T>.Default.Compare), new Swap<T>(SwapItems<T>));
        }

        public static void QuickSort<T>(IList<T> array, int index, int count, Comparison<T> comparison)
        {
            QuickSort<T>(array, index, count, comparison, new Swap<T>(SwapItems<T>));
        }

        public static void QuickSort<T>(IList<T> array, Swap<T> swap)
        {
            QuickSort<T>(array, 0, array.Count, new Comparison<T>(Comparer<T>.Default.Compare), swap);
        }

        public static void QuickSort<T>(IList<T> array, Comparison<T> comparison, Swap<T> swap)
        {
            QuickSort<T>(array, 0, array.Count, comparison, swap);
        }

        public static void QuickSort<T>(IList<T> array, int index, int count, Swap<T> swap)
        {
            QuickSort<T>(array, index, count, new Comparison<T>(Comparer<T>.Default.Compare), swap);
        }

        public static void QuickSort<T>(IList<T> array, int index, int count, Comparison<T> comparison, Swap<T> swap)
        {
            if (count > 0)
                QuickSortRange<T>(array, index, index + count - 1, comparison, swap);
        }

        private static void QuickSortRange<T>(IList<T> list, int low, int high, Comparison<T> comparison, Swap<T> swap)
        {
            int span = high - low;
            if (span <= 0)
                return;

            if (comparison(list[low], list[high]) > 0)
                swap(list, low, high);
            if (span <= 1)
                return;

            // move the smallest item to the start and the largest to the end
            for (int k = low + 1; k < high; k++)
            {
                if (comparison(list[k], list[low]) < 0)
                    swap(list, k, low);
                else if (comparison(list[k], list[high]) > 0)
                    swap(list, k, high);
            }
            if (span <= 2)
                return;

            T pivot = list[(low + high) / 2];
            int left = low + 1;
            int right = high - 1;
            while (left < right)
            {
                while (comparison(list[left], pivot) < 0)
                    left++;
                while (comparison(list[right], pivot) > 0)
                    right--;

                if (left < right && comparison(list[right], list[left]) != 0)
                    swap(list, left, right);

                if (comparison(list[left], pivot) == 0 && comparison(list[right], pivot) == 0)
                    left++;
            }

            QuickSortRange<T>(list, low + 1, right - 1, comparison, swap);
            QuickSortRange<T>(list, right + 1, high - 1, comparison, swap);
        }
        #endregion

        #region CocktailSort
        public static void CocktailSort<T>(IList<T> array)
        {
            CocktailSort<T>(array, 0, array.Count, new Comparison<T>(Comparer<T>.Default.Compare), new Swap<T>(SwapItems<T>));
        }

        public static void CocktailSort<T>(IList<T> array, Comparison<T> comparison)
        {
            CocktailSort<T>(array, 0, array.Count, comparison, new Swap<T>(SwapItems<T>));
        }

        public static void CocktailSort<T>(IList<T> array, int index, int count)
        {
            CocktailSort<T>(array, index, count, new Comparison<T>(Comparer<T>.Default.Compare), new Swap<T>(SwapItems<T>));
        }

        public static void CocktailSort<T>(IList<T> array, int index, int count, Comparison<T> comparison)
        {
            CocktailSort<T>(array, index, count, comparison, new Swap<T>(SwapItems<T>));
        }

        public static void CocktailSort<T>(IList<T> array, Swap<T> swap)
        {
            CocktailSort<T>(array, 0, array.Count, new Comparison<T>(Comparer<T>.Default.Compare), swap);
        }

        public static void CocktailSort<T>(IList<T> array, Comparison<T> comparison, Swap<T> swap)
        {
            CocktailSort<T>(array, 0, array.Count, comparison, swap);
        }

        public static void CocktailSort<T>(IList<T> array, int index, int count, Swap<T> swap)
        {
            CocktailSort<T>(array, index, count, new Comparison<T>(Comparer<T>.Default.Compare), swap);
        }

        public static void CocktailSort<T>(IList<T> list, int index, int count, Comparison<T> comparison, Swap<T> swap)
        {
            int start = index;
            int end = index + count - 1;
            bool swapped = true;
            while (swapped)
            {
                swapped = false;

                // forward pass
                for (int i = start; i < end; i++)
                {
                    if (comparison(list[i], list[i + 1]) > 0)
                    {
                        swap(list, i, i + 1);
                        swapped = true;
                    }
                }
                end--;

                // backward pass
                for (int i = end; i > start; i--)
                {
                    if (comparison(list[i], list[i - 1]) < 0)
                    {
                        swap(list, i, i - 1);
                        swapped = true;
                    }
                }
                start++;
            }
        }
        #endregion

        private static void SwapItems<T>(IList<T> list, int first, int second)
        {
            T temp = list[first];
            list[first] = list[second];
            list[second] = temp;
        }
    }
}
