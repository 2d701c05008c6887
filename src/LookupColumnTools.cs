/*
 * Converts lookup-column values to and from a flat string of "id:value" entries joined by commas,
 * escaping separators inside each value with Escaper. It can also turn a collection into
 * SharePoint FieldLookupValue objects that carry only the ids.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPConnectorLib
{
  static class LookupColumnTools
  {
    internal const char IdValueSeparator = ':';
    internal const char ArraySeparator = ',';
    /// <summary>
    /// Commas and colons inside a value are replaced with '%' sequences, so splitting on the
    /// separators never cuts a value apart.
    /// </summary>
    internal static SPConnectorLib.Tools.TableStringEscaper Escaper = new SPConnectorLib.Tools.TableStringEscaper('%', new Dictionary<char, char>()
    {
      { ArraySeparator, 'c' },                  // ArraySeparator => %c
      { IdValueSeparator, 's' },                // IdValueSeparator => %s
    });


    private static string EncodeValue(ILookupValue value)
    {
      if (value == null) return string.Empty;
      // For example, Id 7 with Value "x:y" is encoded as "7:x%sy".
      return value.Id.ToString() + IdValueSeparator + Escaper.Escape(value.Value);
    }

    private static ILookupValue DecodeValue(string value)
    {
      if (string.IsNullOrWhiteSpace(value)) return null;
      // Int32.Parse throws FormatException when the text before the separator is not a number.
      return new LookupValue() { Id = Int32.Parse(value.Left(IdValueSeparator)), Value = Escaper.Unescape(value.WithoutLeft(IdValueSeparator)) };
    }

    internal static string EncodeValues(ILookupValueCollection values)
    {
      if (values == null) return string.Empty;
      return values.Cast<ILookupValue>().Select(EncodeValue).StringJoin(ArraySeparator);
    }

    internal static ILookupValueCollection DecodeValues(string value)
    {
      if (string.IsNullOrEmpty(value)) return new LookupValueCollection();
      // RemoveEmptyEntries drops empty segments such as one after a trailing comma. A
      // whitespace-only segment becomes a null entry.
      IEnumerable<ILookupValue> strCollection = value.Split(new char[] { ArraySeparator }, StringSplitOptions.RemoveEmptyEntries).Select(DecodeValue);
      return new LookupValueCollection(strCollection);
    }

    internal static FieldLookupValue[] ToSharePoint(this ILookupValueCollection self)
    {
      if (self == null) return new FieldLookupValue[] { };
      // Only LookupId is set. The value text does not reach SharePoint.
      return self.Cast<ILookupValue>().Select(v => new FieldLookupValue() { LookupId = v.Id }).ToArray();
    }
  }
}
