// Stands in for JsonFx.Json 1.x (JsonReader, JsonWriter, JsonName, JsonIgnore, IJsonSerializable), handing the work
// on to Newtonsoft.Json. Kept from JsonFx: public fields (not [NonSerialized]) and read/write properties are serialised, JsonName
// renames, JsonIgnore skips, a member equal to its [DefaultValue] is left out, enums go by name, an
// IJsonSerializable writes itself and a JSON number or string is coerced into it through its [TypeConverter],
// `object` targets get int/long/double/string/bool, Dictionary<string, object> and object[], and one reader
// yields back-to-back top-level values, then default(T).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NJ = Newtonsoft.Json;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonNameAttribute : Attribute
	{
		public string Name;
		public JsonNameAttribute(string name) { Name = name; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JsonIgnoreAttribute : Attribute { }

	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);
		void WriteJson(JsonWriter writer);
	}

	public class JsonReader
	{
		readonly NJ.JsonReader reader;
		readonly NJ.JsonSerializer serializer;
		bool atValue;

		public JsonReader(string input)
		{
			reader = new NJ.JsonTextReader(new StringReader(input ?? "")) { SupportMultipleContent = true };
			serializer = JsonFxSettings.Serializer;
		}

		internal JsonReader(NJ.JsonReader reader, NJ.JsonSerializer serializer)
		{
			this.reader = reader;
			this.serializer = serializer;
			atValue = true;
		}

		/// <summary>Reads the next value (within ReadJson: the current one); default(T) once the input is used up.</summary>
		public T Deserialize<T>()
		{
			if (!atValue && !reader.Read())
				return default(T);
			atValue = false;
			return serializer.Deserialize<T>(reader);
		}

		public static T Deserialize<T>(string value)
		{
			return new JsonReader(value).Deserialize<T>();
		}
	}

	public class JsonWriter
	{
		readonly NJ.JsonWriter writer;
		readonly NJ.JsonSerializer serializer;

		internal JsonWriter(NJ.JsonWriter writer, NJ.JsonSerializer serializer)
		{
			this.writer = writer;
			this.serializer = serializer;
		}

		public void Write(object value)
		{
			serializer.Serialize(writer, value);
		}

		public static string Serialize(object value)
		{
			var text = new StringWriter(CultureInfo.InvariantCulture);
			JsonFxSettings.Serializer.Serialize(text, value);
			return text.ToString();
		}
	}

	static class JsonFxSettings
	{
		internal static readonly NJ.JsonSerializer Serializer = NJ.JsonSerializer.Create(new NJ.JsonSerializerSettings {
			ContractResolver = new Resolver(),
			Converters = { new StringEnumConverter(), new SelfSerializingConverter(), new PlainObjectConverter() },
			DateParseHandling = NJ.DateParseHandling.None,
			DateTimeZoneHandling = NJ.DateTimeZoneHandling.Utc,
			Culture = CultureInfo.InvariantCulture,
		});
	}

	class Resolver : DefaultContractResolver
	{
		const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance;

		protected override List<MemberInfo> GetSerializableMembers(Type type)
		{
			return type.GetFields(Public).Cast<MemberInfo>()
				.Concat(type.GetProperties(Public).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
				.Where(m => !m.IsDefined(typeof(JsonIgnoreAttribute), true))
				.ToList();
		}

		protected override JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			var name = member.GetCustomAttribute<JsonNameAttribute>(true);
			if (name != null)
				property.PropertyName = name.Name;
			var defaultValue = member.GetCustomAttribute<DefaultValueAttribute>(true);
			if (defaultValue != null)
			{
				object def = defaultValue.Value;
				var getter = property.ValueProvider;
				property.ShouldSerialize = o => {
					object v = getter.GetValue(o);
					return !(def == null ? v == null : def.Equals(v) || v != null && v.Equals(def));
				};
			}
			return property;
		}
	}

	/// <summary>IJsonSerializable: written by WriteJson; read from a number or string through the type's TypeConverter, else by ReadJson.</summary>
	class SelfSerializingConverter : NJ.JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(IJsonSerializable).IsAssignableFrom(objectType);
		}

		public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
		{
			((IJsonSerializable)value).WriteJson(new JsonWriter(writer, serializer));
		}

		public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
		{
			if (reader.TokenType == NJ.JsonToken.Null)
				return null;
			var converter = ConverterOf(objectType);
			object value = reader.Value;
			if (reader.TokenType == NJ.JsonToken.Integer || reader.TokenType == NJ.JsonToken.Float)
			{
				decimal number;
				if (converter.CanConvertFrom(typeof(decimal)) && TryDecimal(value, out number))
					value = number;
			}
			if (value != null && converter.CanConvertFrom(value.GetType()))
				return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
			var result = (IJsonSerializable)Activator.CreateInstance(objectType);
			result.ReadJson(new JsonReader(reader, serializer));
			return result;
		}

		/// <summary>The type's [TypeConverter], its type named in the type's own assembly (and load context) first.</summary>
		static TypeConverter ConverterOf(Type type)
		{
			var attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute));
			Type converterType = attribute == null ? null : Type.GetType(attribute.ConverterTypeName,
				name => name.Name == type.Assembly.GetName().Name ? type.Assembly : null, null);
			return converterType == null ? TypeDescriptor.GetConverter(type) : (TypeConverter)Activator.CreateInstance(converterType);
		}

		static bool TryDecimal(object value, out decimal number)
		{
			try { number = Convert.ToDecimal(value, CultureInfo.InvariantCulture); return true; }
			catch (OverflowException) { number = 0; return false; }
		}
	}

	/// <summary>Values read into `object`: int where it fits, else long; double; string; bool; Dictionary&lt;string, object&gt;; object[].</summary>
	class PlainObjectConverter : NJ.JsonConverter
	{
		public override bool CanWrite { get { return false; } }

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case NJ.JsonToken.Integer:
					if (reader.Value is long l && l >= int.MinValue && l <= int.MaxValue)
						return (int)l;
					return reader.Value;
				case NJ.JsonToken.StartObject:
					var members = new Dictionary<string, object>();
					while (reader.Read() && reader.TokenType == NJ.JsonToken.PropertyName)
					{
						string key = (string)reader.Value;
						reader.Read();
						members[key] = ReadJson(reader, objectType, null, serializer);
					}
					return members;
				case NJ.JsonToken.StartArray:
					var items = new List<object>();
					while (reader.Read() && reader.TokenType != NJ.JsonToken.EndArray)
						items.Add(ReadJson(reader, objectType, null, serializer));
					return items.ToArray();
				default:
					return reader.Value;
			}
		}
	}
}
