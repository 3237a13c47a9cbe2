/*
 * Converts between a parameter's value and the text shown for it. The CLR type is chosen from the
 * name of the provider's type enum member. SetString parses text into NativeValue and ToString
 * formats NativeValue, both using the current culture, with binary values written as hexadecimal
 * in both directions.
 */
using System;
using System.Globalization;
using System.Text;

namespace Devart.Common.Design
{
  /// <summary>
  /// A parameter value of a provider type, shown and entered as text. The CLR type it parses to
  /// follows the type's name (numbers, dates, booleans, binaries as hex, intervals, text).
  /// </summary>
  public class SpecificValue
  {
    private readonly Enum type;

    public SpecificValue(Enum type, object value)
    {
      this.type = type;
      NativeValue = value;
    }

    public object NativeValue { get; set; }

    private static Type ClrType(string typeName)
    {
      switch (typeName)
      {
        // Types are chosen by member name alone, so any enum with a member named Int32 maps the
        // same way, and unknown names fall back to text. Small integer types parse as int; UInt32
        // and the 64-bit types parse as long.
        case "Integer": case "Int16": case "Int32": case "Byte": case "SByte": case "UInt16": return typeof(int);
        case "Int64": case "UInt32": case "UInt64": return typeof(long);
        case "Number": case "Decimal": case "Currency": case "VarNumeric": return typeof(decimal);
        case "Double": return typeof(double);
        case "Float": case "Single": return typeof(float);
        // Every date and timestamp variant, including the offset ones, parses as a plain DateTime.
        case "Date": case "DateTime": case "DateTime2": case "TimeStamp": case "TimeStampLTZ": case "TimeStampTZ": case "DateTimeOffset": return typeof(DateTime);
        case "Boolean": return typeof(bool);
        case "Raw": case "LongRaw": case "Blob": case "BFile": case "Binary": return typeof(byte[]);
        case "Guid": return typeof(Guid);
        case "IntervalDS": case "Time": return typeof(TimeSpan);
        default: return typeof(string);
      }
    }

    /// <summary>Parses the text as the type's value; text that does not parse throws FormatException.</summary>
    public void SetString(string text)
    {
      Type clrType = ClrType(type.ToString());
      if (clrType == typeof(string))
        NativeValue = text;
      else if (clrType == typeof(byte[]))
      {
        // Spaces are ignored, so "0A 1B" and "0a1b" both give the bytes 0x0A and 0x1B. An odd
        // number of digits is refused before any parsing.
        string hex = text.Replace(" ", "");
        if (hex.Length % 2 != 0)
          throw new FormatException("A binary value needs an even number of hexadecimal digits.");
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
          bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
        NativeValue = bytes;
      }
      else if (clrType == typeof(Guid))
        NativeValue = new Guid(text);
      else if (clrType == typeof(TimeSpan))
        NativeValue = TimeSpan.Parse(text, CultureInfo.CurrentCulture);
      else
        NativeValue = Convert.ChangeType(text, clrType, CultureInfo.CurrentCulture);
    }

    public override string ToString()
    {
      // Null values show as empty text, which SetString would read back as an empty string or a
      // parse failure, depending on the type.
      if (Utils.IsNull(NativeValue))
        return "";
      byte[] bytes = NativeValue as byte[];
      if (bytes == null)
        return Convert.ToString(NativeValue, CultureInfo.CurrentCulture);
      StringBuilder hex = new StringBuilder(bytes.Length * 2);
      foreach (byte b in bytes)
        hex.Append(b.ToString("X2"));
      return hex.ToString();
    }
  }
}
