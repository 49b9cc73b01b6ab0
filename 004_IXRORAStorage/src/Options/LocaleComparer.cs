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

        if (index_x == -1) {
            return 1;
        }

        // Example: with [EN, NL], Compare("EN", "NL") returns -1 and Compare("NL", "EN") returns
        // 1.
        return (index_x < index_y) ? -1 : 1;
    }
}
