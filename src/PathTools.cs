using System;

namespace SPConnectorLib
{
  /// <summary>
  /// Joins and splits '/'-separated paths and URLs.
  /// </summary>
  static class PathTools
  {
    /// <summary>
    /// Joins two parts with one '/'; an empty part gives the other: ("n/d/site", "Lib/x") gives
    /// "n/d/site/Lib/x".
    /// </summary>
    internal static string MergePath(string path1, string path2)
    {
      if (string.IsNullOrEmpty(path1)) return path2 ?? string.Empty;
      if (string.IsNullOrEmpty(path2)) return path1;
      return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
    }

    /// <summary>
    /// The part before the last '/', or "" when there is none.
    /// </summary>
    internal static string ParentPath(string path)
    {
      int pos = path.LastIndexOf('/');
      return pos < 0 ? string.Empty : path.Substring(0, pos);
    }

    /// <summary>
    /// The part after the last '/', or the whole path when there is none.
    /// </summary>
    internal static string LeafPart(string path)
    {
      return path.Substring(path.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// The path less its leading basePath and the '/' after it: ("/sites/a/Lib/x", "/sites/a")
    /// gives "Lib/x". A path that does not start with basePath is kept as it is.
    /// </summary>
    internal static string RelativePath(string path, string basePath)
    {
      basePath = basePath.TrimEnd('/');
      if (!path.StartsWith(basePath, StringComparison.InvariantCultureIgnoreCase)) return path;
      return path.Substring(basePath.Length).TrimStart('/');
    }

    internal static string AppendHttpPrefixIfNeeded(string url)
    {
      if (url == null || url.Contains("://")) return url;
      return "http://" + url;
    }
  }
}
