/*
 * Translates property-bag messages to and from JSON, renaming literal strings between their
 * internal values and camelCase names on the wire. The static constructor reflects over the public
 * static fields of four literal classes and builds two maps. One maps each field's value to its
 * camelCase field name, and the other maps that name back to the value. It also sets
 * JsonPropertyBag's bounds and mask literal names from the first map. Serialize and Deserialize
 * each bump an instrumentation counter, then pass the matching map to the property bag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Tobii.EyeX.Brokering.Agents.Web;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Serializers
{
  public class JsonMessageSerializer : IMessageSerializer
  {
    private readonly IInstrumentation _instrumentation;
    private static readonly Dictionary<string, string> _pascalLiteralValuesToCamelLiteralNames;
    private static readonly Dictionary<string, string> _camelLiteralNamesToPascalLiteralValues;

    /// <summary>
    /// The instrumentation is required because both Serialize and Deserialize increment counters on
    /// it.
    /// </summary>
    public JsonMessageSerializer(IInstrumentation instrumentation)
    {
      if (instrumentation == null)
      {
        throw new ArgumentNullException(nameof (instrumentation));
      }

      this._instrumentation = instrumentation;
    }

    static JsonMessageSerializer()
    {
      JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames = new Dictionary<string, string>();
      JsonMessageSerializer._camelLiteralNamesToPascalLiteralValues = new Dictionary<string, string>();
      Type[] types = new Type[4]
      {
        typeof (Literals),
        typeof (SharedLiterals),
        typeof (InternalLiterals),
        typeof (WebLiterals)
      };
      int index = 0;
      while (index < types.Length)
      {
        Type type = types[index];
        foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
        {
          // Every public static field of these classes is cast to string, so a field of any other
          // type would make type initialization fail.
          string key = (string) field.GetValue((object) null);
          string str = JsonMessageSerializer.ConvertStringToCamelCase(field.Name);
          // The first occurrence wins. Across the four types, in array order, a later field whose
          // value or camelCase name is already present is skipped in that map.
          if (!JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames.ContainsKey(key))
          {
            JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames.Add(key, str);
          }

          if (!JsonMessageSerializer._camelLiteralNamesToPascalLiteralValues.ContainsKey(str))
          {
            JsonMessageSerializer._camelLiteralNamesToPascalLiteralValues.Add(str, key);
          }
        }
        ++index;
      }
      // These lookups need the maps already filled and throw KeyNotFoundException if no literal
      // has the given value, which would break the type's initialization.
      JsonPropertyBag.BoundsLiterals.BoundsLiteral = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Bounds"];
      JsonPropertyBag.BoundsLiterals.Data = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Data"];
      JsonPropertyBag.BoundsLiterals.Height = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Height"];
      JsonPropertyBag.BoundsLiterals.Width = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Width"];
      JsonPropertyBag.BoundsLiterals.X = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["X"];
      JsonPropertyBag.BoundsLiterals.Y = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Y"];
      JsonPropertyBag.MaskLiterals.MaskLiteral = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Mask"];
      JsonPropertyBag.MaskLiterals.Data = JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames["Data"];
    }

    /// <summary>
    /// Only the first character is lowered: "FooBar" becomes "fooBar" and "ID" becomes "iD". Null,
    /// empty, and strings that already start lowercase are returned unchanged.
    /// </summary>
    private static string ConvertStringToCamelCase(string str)
    {
      if (string.IsNullOrEmpty(str))
      {
        return str;
      }

      if (!char.IsUpper(str[0]))
      {
        return str;
      }

      StringBuilder stringBuilder = new StringBuilder(str);
      stringBuilder[0] = char.ToLower(str[0]);
      return stringBuilder.ToString();
    }

    public void Serialize(Stream targetStream, IPropertyBag message)
    {
      this._instrumentation.Increment(CounterEnum.JsonMessagesSerialized, 1);
      // Outgoing property names go through the value-to-camelCase map, the reverse of the map
      // Deserialize uses, so a round trip restores the internal values.
      message.ToStream(targetStream, false, false, false, (IReadOnlyDictionary<string, string>) JsonMessageSerializer._pascalLiteralValuesToCamelLiteralNames);
    }

    public IPropertyBag Deserialize(Stream sourceStream)
    {
      this._instrumentation.Increment(CounterEnum.JsonMessagesDeserialized, 1);
      return JsonPropertyBag.FromStream(sourceStream, (IReadOnlyDictionary<string, string>) JsonMessageSerializer._camelLiteralNamesToPascalLiteralValues);
    }
  }
}
