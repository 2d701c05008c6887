/*
 * Typed value box for COM callers that stores an object together with a VariantType tag, and both
 * always change together through set. Typed getters check null and the tag before casting, and
 * UnicodeStr turns the value into a string. A null value carries the String tag, so GetString
 * returns null while the struct getters throw.
 */
using System;
using System.Globalization;

namespace SPConnectorLib
{
  public class Variant : IVariant
  {
    /// <summary>
    /// Read from inside the assembly; written only through set, so it always agrees with Type.
    /// </summary>
    internal object Value {get; private set;}

    public VariantType GetVariantType()
    {
      return Type;
    }

    public bool IsNull()
    {
      return null == Value;
    }

    public void SetNull()
    {
      set(null);
    }

    public string UnicodeStr()
    {
      // Null yields an empty string, so a null String and an empty String give the same text here.
      if (IsNull())
        return string.Empty;

      switch (Type)
      {
        // Boolean.ToString gives True or False, lowered here to true or false.
        case VariantType.Bool: return GetBool().ToString(CultureInfo.InvariantCulture).ToLower();
        case VariantType.Int:
        case VariantType.Long: return Value.ToString();
        case VariantType.Double: return GetDouble().ToString(CultureInfo.InvariantCulture);
        case VariantType.String: return GetString();
        // The s pattern writes year-month-day, a T, then hours, minutes and seconds, with no time
        // zone.
        case VariantType.DateTime: return GetDateTime().ToString("s");

        default: throw new NotImplementedException();
      }
    }

    public bool GetBool()
    {
      return getNotNull<bool>(VariantType.Bool);
    }

    public int GetInt()
    {
      return getNotNull<int>(VariantType.Int);
    }

    public long GetLong()
    {
      return getNotNull<long>(VariantType.Long);
    }

    public double GetDouble()
    {
      return getNotNull<double>(VariantType.Double);
    }

    public string GetString()
    {
      return getMayBeNull<string>(VariantType.String);
    }

    public DateTime GetDateTime()
    {
      return getNotNull<DateTime>(VariantType.DateTime);
    }

    public void SetBool(bool value)
    {
      set(VariantType.Bool, value);
    }

    public void SetInt(int value)
    {
      set(VariantType.Int, value);
    }

    public void SetLong(long value)
    {
      set(VariantType.Long, value);
    }

    public void SetDouble(double value)
    {
      set(VariantType.Double, value);
    }

    public void SetString(string value)
    {
      set(VariantType.String, value);
    }

    public void SetDateTime(DateTime value)
    {
      set(VariantType.DateTime, value);
    }

    /// <summary>
    /// Goes through the same type detection as the constructor, so unsupported runtime types throw
    /// NotImplementedException.
    /// </summary>
    internal void SetObject(object value)
    {
      set(value);
    }

    /// <summary>
    /// The initial String tag is replaced at once by the constructor's set call.
    /// </summary>
    internal VariantType Type { get; private set;} = VariantType.String;

    public Variant(object value = null)
    {
      set(value);
    }

    /// <summary>
    /// The null check comes first, so after SetNull a call to GetInt throws ArgumentNullException
    /// rather than InvalidCastException, even though the tag is String.
    /// </summary>
    T getNotNull<T>(VariantType type) where T : struct
    {
      if (IsNull())
        throw new ArgumentNullException();

      if (Type != type)
        throw new InvalidCastException();

      // Unboxing succeeds because every path into set pairs the tag with a value of that exact
      // type.
      return (T)Value;
    }

    /// <summary>
    /// No null check: after SetNull or SetString(null), GetString returns null instead of throwing.
    /// </summary>
    T getMayBeNull<T>(VariantType type) where T : class
    {
      if (Type != type)
        throw new InvalidCastException();

      return (T)Value;
    }

    void set(object value)
    {
      set(getValueType(value), value);
    }

    void set(VariantType type, object value)
    {
      Type = type;
      Value = value;
    }

    /// <summary>
    /// Matches exact runtime types only, so a boxed float, short or decimal throws
    /// NotImplementedException; for example, new Variant(1.5f) fails.
    /// </summary>
    private static VariantType getValueType(object value)
    {
      if (null == value)
        return VariantType.String;

      if (value is bool)
        return VariantType.Bool;

      if (value is int)
        return VariantType.Int;

      if (value is long)
        return VariantType.Long;

      if (value is double)
        return VariantType.Double;

      if (value is string)
        return VariantType.String;

      if (value is DateTime)
        return VariantType.DateTime;

      throw new NotImplementedException();
    }
  }
}
