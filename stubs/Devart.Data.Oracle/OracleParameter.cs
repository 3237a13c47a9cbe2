// Stand-in for the provider runtime's OracleParameter and OracleParameterCollection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Devart.Data.Oracle
{
  [TypeConverter(typeof(OracleParameterConverter))]
  public class OracleParameter : DbParameter, ICloneable
  {
    static readonly Dictionary<OracleDbType, DbType> ToDbType = new Dictionary<OracleDbType, DbType> {
      { OracleDbType.BFile, DbType.Binary }, { OracleDbType.Blob, DbType.Binary }, { OracleDbType.Boolean, DbType.Boolean },
      { OracleDbType.Char, DbType.AnsiStringFixedLength }, { OracleDbType.Clob, DbType.String }, { OracleDbType.Date, DbType.DateTime },
      { OracleDbType.Double, DbType.Double }, { OracleDbType.Float, DbType.Single }, { OracleDbType.Integer, DbType.Int32 },
      { OracleDbType.IntervalDS, DbType.Time }, { OracleDbType.IntervalYM, DbType.Int64 }, { OracleDbType.Long, DbType.String },
      { OracleDbType.LongRaw, DbType.Binary }, { OracleDbType.NChar, DbType.StringFixedLength }, { OracleDbType.NClob, DbType.String },
      { OracleDbType.Number, DbType.Decimal }, { OracleDbType.NVarChar, DbType.String }, { OracleDbType.Raw, DbType.Binary },
      { OracleDbType.RowId, DbType.String }, { OracleDbType.TimeStamp, DbType.DateTime }, { OracleDbType.TimeStampLTZ, DbType.DateTime },
      { OracleDbType.TimeStampTZ, DbType.DateTimeOffset }, { OracleDbType.VarChar, DbType.AnsiString } };

    static readonly Dictionary<DbType, OracleDbType> ToOracleDbType = new Dictionary<DbType, OracleDbType> {
      { DbType.AnsiString, OracleDbType.VarChar }, { DbType.String, OracleDbType.NVarChar }, { DbType.AnsiStringFixedLength, OracleDbType.Char },
      { DbType.StringFixedLength, OracleDbType.NChar }, { DbType.Binary, OracleDbType.Raw }, { DbType.Guid, OracleDbType.Raw },
      { DbType.Boolean, OracleDbType.Boolean }, { DbType.Byte, OracleDbType.Integer }, { DbType.SByte, OracleDbType.Integer },
      { DbType.Int16, OracleDbType.Integer }, { DbType.Int32, OracleDbType.Integer }, { DbType.Single, OracleDbType.Float },
      { DbType.Double, OracleDbType.Double }, { DbType.Date, OracleDbType.Date }, { DbType.DateTime, OracleDbType.Date },
      { DbType.DateTime2, OracleDbType.TimeStamp }, { DbType.DateTimeOffset, OracleDbType.TimeStampTZ }, { DbType.Time, OracleDbType.IntervalDS } };

    OracleDbType oracleDbType = OracleDbType.VarChar;
    bool typeSet;
    object value;
    string parameterName = "";

    public OracleParameter() { }

    public OracleParameter(string parameterName, object value)
    {
      ParameterName = parameterName;
      Value = value;
    }

    public OracleParameter(string parameterName, OracleDbType oracleDbType)
    {
      ParameterName = parameterName;
      OracleDbType = oracleDbType;
    }

    public OracleParameter(string parameterName, OracleDbType oracleDbType, int size, ParameterDirection direction, string objectTypeName, int arrayLength, object value)
      : this(parameterName, oracleDbType)
    {
      Size = size;
      Direction = direction;
      ObjectTypeName = objectTypeName;
      Value = value;
      ArrayLength = arrayLength;
    }

    public OracleDbType OracleDbType
    {
      get { return oracleDbType; }
      set { oracleDbType = value; typeSet = true; }
    }

    public override DbType DbType
    {
      get { DbType type; return ToDbType.TryGetValue(oracleDbType, out type) ? type : DbType.Object; }
      set { OracleDbType type; OracleDbType = ToOracleDbType.TryGetValue(value, out type) ? type : OracleDbType.Number; }
    }

    public override void ResetDbType()
    {
      oracleDbType = OracleDbType.VarChar;
      typeSet = false;
    }

    public override object Value
    {
      get { return value; }
      set
      {
        this.value = value;
        if (!typeSet && value != null && !(value is DBNull))
        {
          OracleDbType type;
          if (ToOracleDbType.TryGetValue(TypeOf(value), out type))
            oracleDbType = type;
          else if (value is decimal || value is long || value is ulong || value is uint || value is ushort)
            oracleDbType = OracleDbType.Number;
        }
      }
    }

    static DbType TypeOf(object value)
    {
      switch (Type.GetTypeCode(value.GetType()))
      {
        case TypeCode.Boolean: return DbType.Boolean;
        case TypeCode.Byte: return DbType.Byte;
        case TypeCode.Int16: return DbType.Int16;
        case TypeCode.Int32: return DbType.Int32;
        case TypeCode.Single: return DbType.Single;
        case TypeCode.Double: return DbType.Double;
        case TypeCode.DateTime: return DbType.DateTime;
        case TypeCode.String: return DbType.String;
        default: return value is byte[] || value is Guid ? DbType.Binary : DbType.Object;
      }
    }

    public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    public override bool IsNullable { get; set; }
    public override string ParameterName { get { return parameterName; } set { parameterName = value ?? ""; } }
    public override int Size { get; set; }
    public override string SourceColumn { get; set; } = "";
    public override bool SourceColumnNullMapping { get; set; }
    public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

    /// <summary>The owner-qualified type of an Object, Array or Table parameter.</summary>
    public string ObjectTypeName { get; set; } = "";

    /// <summary>The element count of an array-bound value; its elements are reached through the indexer.</summary>
    public int ArrayLength
    {
      get { return value is object[] ? ((object[])value).Length : 0; }
      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException("ArrayLength", "Array length must not be negative.");
        if (value == 0)
        {
          if (this.value is object[])
            this.value = null;
          return;
        }
        object[] items = new object[value];
        if (this.value is object[])
          Array.Copy((object[])this.value, items, Math.Min(value, ((object[])this.value).Length));
        this.value = items;
      }
    }

    public object this[int index]
    {
      get { return value is object[] ? ((object[])value)[index] : null; }
      set
      {
        if (!(this.value is object[]))
          this.value = new object[index + 1];
        ((object[])this.value)[index] = value;
      }
    }

    /// <summary>The name as a SQL placeholder uses it, without the colon.</summary>
    internal string PlainName { get { return parameterName.TrimStart(':'); } }

    public override string ToString()
    {
      return parameterName;
    }

    /// <summary>A copy with its own array of elements.</summary>
    public object Clone()
    {
      OracleParameter copy = (OracleParameter)MemberwiseClone();
      if (value is object[])
        copy.value = ((object[])value).Clone();
      return copy;
    }
  }

  /// <summary>
  /// Describes a parameter as the constructor call that recreates it, which a form designer's code
  /// writes. Mono's CodeDom serializers write only primitive and string values: any other value (an
  /// array's elements, a decimal, a date, DBNull) is left out.
  /// </summary>
  public class OracleParameterConverter : TypeConverter
  {
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      return destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      OracleParameter parameter = value as OracleParameter;
      if (destinationType != typeof(InstanceDescriptor) || parameter == null)
        return base.ConvertTo(context, culture, value, destinationType);
      if (parameter.Size == 0 && parameter.Direction == ParameterDirection.Input && parameter.ObjectTypeName == "" && parameter.Value == null)
        return new InstanceDescriptor(typeof(OracleParameter).GetConstructor(new[] { typeof(string), typeof(OracleDbType) }),
          new object[] { parameter.ParameterName, parameter.OracleDbType });
      return new InstanceDescriptor(typeof(OracleParameter).GetConstructor(new[] { typeof(string), typeof(OracleDbType), typeof(int), typeof(ParameterDirection), typeof(string), typeof(int), typeof(object) }),
        new object[] { parameter.ParameterName, parameter.OracleDbType, parameter.Size, parameter.Direction, parameter.ObjectTypeName, parameter.ArrayLength,
          parameter.Value is string || parameter.Value != null && parameter.Value.GetType().IsPrimitive ? parameter.Value : null });
    }
  }

  public class OracleParameterCollection : DbParameterCollection
  {
    readonly List<OracleParameter> items = new List<OracleParameter>();

    public new OracleParameter this[int index] { get { return items[index]; } set { items[index] = value; } }
    public new OracleParameter this[string name] { get { return items[IndexOfName(name)]; } set { items[IndexOfName(name)] = value; } }

    public OracleParameter Add(OracleParameter parameter)
    {
      items.Add(parameter);
      return parameter;
    }

    public OracleParameter Add(string parameterName, object value)
    {
      return Add(new OracleParameter(parameterName, value));
    }

    public OracleParameter Add(string parameterName, OracleDbType oracleDbType)
    {
      return Add(new OracleParameter(parameterName, oracleDbType));
    }

    int IndexOfName(string name)
    {
      int index = IndexOf(name);
      if (index < 0)
        throw new IndexOutOfRangeException("Parameter '" + name + "' not found.");
      return index;
    }

    public override int Add(object value) { items.Add((OracleParameter)value); return items.Count - 1; }
    public override void AddRange(Array values) { foreach (object value in values) Add(value); }
    public override void Clear() { items.Clear(); }
    public override bool Contains(object value) { return items.Contains(value as OracleParameter); }
    public override bool Contains(string value) { return IndexOf(value) >= 0; }
    public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
    public override int Count { get { return items.Count; } }
    public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    public override int IndexOf(object value) { return items.IndexOf(value as OracleParameter); }
    public override int IndexOf(string parameterName)
    {
      string name = (parameterName ?? "").TrimStart(':');
      return items.FindIndex(p => string.Equals(p.PlainName, name, StringComparison.OrdinalIgnoreCase));
    }
    public override void Insert(int index, object value) { items.Insert(index, (OracleParameter)value); }
    public override bool IsFixedSize { get { return false; } }
    public override bool IsReadOnly { get { return false; } }
    public override bool IsSynchronized { get { return false; } }
    public override void Remove(object value) { items.Remove((OracleParameter)value); }
    public override void RemoveAt(int index) { items.RemoveAt(index); }
    public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOfName(parameterName)); }
    public override object SyncRoot { get { return items; } }
    protected override DbParameter GetParameter(int index) { return items[index]; }
    protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
    protected override void SetParameter(int index, DbParameter value) { items[index] = (OracleParameter)value; }
    protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (OracleParameter)value; }
  }
}
