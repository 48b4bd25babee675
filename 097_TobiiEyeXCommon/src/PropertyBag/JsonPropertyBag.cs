using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tobii.EyeX.Common.PropertyBag
{
	/// <summary>
	/// A <see cref="PropertyBagBase"/> that wraps a Newtonsoft.Json <see cref="JObject"/> object.
	/// </summary>
	public class JsonPropertyBag : PropertyBagBase
	{
		/// <summary>
		/// Creates a new property bag based on the given JSON string.
		/// </summary>
		/// <param name="json">The JSON string.</param>
		/// <param name="translationTable">(Optional, may be null) A dictionary to translate raw property names to developer friendly names.</param>
		public JsonPropertyBag(string json, IReadOnlyDictionary<string, string> translationTable = null)
			: this(JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }), translationTable)
		{
		}

		/// <summary>
		/// Creates a new property bag based on the given JSON object.
		/// </summary>
		/// <param name="jObject">The JSON object.</param>
		/// <param name="translationTable">(Optional, may be null) A dictionary to translate raw property names to developer friendly names.</param>
		public JsonPropertyBag(JObject jObject, IReadOnlyDictionary<string, string> translationTable = null)
			: base(CreateProperties(jObject, translationTable))
		{
		}

		/// <summary>
		/// Lets the nested bounds and mask readers wrap an already built property list without
		/// parsing again.
		/// </summary>
		private JsonPropertyBag(IEnumerable<IProperty> properties) : base(properties)
		{
		}

		/// <summary>
		/// The reader is disposed at the end, so the given stream is closed after the whole text
		/// has been read.
		/// </summary>
		public static JsonPropertyBag FromStream(Stream stream, IReadOnlyDictionary<string, string> translationTable = null)
		{
			string jsonString;
			using (var streamReader = new StreamReader(stream))
			{
				jsonString = streamReader.ReadToEnd();
			}
			return new JsonPropertyBag(jsonString, translationTable);
		}

		/// <summary>
		/// Only the plain path is offered here, so a bag read from a file keeps its raw property
		/// names.
		/// </summary>
		public static JsonPropertyBag FromFile(string filePath)
		{
			using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				return FromStream(fileStream);
			}
		}

		/// <summary>
		/// A <see cref="Func{T, TResult}"/> that converts from an arbitrary <see cref="Object"/> to type <see cref="Type"/>.
		///
		/// By default, this Func converts values using <see cref="Convert.ChangeType(object, Type)"/>.
		/// </summary>
		public static Func<object, Type, object> ConvertTypes = Convert.ChangeType;

		/// <summary>
		/// Defines the properties that are available in properties that are bounding box property bags
		/// </summary>
		public static class BoundsLiterals
		{
			public static string Data;
			public static string BoundsLiteral;
			public static string Width;
			public static string Height;
			public static string X;
			public static string Y;
		}

		/// <summary>
		/// Defines the properties that are available in the mask property bags
		/// </summary>
		public static class MaskLiterals
		{
			public static string MaskLiteral;
			public static string Data;
		}

		/// <summary>
		/// The Select is deferred, but the base constructor enumerates it once, so every value is
		/// built while the bag is being made.
		/// </summary>
		private static IEnumerable<IProperty> CreateProperties(JObject jObject, IReadOnlyDictionary<string, string> translationTable = null)
		{
			if (translationTable == null)
			{
				return jObject.Properties().Select(jProperty => new BasicProperty(jProperty.Name, GetType(jProperty.Value), GetValue(jProperty.Value)));
			}
			else
			{
				// The mask and bounds names are checked only when a table is given, so with no
				// table those objects come back as ordinary nested bags.
				return jObject.Properties().Select(jProperty =>
				{
					object value;
					if (jProperty.Name == MaskLiterals.MaskLiteral)
						value = GetMaskValue((JObject)jProperty.Value, translationTable);
					else if (jProperty.Name == BoundsLiterals.BoundsLiteral)
						value = GetBoundsValue((JObject)jProperty.Value, translationTable);
                    else
						value = GetValue(jProperty.Value, translationTable);
					// The recorded type comes from the JSON token rather than from the value, so a
					// mask or bounds object is typed as IPropertyBag.
					return new BasicProperty(TranslateName(jProperty.Name, translationTable), GetType(jProperty.Value), value);
				});
			}
		}

		/// <summary>
		/// Width, Height, X and Y are read as double even when the JSON holds integers, so 640
		/// becomes 640.0 with type double.
		/// </summary>
		private static JsonPropertyBag GetBoundsValue(JObject bounds, IReadOnlyDictionary<string, string> translationTable)
		{
			return new JsonPropertyBag(bounds.Properties().Select(property =>
			{
				object value;
				Type type;
				if (property.Name == BoundsLiterals.Data)
				{
                    // A Data entry is read again with the bounds rules, so nested bounds keep
                    // double coordinates at every depth.
                    value = GetBoundsValue((JObject)property.Value, translationTable);
					type = typeof(IPropertyBag);
                }
				else if (property.Name == BoundsLiterals.Width || property.Name == BoundsLiterals.Height || property.Name == BoundsLiterals.X || property.Name == BoundsLiterals.Y)
				{
                    value = property.Value.ToObject<double>();
                    type = value.GetType();
                }
                else
				{
                    value = GetValue(property.Value, translationTable);
                    type = GetType(property.Value);
                }
				return new BasicProperty(TranslateName(property.Name, translationTable), type, value);
            }));
		}

		/// <summary>
		/// Creates a new IPropertyBag based on the given mask value.
		/// </summary>
		/// <param name="mask">The mask JObject.</param>
		/// <param name="translationTable">(Optional, may be null) A dictionary to translate raw property names to developer friendly names.</param>
		public static JsonPropertyBag GetMaskValue(JObject mask, IReadOnlyDictionary<string, string> translationTable)
		{
			return new JsonPropertyBag(mask.Properties().Select(property =>
			{
				object value;
				Type type;
				if (property.Name == MaskLiterals.Data)
				{
					// The Data entry is read as a byte array, which the serializer fills from a
					// base64 string or an array of numbers, and its type is recorded as
					// a byte array.
					value = property.Value.ToObject<byte[]>();
					type = typeof(byte[]);
                }
				else
				{
					value = GetValue(property.Value, translationTable);
					type = GetType(property.Value);
				}
				return new BasicProperty(TranslateName(property.Name, translationTable), type, value);
            }));
		}

        /// <summary>
        /// Maps a token kind to the type stored beside its value; a JSON null is recorded as
        /// object.
        /// </summary>
        private static Type GetType(JToken jToken)
		{
			switch (jToken.Type)
			{
				case JTokenType.Object:
					return typeof(IPropertyBag);
				case JTokenType.Array:
					return typeof(IEnumerable);
				case JTokenType.Integer:
					return typeof(int);
				case JTokenType.Float:
					return typeof(double);
				case JTokenType.String:
					return typeof(string);
				case JTokenType.Boolean:
					return typeof(bool);
				case JTokenType.None:
				case JTokenType.Null:
					return typeof(object);
				default:
					// Other token kinds, such as dates or raw values, stop the whole bag from
					// being built.
					throw new Exception(string.Format("Unexpected JSON type: {0}", jToken.Type));
			}
		}

		private static object GetValue(JToken jToken, IReadOnlyDictionary<string, string> translationTable = null)
		{
			switch (jToken.Type)
			{
				case JTokenType.Object:
					return new JsonPropertyBag((JObject)jToken, translationTable);
				case JTokenType.Array:
					// The array result is a lazy sequence, so a nested object inside it becomes a
					// new bag each time the sequence is walked.
					return jToken.Select(v => GetValue(v, translationTable));
				case JTokenType.Integer:
					// Integers beyond the int range make ToObject throw, so very large JSON
					// numbers stop the parse.
					return jToken.ToObject<int>();
				case JTokenType.Float:
					return jToken.ToObject<double>();
				case JTokenType.String:
					return jToken.ToObject<string>();
				case JTokenType.Boolean:
					return jToken.ToObject<bool>();
				case JTokenType.None:
				case JTokenType.Null:
					return null;
				default:
					throw new Exception(string.Format("Unexpected JSON type: {0}", jToken.Type));
			}
		}

		/// <summary>
		/// Names missing from the table keep their raw spelling.
		/// </summary>
		private static string TranslateName(string propertyName, IReadOnlyDictionary<string, string> translationTable)
		{
			string translatedPropertyName;
			if (translationTable == null || !translationTable.TryGetValue(propertyName, out translatedPropertyName))
			{
				return propertyName;
			}
			return translatedPropertyName;
		}
	}
}
