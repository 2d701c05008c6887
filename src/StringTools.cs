using System.Collections.Generic;

namespace SPConnectorLib
{
  static class StringTools
  {
    /// <summary>
    /// The text before the first separator, or the whole text when there is none.
    /// </summary>
    internal static string Left(this string self, char separator)
    {
      int pos = self.IndexOf(separator);
      return pos < 0 ? self : self.Substring(0, pos);
    }

    /// <summary>
    /// The text after the first separator, or "" when there is none.
    /// </summary>
    internal static string WithoutLeft(this string self, char separator)
    {
      int pos = self.IndexOf(separator);
      return pos < 0 ? string.Empty : self.Substring(pos + 1);
    }

    internal static string StringJoin(this IEnumerable<string> self, char separator)
    {
      return string.Join(separator.ToString(), self);
    }
  }
}
