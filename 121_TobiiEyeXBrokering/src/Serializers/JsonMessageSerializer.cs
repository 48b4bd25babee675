/*
 * Serializes and deserializes property-bag messages as JSON, translating literals between their
 * values and camel-cased names. A static constructor builds two lookup tables once by reflecting
 * over the public static fields of four literal classes. It also sets the bounds and mask names
 * that JsonPropertyBag uses. Serialize and Deserialize each increment an instrumentation counter
 * and then pass the matching table to the property bag.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;
using Stream = System.IO.Stream;

namespace Tobii.EyeX.Brokering.Serializers
{
    public class JsonMessageSerializer : IMessageSerializer
    {
        private readonly IInstrumentation _instrumentation;

        /// <summary>
        /// Maps each literal field's value to its camel-cased field name. For example, a field
        /// FooBar with value "FooBar" maps "FooBar" to "fooBar".
        /// </summary>
        private static readonly Dictionary<string, string> _pascalLiteralValuesToCamelLiteralNames;
        /// <summary>
        /// This is the reverse table, mapping each camel-cased field name back to the field's
        /// value.
        /// </summary>
        private static readonly Dictionary<string, string> _camelLiteralNamesToPascalLiteralValues;

        public JsonMessageSerializer(IInstrumentation instrumentation)
        {
            if (instrumentation == null)
            {
                throw new ArgumentNullException("instrumentation");
            }

            _instrumentation = instrumentation;
        }

        static JsonMessageSerializer()
        {
            _pascalLiteralValuesToCamelLiteralNames = new Dictionary<string, string>();
            _camelLiteralNamesToPascalLiteralValues = new Dictionary<string, string>();

            // Generate lookup tables
            var types = new[] 
            { 
                typeof(Tobii.Interaction.Framework.Literals), 
                typeof(Tobii.Interaction.Framework.SharedLiterals),
                typeof(Tobii.Interaction.Framework.InternalLiterals),
                typeof(Agents.Web.WebLiterals)
            };

            foreach (var type in types)
            {
                foreach (var fieldInfo in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                {
                    // The cast requires every public static field of these types to hold a string,
                    // or type initialization fails.
                    var fieldValue = (string)fieldInfo.GetValue(null);
                    var camelCasedName = ConvertStringToCamelCase(fieldInfo.Name);

                    // When several fields share a value or a camel-cased name, the first one seen
                    // is kept. Classes earlier in the types array therefore take precedence.
                    if (!_pascalLiteralValuesToCamelLiteralNames.ContainsKey(fieldValue))
                    {
                        _pascalLiteralValuesToCamelLiteralNames.Add(fieldValue, camelCasedName);
                    }

                    if (!_camelLiteralNamesToPascalLiteralValues.ContainsKey(camelCasedName))
                    {
                        _camelLiteralNamesToPascalLiteralValues.Add(camelCasedName, fieldValue);
                    }
                }
            }

            // These lookups require reflected literals whose values are Bounds, Data, Height,
            // Width, X, Y and Mask. A missing one throws KeyNotFoundException inside the static
            // constructor, so the whole type becomes unusable.
            JsonPropertyBag.BoundsLiterals.BoundsLiteral = _pascalLiteralValuesToCamelLiteralNames["Bounds"];
            JsonPropertyBag.BoundsLiterals.Data = _pascalLiteralValuesToCamelLiteralNames["Data"];
            JsonPropertyBag.BoundsLiterals.Height = _pascalLiteralValuesToCamelLiteralNames["Height"];
            JsonPropertyBag.BoundsLiterals.Width = _pascalLiteralValuesToCamelLiteralNames["Width"];
            JsonPropertyBag.BoundsLiterals.X = _pascalLiteralValuesToCamelLiteralNames["X"];
            JsonPropertyBag.BoundsLiterals.Y = _pascalLiteralValuesToCamelLiteralNames["Y"];

            JsonPropertyBag.MaskLiterals.MaskLiteral = _pascalLiteralValuesToCamelLiteralNames["Mask"];
            JsonPropertyBag.MaskLiterals.Data = _pascalLiteralValuesToCamelLiteralNames["Data"];
        }

        /// <summary>
        /// Converts <paramref name="str"/> to a camel cased string, e.g. 'fooBar' from 'FooBar'.
        /// If the string is null or empty or the first letter is not upper case, the original string is returned.
        /// </summary>
        /// <param name="str"></param>
        /// <returns>The camel cased string.</returns>
        private static string ConvertStringToCamelCase(string str)
        {
            if (string.IsNullOrEmpty(str)
                || !char.IsUpper(str[0]))
            {
                return str;
            }

            var builder = new System.Text.StringBuilder(str);
            // Only the first character changes, so "URLPath" becomes "uRLPath".
            builder[0] = char.ToLower(str[0]);

            return builder.ToString();
        }

        public void Serialize(Stream targetStream, IPropertyBag message)
        {
            // The counter is incremented before writing, so it also counts messages whose
            // serialization throws.
            _instrumentation.Increment(CounterEnum.MessagesMarshaled, 1);
            // Passing the value-to-camel-name table means outgoing literals are written in camel
            // case.
            message.ToStream(targetStream, false, false, false, _pascalLiteralValuesToCamelLiteralNames);
        }

        public IPropertyBag Deserialize(Stream sourceStream)
        {
            _instrumentation.Increment(CounterEnum.MessagesUnmarshaled, 1);
            // The reverse table maps incoming camel-cased names back to literal values.
            return JsonPropertyBag.FromStream(sourceStream, _camelLiteralNamesToPascalLiteralValues);
        }
    }
}
