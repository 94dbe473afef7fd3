/*
 * Provides a number-sequence generator named "Integer" that writes a number as plain decimal text
 * and shows a localized display name. It also provides a comparer that orders integer lists
 * element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineTro;
using MineTro.Common;
using MineTro.Data;
using MineTro.Data.Styles;
using MineTro.Extensibility;

#region Sequence
internal class DecimalSequenceGenerator : MineTro.Data.Styles.NumberingSequence.ISequenceGenerator
{
    #region INameable Members

    public string Name
    {
        get
        {
            return "Integer";
        }
    }

    public string DisplayName
    {
        get
        {
            return LocalizeStringExtension.Localize(Constants.SEQNAME_INTEGER);
        }
    }

    #endregion

    public string ConvertToSequenceString(int num)
    {
        return num.ToString();
    }
}
#endregion

#region Helper comparer
/// <summary>
/// Comparer for list of ints - each item in list is compared for bigger value
/// </summary>
internal class IntListComparer : IComparer<List<int>>
{
    #region IComparer<List<int>> Members

    public int Compare(List<int> x, List<int> y)
    {
        // Once the shared elements are equal, the shorter list sorts after the longer one.
        // Example: x=[1,2] and y=[1,2,3] match for i=0 and i=1, then at i=2 x.Count<=2, so the
        // result is 1.
        for (int i = 0; i < Math.Max(x.Count, y.Count); i++)
        {
            if (x.Count <= i)
                return 1;

            if (y.Count <= i)
                return -1;

            if (x[i] != y[i])
                return x[i].CompareTo(y[i]);
        }
        return 0;
    }

    #endregion
}
#endregion
