using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Utils
{
  /// <summary>
  /// Provide a series of convenience extensions to common collection objects
  /// </summary>
  public static class ExtensionMethods
  {
    /// <summary>
    /// Extension to indicate if a list is either null or empty.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this ICollection<T> list)
    {
      // A null list counts as empty, so this is safe to call on a null reference.
      if (list == null || list.Count() == 0)
        return true;

      return false;
    }

    public static bool ContainsIgnoreCase(this List<string> list, string str)
    {
      foreach (var item in list)
      {
        // Compares case-insensitively under the invariant culture. A null item in the list throws.
        if (item.Equals(str, StringComparison.InvariantCultureIgnoreCase))
          return true;
      }

      return false;
    }
  }
}
