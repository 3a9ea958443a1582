/*
 * Wraps an int in a mutable reference object that JSON stores as a bare number and that the .NET
 * component model can convert to and from strings, ints and decimals. The class is its own
 * TypeConverter, so TypeDescriptor builds a converter instance through the parameterless
 * constructor and passes the value to ConvertFrom or ConvertTo as an argument, apart from that
 * instance's own Current. Implicit operators let code treat instances as plain ints, while ++ and
 * -- change the shared object in place. Equality and hashing follow Current, so instances holding
 * the same number equal each other and a boxed int.
 */
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using JsonFx.Json;
using System;
using System.ComponentModel;

[Serializable]
[TypeConverter(typeof(SerializableInt))]
public class SerializableInt : TypeConverter, IJsonSerializable, IConvertible
{
    /// <summary>
    /// JsonFx skips this field during reflection and ReadJson and WriteJson handle it instead, so 5
    /// is stored as the number 5 rather than as an object with a Current member.
    /// </summary>
    [JsonIgnore]
    public int Current = 0;

    public SerializableInt() { }

    public SerializableInt(int defaultVal)
    {
        Current = defaultVal;
    }

    #region IConvertable interface

    /// <summary>
    /// Type.GetTypeCode returns TypeCode.Object for any class, so Convert treats this as an object,
    /// not as Int32.
    /// </summary>
    TypeCode IConvertible.GetTypeCode()
    {
        return Type.GetTypeCode(typeof (SerializableInt));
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
        // In an unchecked context values outside the short range wrap: 70000 becomes 4464.
        return (short)Current;
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
        return Current;
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    { 
        return (long)Current;
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
        throw new NotImplementedException();
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
        throw new NotImplementedException();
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
        throw new NotImplementedException();
    }

    #endregion

    public void ReadJson(JsonReader reader)
    {
        // Reads one JSON number into Current; the instance is filled in place, not replaced.
        Current = reader.Deserialize<int>();
    }

    public void WriteJson(JsonWriter writer)
    {
        writer.Write(Current);
    }

    // Overrides the CanConvertTo method and sets the return value to true if the specified type is an InstanceDescriptor
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(InstanceDescriptor))
            return true;
        return base.CanConvertTo(context, destinationType);
    }
    /// <summary>
    /// Every input is reported valid, whatever its type or value.
    /// </summary>
    public override bool IsValid(ITypeDescriptorContext context, object valueInput)
    {
        return true;
    }
    // Overrides the CanConvertFrom method and sets the return value to true if the specified type is a string, int or decimal
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
            return true;
        if (sourceType == typeof(int))
            return true;
        if (sourceType == typeof(decimal))
            return true;
        return base.CanConvertFrom(context, sourceType);
    }
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object valuePassed)
    {
        if (valuePassed is string)
        {
            // A string is read as Base64, and the first four decoded bytes become the int in the
            // machine's byte order; fewer than four bytes makes BitConverter throw.
            SerializableInt toReturn = new SerializableInt(BitConverter.ToInt32(Convert.FromBase64String((string) valuePassed),0));
            return toReturn;
        }
        if (valuePassed is int)
        {
            SerializableInt toReturn = new SerializableInt();
            toReturn.Current = (int)valuePassed;
            return toReturn;
        }
        if (valuePassed is decimal)
        {
            SerializableInt toReturn = new SerializableInt();
            // decimal.ToInt32 truncates toward zero, so 3.9m gives 3 and -3.9m gives -3; values
            // outside the int range throw OverflowException.
            toReturn.Current = decimal.ToInt32((decimal)valuePassed);
            return toReturn;
        }
        // Every type test above is false for null, so null lands here; it logs and returns a boxed
        // int 0 rather than a SerializableInt.
        if (valuePassed == null)
        {
            Error.Log("trying to convert from null to a number");
            return 0;
        }
        return base.ConvertFrom(context, culture, valuePassed);
    }
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object valuePassed, Type destinationType)
    {
        D.Log("serializableInt convertTo");
        SerializableInt value = new SerializableInt();
        if (destinationType == typeof(string))
        {
            // The string and int branches cast valuePassed directly, so a source of any other type
            // throws InvalidCastException.
            value = (SerializableInt)valuePassed;
            return value.Current.ToString();
        }
        if (destinationType == typeof(int))
        {
            value = (SerializableInt)valuePassed;
            return value.Current;
        }
        if (destinationType == typeof(decimal))
        {
            // This branch accepts either a SerializableInt or a boxed int, while the string and int
            // branches expect a SerializableInt.
            value.Current = valuePassed is SerializableInt ? ((SerializableInt)valuePassed).Current : (int)valuePassed;
            return (decimal)value.Current;
        }
        return base.ConvertTo(context, culture, valuePassed, destinationType);
    }

    public override string ToString()
    {
        return Current.ToString();
    }


    /// <summary>
    /// An int compares by value too, so new SerializableInt(5).Equals(5) is true; any other type
    /// goes to base.Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj is SerializableInt)
        {
            SerializableInt sInt = obj as SerializableInt;
            return (sInt.Current == this.Current);
        }
        if (obj is int)
        {
            return (Current == ((int) obj));
        }
        return base.Equals(obj);
    }



    /// <summary>
    /// Hashing on Current keeps equal instances, and an instance and its equal int, in the same
    /// bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return Current.GetHashCode();
    }

    #region operator overloading on SerializableInt

    public static implicit operator int(SerializableInt toConvertToInt)
    {
        // A null reference logs and converts to 0 rather than throwing.
        if (toConvertToInt == null)
        {
            Spam.Log("trying to convert a null to int...");
            return 0;
        }
        return toConvertToInt.Current;
    }


    public static implicit operator SerializableInt(int toConvertToSerializableInt)
    {
        SerializableInt serializableInt = new SerializableInt();
        serializableInt.Current = toConvertToSerializableInt;
        return serializableInt;
    }

    /// <summary>
    /// Current changes on the object itself before a new instance is returned, so with a at 5,
    /// after b = a; a++ the variable a holds a new object with 6 and b, the old object, also holds
    /// 6.
    /// </summary>
    public static SerializableInt operator ++(SerializableInt toIncrement)
    {
        toIncrement.Current++;
        return (SerializableInt)toIncrement.Current;
    }
    /// <summary>
    /// Like ++: decrements the shared object, then returns a fresh instance holding the result.
    /// </summary>
    public static SerializableInt operator --(SerializableInt toIncrement)
    {
        toIncrement.Current--;
        return (SerializableInt)toIncrement.Current;
    }

    #endregion
}
