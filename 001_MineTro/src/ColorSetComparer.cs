/*
 * Orders colour and font sets for display: built-in sets come first, then sets the data provider
 * reports as local, and within the same group sets are ordered by display name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MineTro.Data;
using MineTro.Gui;
using MineTro.MainApplication.Ribbon;

internal class ColorSetComparer : Comparer<IColorSetFontSet>
{
    private static StringComparer nameComparer = StringComparer.Create(CultureInfo.InvariantCulture, true);

    private MapDesignRibbonTab RibbonTab { get; set; }

    private bool IsLocalSet(IColorSetFontSet colorSet)
    {
        return DataProvider.IsLocalSet(colorSet);
    }

    public override int Compare(IColorSetFontSet x, IColorSetFontSet y)
    {
        if (x.IsBuiltInSet)
        {
            if (!y.IsBuiltInSet)
            {
                return -1;
            }
        }
        else if (y.IsBuiltInSet)
        {
            return 1;
        }
        if (IsLocalSet(x))
        {
            if (!IsLocalSet(y))
            {
                return -1;
            }
        }
        else if (IsLocalSet(y))
        {
            return 1;
        }
        // Reached only when both sets fall in the same group; the comparison ignores case under
        // the invariant culture, so "Ocean" and "ocean" compare equal.
        return nameComparer.Compare(x.DisplayName, y.DisplayName);
    }
}
