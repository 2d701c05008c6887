/*
 * Parses metadata text once, in the constructor, into a key-to-value dictionary. The getters then
 * look up fixed keys and return null when a key is missing or its value does not parse as the
 * requested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPConnectorLib
{
  /// <summary>
  /// Разбор метаинформации элемента библиотеки документов: строки вида "ключ:значение",
  /// где из значения берётся часть после первого символа '|'
  /// </summary>
  internal class MetaInfoParser
  {
    private Dictionary<string, string> MetaKeys = new Dictionary<string, string>();

    internal MetaInfoParser(string metaInfo)
    {
      if (string.IsNullOrEmpty(metaInfo)) return;
      // With CRLF text this produces empty lines between entries. They contain no ':' and are
      // skipped.
      string[] lines = metaInfo.Split(new char[] { '\r', '\n' });
      foreach (string line in lines)
      {
        // Only the first colon splits, so values may contain colons. For example,
        // "vti_title:SW|My: doc" gives the key vti_title and the value "My: doc".
        int divider = line.IndexOf(':'); // first
        if (divider >= 0)
        {
          string key = line.Substring(0, divider);
          string val = line.Substring(divider + 1);
          int valdiv = val.IndexOf('|'); // first
          string valExtract = (valdiv < 0) ? val : val.Substring(valdiv+1);
          // Pairs with an empty key or empty value are dropped. A repeated key makes
          // Dictionary.Add throw ArgumentException.
          if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(valExtract)) MetaKeys.Add(key, valExtract);
        }
      }
    }

    internal string GetTitle() { return TryGetString("vti_title"); }

    internal string GetSubject() { return TryGetString("Subject"); }
    internal string GetKeywords() { return TryGetString("Keywords"); }
    internal string GetStatus() { return TryGetString("_Status"); }
    internal string GetAuthor() { return TryGetString("_Author"); }
    internal string GetCategory() { return TryGetString("_Category"); }
    internal string GetComments() { return TryGetString("_Comments"); }

    internal int? GetImageWidth() { return TryGetInt("vti_lastwidth"); }
    internal int? GetImageHeight() { return TryGetInt("vti_lastheight"); }
    internal double? GetImageResolutionX() { return TryGetDouble("wic_XResolution"); }
    internal double? GetImageResolutionY() { return TryGetDouble("wic_YResolution"); }

    #region TryGet

    private bool? TryGetBool(string key) { return TryGetMetaKey<bool>(bool.TryParse, key); }
    private int? TryGetInt(string key) { return TryGetMetaKey<int>(int.TryParse, key); }
    private double? TryGetDouble(string key) { return TryGetMetaKey<double>(TryParseDoubleInvariant, key); }
    private string TryGetString(string key) { return MetaKeys.ContainsKey(key) ? MetaKeys[key] : null; }

    private delegate bool TryParse<T>(string str, out T value);

    private static bool TryParseDoubleInvariant(string str, out double value)
    {
      // Commas become dots before invariant parsing, so "96,5" yields 96.5.
      return Double.TryParse(str.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// The struct constraint allows the nullable return type. Null means the key is missing or
    /// parseFunc rejected the text.
    /// </summary>
    private T? TryGetMetaKey<T>(TryParse<T> parseFunc, string key) where T : struct
    {
      if (MetaKeys.ContainsKey(key))
      {
        T value = default(T);
        if (parseFunc(MetaKeys[key], out value)) return value;
      }
      return null;
    }
    #endregion TryGet
  }
}
