/*
 * Reads standard SharePoint fields from an item's field-value dictionary and returns typed values,
 * falling back to fixed defaults when a field is missing or has an unexpected type. The ListItem
 * and File overloads all end in private readers that take the dictionary. Each reader picks a
 * field name and a default, then hands off to one of a few converters built on GetAsObject. The
 * final group of methods uses FileRef and FSObjType to filter items by object type, path prefix
 * and folder location.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPConnectorLib
{
  /// <summary>
  /// Методы-расширители для ListItem и File, упрощающие получения некоторых стандартных полей
  /// </summary>
  static class ListItemExtensionMethods
  {
    /// <summary>
    /// Unknown is what GetAsFSObjType returns when FSObjType is missing or is neither "0" nor "1".
    /// </summary>
    internal enum FSObjTypeExt { File, Folder, Unknown }

    /// <summary>
    /// The readers return these sentinels when a field is absent or cannot be converted. Because
    /// InvalidSize is 0, a missing size looks the same as a zero-byte file.
    /// </summary>
    internal const int InvalidLookupId = -1;
    internal const int InvalidItemId = -1;
    internal const long InvalidSize = 0;
    internal static readonly DateTime InvalidDateTime = DateTime.MinValue;
    /// <summary>
    /// These are compared with the ToString of the raw field value, so a string "0" and a boxed
    /// integer 0 both match.
    /// </summary>
    private const string FileObjType = "0";
    private const string FolderObjType = "1";
    /// <summary>
    /// GetAsLong checks the exact runtime type against this set, so decimal, double or enum values
    /// fall back to the default. A ulong above long.MaxValue makes Convert.ToInt64 throw
    /// OverflowException.
    /// </summary>
    private static HashSet<Type> IntegerTypes = new HashSet<Type>() { typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong) };


    /// <summary>
    /// Each ListItem overload passes item.FieldValues to the private dictionary reader of the same
    /// name.
    /// </summary>
    internal static int GetIDExt(this ListItem item)
    {
      return GetIDExt(item.FieldValues);
    }

    internal static string GetFileRefExt(this ListItem item)
    {
      return GetFileRefExt(item.FieldValues);
    }

    internal static FSObjTypeExt GetFSObjTypeExt(this ListItem item)
    {
      return GetFSObjTypeExt(item.FieldValues);
    }

    internal static bool IsFileFSObjTypeExt(this ListItem item)
    {
      return IsFileFSObjTypeExt(item.FieldValues);
    }

    internal static bool IsFolderFSObjTypeExt(this ListItem item)
    {
      return IsFolderFSObjTypeExt(item.FieldValues);
    }

    internal static long GetFileSizeExt(this ListItem item)
    {
      return GetFileSizeExt(item.FieldValues);
    }

    internal static string GetCreatedByUserExt(this ListItem item)
    {
      return GetCreatedByUserExt(item.FieldValues);
    }

    internal static string GetModifiedByUserExt(this ListItem item)
    {
      return GetModifiedByUserExt(item.FieldValues);
    }

    internal static DateTime GetCreatedDateTimeExt(this ListItem item)
    {
      return GetCreatedDateTimeExt(item.FieldValues);
    }

    internal static DateTime GetModifiedDateTimeExt(this ListItem item)
    {
      return GetModifiedDateTimeExt(item.FieldValues);
    }

    internal static string GetCheckInCommentExt(this ListItem item)
    {
      return GetCheckInCommentExt(item.FieldValues);
    }

    internal static int GetCheckoutUserIdExt(this ListItem item)
    {
      return GetCheckoutUserIdExt(item.FieldValues);
    }

    internal static string GetCheckedOutTitleExt(this ListItem item)
    {
      return GetCheckedOutTitleExt(item.FieldValues);
    }

    internal static string GetUIVersionStringExt(this ListItem item)
    {
      return GetUIVersionStringExt(item.FieldValues);
    }


    /// <summary>
    /// ListItemAllFields is a ListItem, so each File overload binds to the matching ListItem
    /// overload above and ends in the same dictionary reader.
    /// </summary>
    internal static int GetIDExt(this File file)
    {
      return GetIDExt(file.ListItemAllFields);
    }

    internal static string GetFileRefExt(this File file)
    {
      return GetFileRefExt(file.ListItemAllFields);
    }

    internal static FSObjTypeExt GetFSObjTypeExt(this File file)
    {
      return GetFSObjTypeExt(file.ListItemAllFields);
    }

    internal static bool IsFileFSObjTypeExt(this File file)
    {
      return IsFileFSObjTypeExt(file.ListItemAllFields);
    }

    internal static bool IsFolderFSObjTypeExt(this File file)
    {
      return IsFolderFSObjTypeExt(file.ListItemAllFields);
    }

    internal static long GetFileSizeExt(this File file)
    {
      return GetFileSizeExt(file.ListItemAllFields);
    }

    internal static string GetCreatedByUserExt(this File file)
    {
      return GetCreatedByUserExt(file.ListItemAllFields);
    }

    internal static string GetModifiedByUserExt(this File file)
    {
      return GetModifiedByUserExt(file.ListItemAllFields);
    }

    internal static DateTime GetCreatedDateTimeExt(this File file)
    {
      return GetCreatedDateTimeExt(file.ListItemAllFields);
    }

    internal static DateTime GetModifiedDateTimeExt(this File file)
    {
      return GetModifiedDateTimeExt(file.ListItemAllFields);
    }

    internal static string GetCheckInCommentExt(this File file)
    {
      return GetCheckInCommentExt(file.ListItemAllFields);
    }

    internal static int GetCheckoutUserIdExt(this File file)
    {
      return GetCheckoutUserIdExt(file.ListItemAllFields);
    }

    internal static string GetCheckedOutTitleExt(this File file)
    {
      return GetCheckedOutTitleExt(file.ListItemAllFields);
    }

    internal static string GetUIVersionStringExt(this File file)
    {
      return GetUIVersionStringExt(file.ListItemAllFields);
    }


    /// <summary>
    /// A boxed integer or a numeric string is accepted, e.g. "42" becomes 42. A missing ID gives
    /// -1.
    /// </summary>
    private static int GetIDExt(Dictionary<string, object> fields)
    {
      // Идентификатор элемента списка
      return GetAsInt(fields, "ID", InvalidItemId);
    }

    /// <summary>
    /// The empty-string default lets FileRefHasPrefix and the folder checks call string methods on
    /// the result without a null check.
    /// </summary>
    private static string GetFileRefExt(Dictionary<string, object> fields)
    {
      // Путь к файлу/папке объекта в формате /<Имя библиотеки>/<Имя вложенной папки/<Имя файла>, например /Shared Documents/TestFolder/TestFile.docx
      return GetStringOrFirstLookupValueAsString(fields, "FileRef", string.Empty);
    }

    private static FSObjTypeExt GetFSObjTypeExt(Dictionary<string, object> fields)
    {
      // Тип объекта: 0 - File, 1 - Folder.
      return GetAsFSObjType(fields, "FSObjType", FSObjTypeExt.Unknown);
    }

    /// <summary>
    /// Unknown counts as neither a file nor a folder, so both of these checks are false when
    /// FSObjType is absent.
    /// </summary>
    private static bool IsFileFSObjTypeExt(Dictionary<string, object> fields)
    {
      // Тип объекта - File
      return GetFSObjTypeExt(fields) == FSObjTypeExt.File;
    }

    private static bool IsFolderFSObjTypeExt(Dictionary<string, object> fields)
    {
      // Тип объекта - Folder
      return GetFSObjTypeExt(fields) == FSObjTypeExt.Folder;
    }

    /// <summary>
    /// The size may arrive as an integer type or as a numeric string. Both go through GetAsLong.
    /// </summary>
    private static long GetFileSizeExt(Dictionary<string, object> fields)
    {
      // File_x0020_Size - Размер объекта в байтах
      return GetAsLong(fields, "File_x0020_Size", InvalidSize);
    }

    /// <summary>
    /// A FieldUserValue derives from FieldLookupValue, so a user field is caught by the lookup
    /// branch and yields its LookupValue.
    /// </summary>
    private static string GetCreatedByUserExt(Dictionary<string, object> fields)
    {
      // Пользователь, который создал объект
      return GetStringOrFirstLookupValueAsString(fields, "Author", string.Empty);
    }

    private static string GetModifiedByUserExt(Dictionary<string, object> fields)
    {
      // Пользователь, который внёс последнее изменение
      return GetStringOrFirstLookupValueAsString(fields, "Editor", string.Empty);
    }

    private static DateTime GetCreatedDateTimeExt(Dictionary<string, object> fields)
    {
      // Дата и время создания
      return GetAsDateTime(fields, "Created", InvalidDateTime);
    }

    private static DateTime GetModifiedDateTimeExt(Dictionary<string, object> fields)
    {
      // Дата и время последнего изменения
      return GetAsDateTime(fields, "Modified", InvalidDateTime);
    }

    private static string GetCheckInCommentExt(Dictionary<string, object> fields)
    {
      // Комментарий чекина
      return GetStringOrFirstLookupValueAsString(fields, "_CheckinComment", string.Empty);
    }

    /// <summary>
    /// Accepts a boxed int, a lookup value, or the first element of a lookup array. A null or
    /// missing field gives -1.
    /// </summary>
    private static int GetCheckoutUserIdExt(Dictionary<string, object> fields)
    {
      // Идентификатор пользователя, редактирующего файл
      return GetIntOrFirstLookupIdAsInt(fields, "CheckoutUser", InvalidLookupId);
    }

    private static string GetCheckedOutTitleExt(Dictionary<string, object> fields)
    {
      // Относительный путь к редактируемому файлу
      return GetStringOrFirstLookupValueAsString(fields, "CheckedOutTitle", string.Empty);
    }

    private static string GetUIVersionStringExt(Dictionary<string, object> fields)
    {
      return GetStringOrFirstLookupValueAsString(fields, "_UIVersionString", string.Empty);
    }


    private static FSObjTypeExt GetAsFSObjType(Dictionary<string, object> fields, string key, FSObjTypeExt defaultValue)
    {
      // A null object gives a null string. A switch on null matches no case, so the default is
      // returned.
      string str = GetAsObject(fields, key, null)?.ToString();
      switch (str)
      {
        case FileObjType: return FSObjTypeExt.File;
        case FolderObjType: return FSObjTypeExt.Folder;
      }
      return defaultValue;
    }

    private static object GetAsObject(Dictionary<string, object> fields, string key, object defaultValue)
    {
      // On a missing key TryGetValue writes null into obj, so defaultValue survives only when
      // fields itself is null. Every caller here passes null, so both cases return null.
      object obj = defaultValue;
      fields?.TryGetValue(key, out obj);
      return obj;
    }

    private static long GetAsLong(Dictionary<string, object> fields, string key, long defaultValue)
    {
      object obj = GetAsObject(fields, key, null);
      if (obj == null) return defaultValue;
      // Integer types are widened to long, e.g. a boxed short 5 becomes 5L.
      if (IntegerTypes.Contains(obj.GetType()))
      {
        return Convert.ToInt64(obj);
      }
      if (obj is string)
      {
        long value = defaultValue;
        long.TryParse(obj as string, out value);
        return value;
      }
      return defaultValue;
    }

    /// <summary>
    /// Convert.ToInt32 throws OverflowException when the long is outside the int range, e.g. a
    /// string "3000000000".
    /// </summary>
    private static int GetAsInt(Dictionary<string, object> fields, string key, int defaultValue)
    {
      return Convert.ToInt32(GetAsLong(fields, key, defaultValue));
    }

    private static bool IsToStringOverriden(Type type)
    {
      // GetMethod returns the most-derived public parameterless ToString. Its DeclaringType is
      // object only when no type in the chain overrides it, which is the case where ToString would
      // just print the type name.
      return type.GetMethod("ToString", System.Type.EmptyTypes).DeclaringType != typeof(object);
    }

    private static DateTime GetAsDateTime(Dictionary<string, object> fields, string key, DateTime defaultValue)
    {
      object obj = GetAsObject(fields, key, null);
      if (obj == null) return defaultValue;
      if (obj is DateTime)
      {
        return (DateTime)obj;
      }
      if (obj is string)
      {
        DateTime value = defaultValue;
        // DateTime.TryParse uses the current culture, so the same date string can parse
        // differently on different machines.
        DateTime.TryParse(obj as string, out value);
        return value;
      }
      return defaultValue;
    }

    /// <summary>
    /// The checks run in this order: plain string, single lookup, lookup array (first element),
    /// then any type with its own ToString, such as int or DateTime. Through array covariance, a
    /// FieldUserValue[] also passes the FieldLookupValue[] check.
    /// </summary>
    private static string GetStringOrFirstLookupValueAsString(Dictionary<string, object> fields, string key, string defaultValue)
    {
      object obj = GetAsObject(fields, key, null);
      if (obj == null) return defaultValue;
      if (obj is string)
      {
        return obj as string;
      }
      if (obj is FieldLookupValue)
      {
        return (obj as FieldLookupValue).LookupValue;
      }
      if (obj is FieldLookupValue[])
      {
        // An empty lookup array returns the default instead of throwing from First.
        return (obj as FieldLookupValue[]).Length == 0 ? defaultValue : (obj as FieldLookupValue[]).First().LookupValue;
      }
      if (IsToStringOverriden(obj.GetType()))
      {
        return obj.ToString();
      }
      return defaultValue;
    }

    private static int GetIntOrFirstLookupIdAsInt(Dictionary<string, object> fields, string key, int defaultValue)
    {
      object obj = GetAsObject(fields, key, null);
      if (obj == null) return defaultValue;
      // Only a boxed int matches here. A long or a numeric string falls through to the default.
      if (obj is int)
      {
        return (int)obj;
      }
      if (obj is FieldLookupValue)
      {
        return (obj as FieldLookupValue).LookupId;
      }
      if (obj is FieldLookupValue[])
      {
        return (obj as FieldLookupValue[]).Length == 0 ? defaultValue : (obj as FieldLookupValue[]).First().LookupId;
      }
      return defaultValue;
    }

    internal static bool HasFSObjType(this ListItem item, FSObjectType type)
    {
      switch (type)
      {
        // All matches even items whose type is Unknown. Any enum value not listed returns false.
        case FSObjectType.All: return true;
        case FSObjectType.File: return GetFSObjTypeExt(item) == FSObjTypeExt.File;
        case FSObjectType.Folder: return GetFSObjTypeExt(item) == FSObjTypeExt.Folder;
        default: return false;
      }
    }


    internal static bool FileRefHasPrefix(this ListItem item, string prefix)
    {
      // A null or empty prefix matches every item. The comparison ignores case, so "/shared
      // documents" matches "/Shared Documents/a.docx".
      if (string.IsNullOrEmpty(prefix)) return true;
      return GetFileRefExt(item).StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);
    }

    internal static bool IsDirectChildOf(this ListItem item, string folderServerRelativeUrl)
    {
      string folder = PathTools.ParentPath(GetFileRefExt(item)).Trim(new char[] { '/' });
      // Slashes are trimmed on both sides, so "/Lib/A/" and "Lib/A" compare equal. A null folder
      // becomes "".
      string parent = folderServerRelativeUrl?.Trim(new char[] { '/' }) ?? string.Empty;
      return folder.Equals(parent, StringComparison.InvariantCultureIgnoreCase);
    }

    internal static bool IsDescendantOf(this ListItem item, string folderServerRelativeUrl)
    {
      string item_path = GetFileRefExt(item).Trim(new char[] { '/' });
      string folder = folderServerRelativeUrl?.Trim(new char[] { '/' }) ?? string.Empty;
      // Appending "/" keeps "Lib/A" from matching "Lib/AB/x". The folder is also not counted as
      // its own descendant. An empty or null folder matches every item. Example: FileRef
      // "/Lib/A/x.txt" with folder "/Lib/A/" tests "Lib/A/x.txt" against "Lib/A/", which is true.
      return String.IsNullOrEmpty(folder) || item_path.StartsWith(folder + "/", StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
