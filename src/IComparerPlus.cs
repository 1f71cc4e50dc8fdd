/*
 * Compares two values with the default comparer when both have the same runtime type, and
 * otherwise compares their ToString text so that mixed types can still be ordered.
 */
using System;
using System.Collections.Generic;

namespace ObraRo
{
    public class IComparerPlus<T> : IComparer<T>
    {
        Comparer<T> Comparer = Comparer<T>.Default;
        Comparer<String> ComparerString = Comparer<String>.Default;
        public int Compare(T x, T y)
        {
            if (x.GetType() == y.GetType())
            {
                return Comparer.Compare(x, y);
            }
            else // try to convert objects to strings and compare
            {
                return ComparerString.Compare(x.ToString(), y.ToString());
            }
        }
    }
}
