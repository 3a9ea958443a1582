/*
 * Wraps a long in a mutable reference object using the same JSON, type-converter and
 * implicit-conversion scheme as SerializableInt. Strings are parsed as decimal text and ConvertTo
 * handles only strings, writing Current with ToString. CompareTo orders instances by Current, so
 * they can be sorted.
 */
using JsonFx.Json;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System;

[System.Serializable]
[TypeConverter(typeof(SerializableLong))]
public class SerializableLong: TypeConverter, IJsonSerializable, IConvertible, System.IComparable
{
    [JsonIgnore]
    public long Current = 0;
    public SerializableLong() { }

    public SerializableLong(long initialValue)
    {
        Current = initialValue;

    }

    #region IConvertable interface

    TypeCode IConvertible.GetTypeCode()
    {
      return Type.GetTypeCode(typeof (SerializableLong));
    }

    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    byte IConvertible.ToByte(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        // Unchecked narrowing keeps the low 32 bits: 4294967297 becomes 1.
        return (int) Current;
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
        return Current;
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        // The implicit long-to-float conversion rounds beyond 2^24: 16777217 becomes 16777216.
        return Current;
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        // Formats with the current culture; provider is ignored.
        return Current.ToString();
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
        // In an unchecked context negative values wrap: -1 becomes 18446744073709551615.
        return (ulong) Current;
    }

    #endregion

    #region IComparable interface

    public int CompareTo(object obj)
    {
        // Null sorts before every instance; any non-null object of another type throws
        // ArgumentException.
        if (obj == null)
            return 1;

        SerializableLong other = obj as SerializableLong;
        if (other != null)
            return Current.CompareTo(other.Current);
        else
            throw new ArgumentException("Object is not a SerializableLong");
        
    }

    #endregion

    public void ReadJson(JsonReader reader)
    {
        // Reads one JSON number into Current in place.
        Current = reader.Deserialize<long>();
    }

    public void WriteJson(JsonWriter writer)
    {
        writer.Write(Current);
    }

    public override bool IsValid(ITypeDescriptorContext context, object valueInput)
    {
        return true;
    }

    // Overrides the CanConvertFrom method and sets the return value to true if the specified type is a string, long or decimal
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof (string))
            return true;
        if (sourceType == typeof (long))
            return true;
        if (sourceType == typeof (decimal))
            return true;
        return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object valuePassed)
    {
        if (valuePassed is string)
        {
            SerializableLong toReturn = new SerializableLong();

            // TryParse uses the current culture and writes straight into the field; on failure it
            // leaves 0 there, so bad text logs an error and still yields an instance holding 0.
            if (!Int64.TryParse((string) valuePassed, out toReturn.Current))
            {
                Error.Log("Failed to parse long data: " + valuePassed);
            }

            return toReturn;
        }

        SerializableLong toGen = new SerializableLong();

        if (valuePassed is decimal)
        {
            // decimal.ToInt64 truncates toward zero, so 7.8m gives 7; out-of-range values throw
            // OverflowException.
            toGen.Current = decimal.ToInt64((decimal)valuePassed);
            return toGen;
        }
        if (valuePassed is long)
        {
            toGen.Current = (long)valuePassed;
            return toGen;
        }
        // Null passes every type test above; it logs and returns a boxed int 0, not a
        // SerializableLong.
        if (valuePassed == null)
        {
            Error.Log("trying to convert from null to a number");
            return 0;
        }
        return base.ConvertFrom(context, culture, valuePassed);
    }
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object valuePassed, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            // A valuePassed that is not a SerializableLong throws InvalidCastException; every
            // destination other than string goes to the base converter.
            SerializableLong value = (SerializableLong)valuePassed;
            return value.Current.ToString();
        }
        return base.ConvertTo(context, culture, valuePassed, destinationType);
    }


    public override string ToString()
    {
        return Current.ToString();
    }


    #region operator overloading on SerializableLong
    public static implicit operator long(SerializableLong toConvertToLong)
    {
        // Null converts to 0 without logging.
        if (toConvertToLong == null)
        {
            return 0L;
        }
        return toConvertToLong.Current;
    }

    public static implicit operator SerializableLong(long toConvertToSerializableLong)
    {
        SerializableLong serializableLong  = new SerializableLong();     
        serializableLong.Current = toConvertToSerializableLong;
        return serializableLong;
    }

    public static SerializableLong operator ++(SerializableLong toIncrement)
    {
        // Increments the shared object, then returns a new instance with the result, so other
        // references to the old object see the change too.
        toIncrement.Current++;
        return (SerializableLong)toIncrement.Current;
    }
    public static SerializableLong operator --(SerializableLong toIncrement)
    {
        toIncrement.Current--;
        return (SerializableLong)toIncrement.Current;
    }
    #endregion

}
