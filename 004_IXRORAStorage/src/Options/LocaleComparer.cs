using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXRORA.Storage.Options;
/// <summary>
/// Orders locale strings by their position in the list given to the constructor.
/// </summary>
public class LocaleComparer : IComparer<string> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    List<string> orderedLocales;
    /// <summary>
    /// Keeps the list reference, so later changes to that list change the ordering.
    /// </summary>
    public LocaleComparer(List<string> locales) => orderedLocales = locales;
    public int Compare(string x, string y) {
        if (x == null || y == null) {
            return 1;
        }
        int index_x = orderedLocales.IndexOf(x);
        int index_y = orderedLocales.IndexOf(y);

        // A locale missing from the list ranks after the listed ones; two missing ones keep
        // ordinal order.
        if (index_x == -1 || index_y == -1) {
            return (index_x == index_y) ? string.CompareOrdinal(x, y) : (index_x == -1 ? 1 : -1);
        }

        // Example: with [EN, NL], Compare("EN", "NL") returns -1, Compare("NL", "EN") returns 1
        // and Compare("EN", "EN") returns 0.
        return index_x.CompareTo(index_y);
    }
}
