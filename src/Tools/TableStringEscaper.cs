using System;
using System.Collections.Generic;
using System.Text;

namespace SPConnectorLib.Tools
{
  /// <summary>
  /// This class helps to escape and unescape character-separated values inside one character.
  /// </summary>
  class TableStringEscaper
  {
    /// <summary>
    /// Initializes new instance of TableStringEscaper class with specified escape character and encoding table.
    /// </summary>
    public TableStringEscaper(char _escapeChar, Dictionary<char, char> _table)
    {
      // An escape character with an empty table is allowed; it then only doubles the escape
      // character.
      if (_table == null)
        throw new ArgumentNullException("table");

      //All table chars should be unique
      var chars = new HashSet<char>();
      chars.Add(_escapeChar);
      foreach(var pair in _table)
      {
        chars.Add(pair.Key);
        chars.Add(pair.Value);
      }
      // The escape character plus every key and value must all differ. For example, with escape
      // '\\' and {';' -> 's'} the set must hold 3 chars; any overlap makes decoding ambiguous.
      if (chars.Count < 1 + 2 * _table.Count)
        throw new ArgumentException("Invalid encoding table");

      escapeChar = _escapeChar;
      encodingTable = _table;
      // Reverse table for Unescape; uniqueness checked above guarantees no duplicate key here.
      decodingTable = new Dictionary<char, char>();
      foreach (KeyValuePair<char, char> pair in encodingTable)
        decodingTable.Add(pair.Value, pair.Key);
    }

    /// <summary>
    /// Escapes specified string.
    /// </summary>
    /// <param name="value">String to escape.</param>
    /// <returns>The escaped string.</returns>
    public string Escape(string value)
    {
      // Null and empty both escape to an empty string, so the two are not distinguishable after a
      // round trip.
      if (value == null)
        return string.Empty;

      var stringBuilder = new StringBuilder();
      foreach (char c in value)
      {
        // Checked before the table so the escape character is always doubled, e.g. "\\" becomes
        // "\\\\".
        if (c == escapeChar)
        {
          //In the end c is the escape character.
          stringBuilder.Append(escapeChar);
          stringBuilder.Append(escapeChar);
        }
        else if (encodingTable.ContainsKey(c))
        {
          //In the end c is the separator or the escape character of char pair.
          stringBuilder.Append(escapeChar);
          // A table key is written as escape plus its mapped value, e.g. ';' becomes "\\s", so the
          // raw separator never appears in the output.
          stringBuilder.Append(encodingTable[c]);
        }
        else
        {
          stringBuilder.Append(c);
        }
      }

      return stringBuilder.ToString();
    }

    /// <summary>
    /// Unescapes specified string.
    /// </summary>
    /// <param name="value">String to unescape.</param>
    /// <returns>The unescaped string.</returns>
    public string Unescape(string value)
    {
      if (value == null)
        return string.Empty;

      var stringBuilder = new StringBuilder();
      bool escape = false;
      
      foreach (char c in value)
      {
        // Only the character after an escape is decoded; plain characters pass through unchanged.
        if (escape)
        {
          if (c == escapeChar)
            stringBuilder.Append(escapeChar);
          else if (decodingTable.ContainsKey(c))
            stringBuilder.Append(decodingTable[c]);
          else
            throw new FormatException("Invalid escape sequence.");
          
          escape = false;
        }
        else if (c == escapeChar)
        {
          escape = true;
        }
        else
        {
          stringBuilder.Append(c);
        }
      }

      // A trailing lone escape character is malformed input and throws rather than being dropped.
      if (escape)
        throw new FormatException("Invalid escape sequence.");

      return stringBuilder.ToString();
    }

    readonly Dictionary<char, char> encodingTable;
    readonly Dictionary<char, char> decodingTable;
    readonly char escapeChar;
  }
}
