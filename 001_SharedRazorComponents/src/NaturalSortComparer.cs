/*
 * Compares strings case-insensitively, with digit runs compared by numeric value, in ascending or
 * descending order. Each lowercased string is split once into text and digit parts and cached in a
 * dictionary, so repeated comparisons during a sort reuse the split. Dispose empties and drops
 * that cache.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace SharedRazorComponents
{
    public class NaturalSortComparer<T> : IComparer<string>, IDisposable
    {
        private bool isAscending;

        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            this.isAscending = inAscendingOrder;
        }

        #region IComparer<string> Members

        public int Compare(string x, string y)
        {
            return InternalCompare(x, y);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            return InternalCompare(x, y);
        }
        #endregion


        /// <summary>
        /// Keyed by the lowercased string, spaces included, and grows with each distinct string
        /// compared.
        /// </summary>
        private Dictionary<string, string[]> table = new Dictionary<string, string[]>();

        private int InternalCompare(string xx, string yy)
        {
            // Null compares as the empty string.
            string x = xx?.ToLower() ?? "";
            string y = yy?.ToLower() ?? "";

            if (x == y)
            {
                return 0;
            }

            if (!table.TryGetValue(x, out string[] x1))
            {
                // Spaces are stripped first, and the capturing group keeps digit runs in the
                // result. So "file10b" gives "file", "10", "b" and "10a" gives "", "10", "a".
                // Because of this, "a 1" and "a1" compare as equal.
                x1 = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, x1);
            }

            if (!table.TryGetValue(y, out string[] y1))
            {
                y1 = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, y1);
            }

            int returnVal;

            // Walks the parts in step, and the first part that differs decides the result.
            for (int i = 0; i < x1.Length && i < y1.Length; i++)
            {
                if (x1[i] != y1[i])
                {
                    returnVal = PartCompare(x1[i], y1[i]);

                    // Descending order is produced by negating the ascending result.
                    if (isAscending)
                    {
                        return returnVal;
                    }
                    else
                    {
                        return -returnVal;
                    }
                }
            }

            // If every shared part matches, the string with fewer parts (its prefix) sorts first.
            if (y1.Length > x1.Length)
            {
                returnVal = -1;
            }
            else if (x1.Length > y1.Length)
            {
                returnVal = 1;
            }
            else
            {
                returnVal = 0;
            }


            if (isAscending)
            {
                return returnVal;
            }
            else
            {
                return -returnVal;
            }
        }

        /// <summary>
        /// Compares numerically only when both parts parse as int, so "9" comes before "10", where
        /// text order would put "10" first. Otherwise, including for digit runs too long for int,
        /// it falls back to string CompareTo.
        /// </summary>
        private static int PartCompare(string left, string right)
        {
            if (!int.TryParse(left, out int x))
                return left.CompareTo(right);

            if (!int.TryParse(right, out int y))
                return left.CompareTo(right);

            return x.CompareTo(y);
        }

        /// <summary>
        /// Clears the cache and sets it to null.
        /// </summary>
        public void Dispose()
        {
            this.table.Clear();
            this.table = null;
        }
    }
}
