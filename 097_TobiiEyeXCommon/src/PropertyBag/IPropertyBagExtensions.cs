using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;

using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Defines extension methods for IProperty and IPropertyBag.
    /// </summary>
    public static class IPropertyBagExtensions
    {

        #region TryGetValue Methods

        public static bool TryGetValue(this IPropertyBag self, string propertyName, out object value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                value = property.Value;
                return true;
            }

            value = null;
            return false;
        }

        public static bool TryGetValue(this IPropertyBag self, string propertyName, Type targetType, out object value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                // Returns true whenever the property exists, even if the converted value is null.
                value = property.GetConvertedValue(targetType);
                return true;
            }

            value = null;
            return false;
        }

        public static bool TryGetValue<TValue>(this IPropertyBag self, string propertyName, out TValue value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                value = property.GetConvertedValue<TValue>();
                return true;
            }

            value = default(TValue);
            return false;
        }

        #endregion TryGetValue Methods

        #region GetValue Methods

        public static object GetValue(this IPropertyBag self, string propertyName, Type targetType)
        {
            object result;
            if (self.TryGetValue(propertyName, targetType, out result))
            {
                return result;
            }

            throw new Exception(string.Format("Missing property named: {0}", propertyName));
        }

        public static TValue GetValue<TValue>(this IPropertyBag self, string propertyName)
        {
            // If the converted value is null and TValue is a value type, unboxing throws
            // NullReferenceException.
            return (TValue)self.GetValue(propertyName, typeof(TValue));
        }

        public static TValue GetValueOrDefault<TValue>(this IPropertyBag self, string propertyName)
        {
            TValue result;
            // Returns default both when the property is missing and when its value converts to
            // default, so callers cannot tell the two apart.
            if (self.TryGetValue(propertyName, out result))
            {
                return result;
            }

            return default(TValue);
        }

        /// <summary>
        /// Returns the value of the named property of the property bag, without conversion
        /// </summary>
        /// <param name="self">The property bag object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>Property value in a generic object form or null if no match for the given propertyName parameter</returns>
        public static object GetValueOrDefault(this IPropertyBag self, string propertyName)
        {
            object result;
            if (self.TryGetValue(propertyName, out result))
            {
                return result;
            }

            return null;
        }

        public static TValue GetValueOrFallback<TValue>(this IPropertyBag self, string propertyName, Func<TValue> getFallbackValue)
        {
            TValue value;
            if (self.TryGetValue(propertyName, out value))
            {
                return value;
            }

            return getFallbackValue();
        }

        public static TValue GetValueOrFallback<TValue>(this IPropertyBag self, string propertyName, TValue fallbackValue)
        {
            // The fallback is evaluated by the caller before this call, whether or not it is used.
            return self.GetValueOrFallback(propertyName, () => fallbackValue);
        }

        /// <summary>
        /// Leaner GetValue that doesn't try to convert the value.
        /// </summary>
        public static TValue GetValueLean<TValue>(this IPropertyBag self, string propertyName)
        {
            IProperty property;
            self.TryGetProperty(propertyName, out property);
            return (TValue)property.Value;
        }

        /// <summary>
        /// Leaner TryGetValue that doesn't try to convert the value.
        /// </summary>
        public static bool TryGetValueLean<TValue>(this IPropertyBag self, string propertyName, out TValue value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                // No conversion: a boxed int read as long throws InvalidCastException, because
                // unboxing needs the exact type.
                value = (TValue)property.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        #endregion GetValue Methods

        #region Get Volatiles

        /// <summary>
        /// Returns all non-volatile properties in this property bag
        /// </summary>
        public static IEnumerable<IProperty> GetNonVolatileProperties(this IPropertyBag self)
        {
            // Volatile properties are left out of copying, comparison, JSON export and the set
            // operations.
            return self.GetProperties().
                Where(x => !x.IsVolatile());
        }

        #endregion Get Volatiles

        #region Copy

        /// <summary>
        /// Creates a new property bag containing all of the properties in the specified property bag.
        /// If the property bag is copiable (<see cref="ICopyableObject"/>), the copy is done using the 'CreateDeepObjectCopy' method,
        /// otherwise, a new MutablePropertyBag is created and all non-volatile properties from this property bag are copied to it via the
        /// CopyPropertiesUnsafe method.
        /// </summary>
        public static IMutablePropertyBag CreateDeepCopy(this IPropertyBag self)
        {
            var copyable = self as ICopyableObject;
            if (copyable != null)
            {
                // Throws InvalidCastException if the copy is not an IMutablePropertyBag.
                return (IMutablePropertyBag) copyable.CreateDeepObjectCopy();
            }

            var bag = new MutablePropertyBag();
            var props = self.GetNonVolatileProperties();
            bag.CopyPropertiesUnsafe(props);
            return bag;
        }

        #endregion Copy

        #region Equality Operations

        /// <summary>
        /// Performs a deep comparison between two property bags
        /// </summary>
        /// <param name="self">left operand</param>
        /// <param name="bag2">right operand</param>
        /// <returns>returns a boolean representing if the two property bags are the same</returns>
        public static bool EqualsPropertyBag(this IPropertyBag self, IPropertyBag bag2)
        {
            // Two null bags are equal.
            if (ReferenceEquals(self, bag2))
            {
                return true;
            }

            if (self == null || bag2 == null)
            {
                return false;
            }

            var thisProps = self.GetNonVolatileProperties().ToList();
            // ToDictionary throws ArgumentException if two properties share a name.
            var thatProps = bag2.GetNonVolatileProperties().ToDictionary(prop => prop.Name);

            // With equal counts and every left name found on the right, both bags hold the same
            // set of names.
            if (thisProps.Count() != thatProps.Count())
            {
                return false;
            }

            foreach (var prop in thisProps)
            {
                IProperty otherProp;
                if (!thatProps.TryGetValue(prop.Name, out otherProp))
                { //The other property bag does not contain this property name
                    return false;
                }
                
                if (!EqualsProperty(prop, otherProp))
                { //The values of the properties were not the same
                    return false;
                }
            }

            return true;
        }

        private static bool EqualsObj(object obj1, object obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 == null || obj2 == null)
            {
                return false;
            }

            {
                var propertyBag1 = obj1 as IPropertyBag;
                var propertyBag2 = obj2 as IPropertyBag;
                // If only one operand is a bag, the other cast is null and EqualsPropertyBag
                // returns false for it.
                if (propertyBag1 != null || propertyBag2 != null)
                {
                    if (!propertyBag1.EqualsPropertyBag(propertyBag2))
                    {
                        return false;
                    }
                }
                else
                {
                    var prop1 = obj1 as IProperty;
                    var prop2 = obj2 as IProperty;
                    if (prop1 != null || prop2 != null)
                    {
                        if (!EqualsProperty(prop1, prop2))
                        {
                            return false;
                        }
                    }
                    else if (obj1 is System.Collections.IEnumerable && !(obj1 is string))
                    {
                        if (!EnumerablesEquals(((System.Collections.IEnumerable)obj1).Cast<object>(), (obj2 as System.Collections.IEnumerable)?.Cast<object>()))
                        {
                            return false;
                        }
                    }
                    else if (!obj1.Equals(obj2))
                    { //Safe here because we have already check for each specific case
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool EqualsProperty(IProperty prop1, IProperty prop2)
        {
            if (ReferenceEquals(prop1, prop2))
            {
                return true;
            }

            if (prop1 == null || prop2 == null)
            {
                return false;
            }

            if (!prop1.Name.Equals(prop2.Name))
            {
                return false;
            }

            return EqualsObj(prop1.Value, prop2.Value);
        }

        /// <summary>
        /// The comparison depends on order: {"a","b"} and {"b","a"} are not equal.
        /// </summary>
        private static bool EnumerablesEquals(IEnumerable<object> enumerable1, IEnumerable<object> enumerable2)
        {
            if (ReferenceEquals(enumerable1, enumerable2))
            {
                return true;
            }

            if (enumerable1 == null || enumerable2 == null)
            {
                return false;
            }

            // The sequences are read once each into arrays before comparing.
            var arr1 = enumerable1.ToArray();
            var arr2 = enumerable2.ToArray();

            if (arr1.Count() != arr2.Count())
            {
                return false;
            }

            for (var i = 0; i < arr1.Count(); i++)
            {
                if (!EqualsObj(arr1[i], arr2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Equality Operations

        #region Dynamic

        public static dynamic ToDynamic(this IPropertyBag self)
        {
            return new DynamicPropertyBag(self);
        }

        #endregion Dynamic

        #region To Json

        public static Newtonsoft.Json.Linq.JObject ToJson(this IPropertyBag self, bool enumsAsStrings = true, bool forceCamelCase = false, Dictionary<String, String> translationTable = null)
        {
            var jObject = new Newtonsoft.Json.Linq.JObject();
            // When a translation table is given, forceCamelCase does not change names at any
            // level. Names not in the table are kept as they are. JObject.Add throws if two names
            // end up the same.
            if (translationTable != null)
            {
                foreach (var prop in self.GetNonVolatileProperties())
                {
                    var token = CreateJToken(prop.Value, enumsAsStrings, forceCamelCase, translationTable);
                    var name = prop.Name;
                    String translatedName;
                    if (translationTable.TryGetValue(name, out translatedName))
                    {
                        name = translatedName;
                    }
                    jObject.Add(name, token);
                }
            }
            else
            {
                foreach (var prop in self.GetNonVolatileProperties())
                {
                    var token = CreateJToken(prop.Value, enumsAsStrings, forceCamelCase);
                    var name = prop.Name;
                    if (forceCamelCase)
                    {
                        name = ConvertStringToCamelCase(name);
                    }
                    jObject.Add(name, token);
                }
            }
            return jObject;
        }

        private static string ConvertStringToCamelCase(string str)
        {
            // Only the first character is lowered: "EyePosition" becomes "eyePosition" and "URL"
            // becomes "uRL".
            if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
                return str;

            var result = new System.Text.StringBuilder(str);
            result[0] = char.ToLower(str[0]);
            return result.ToString();
        }

        private static Newtonsoft.Json.Linq.JToken CreateJToken(object value, bool enumsAsStrings, bool forceCamelCase, Dictionary<String, String> translationTable = null)
        {
            if (value == null)
            {
                return null;
            }

            // The order of these checks matters. Bags and convertibles are handled before the
            // general IEnumerable case.
            var valueBag = value as IPropertyBag;
            if (valueBag != null)
            {
                return valueBag.ToJson(enumsAsStrings, forceCamelCase, translationTable);
            }

            if (value is IPropertyBagConvertible)
            {
                return CreateJToken(value.ToPropertyBag(false, false, false), enumsAsStrings, forceCamelCase, translationTable);
            }

            // Strings must be handled before IEnumerable, or they would be written as arrays of
            // characters.
            if (value is string)
            {
                return Newtonsoft.Json.Linq.JToken.FromObject(value);
            }

            var valueEnumerable = value as System.Collections.IEnumerable;
            if (valueEnumerable != null)
            {
                var jArray = new Newtonsoft.Json.Linq.JArray();
                foreach (var item in valueEnumerable)
                {
                    jArray.Add(CreateJToken(item, enumsAsStrings, forceCamelCase, translationTable));
                }
                return jArray;
            }

            var valueType = value.GetType();
            if (valueType.IsEnum)
            {
                // With enumsAsStrings, ToString gives the member name, and flag combinations are
                // joined with ", ". Otherwise the numeric value is written.
                return Newtonsoft.Json.Linq.JToken.FromObject(enumsAsStrings ? value.ToString() : value);
            }

            // Other reference types are turned into a bag first and written as a JSON object.
            if (valueType.IsClass)
            {
                return CreateJToken(value.ToPropertyBag(false, false, false), enumsAsStrings, forceCamelCase, translationTable);
            }

            // Primitives and structs are serialized directly by Newtonsoft.Json.
            return Newtonsoft.Json.Linq.JToken.FromObject(value);
        }

        #endregion To Json

        #region SetValue

        public static void SetValue(this IPropertyBag self, string propertyName, object value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                property.Value = value;
                return;
            }

            // A bag that is not mutable cannot gain new properties, so setting a missing name
            // throws.
            var mutableBag = self as IMutablePropertyBag;
            if (mutableBag == null)
            {
                throw new Exception(string.Format("Can not set value of property: {0}", propertyName));
            }

            mutableBag.GetOrCreateProperty(propertyName).Value = value;
        }

        /// <summary>
        /// Updates the value of an existing property with the passed in value, or adds the property and its value.
        /// </summary>
        /// <param name="propertyName">The property to add or update the value of.</param>
        /// <param name="value">The new value of the property.</param>
        /// <returns>Whether the value changed (it is not set to the same value as before) or not. If property doesn't exist, then
        /// this method will return true since a new property is being added.</returns>
        public static bool UpdateValue(this IPropertyBag self, string propertyName, object value)
        {
            IProperty property;
            if (self.TryGetProperty(propertyName, out property))
            {
                // This compares references: two separately boxed equal numbers, or equal but
                // distinct strings, count as changed.
                bool valueChanged = property.Value != value;
                property.Value = value;
                return valueChanged;
            }

            var mutableBag = self as IMutablePropertyBag;
            if (mutableBag == null)
            {
                throw new Exception(string.Format("Can not set value of property: {0}", propertyName));
            }

            mutableBag.GetOrCreateProperty(propertyName).Value = value;
            return true;
        }

        #endregion SetValue

        #region IO

        public static void ToStream(this IPropertyBag propertyBag, Stream stream, bool enumsAsStrings = true, bool closeStream = true, bool forceCamelCase = false, Dictionary<string, string> translationTable = null)
        {
            string json = (propertyBag.ToJson(enumsAsStrings, forceCamelCase, translationTable)).ToString();

            StreamWriter sw = null;
            try
            {
                // AutoFlush makes sure the text reaches the stream even when closeStream is false
                // and the writer is never disposed. The StreamWriter(Stream) constructor writes
                // UTF-8 without a BOM.
                sw = new StreamWriter(stream)
                {
                    AutoFlush = true
                };
                sw.Write(json);
            }
            finally
            {
                if (closeStream && sw != null)
                {
                    // Disposing the writer also closes the underlying stream.
                    sw.Dispose();
                }
            }
        }

        public static void ToFile(this IPropertyBag propertyBag, string filePath)
        {
            // The directory is only checked when the file does not exist yet.
            if (!File.Exists(filePath))
            {
                var directoryPath = filePath.Substring(0, filePath.LastIndexOf("\\", StringComparison.Ordinal));
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }

            using (var fileStream = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                // OpenOrCreate does not truncate, so without this a shorter JSON would leave
                // trailing bytes of the old content.
                fileStream.SetLength(0);
                // ToStream closes the file stream by default; the using block then disposes it a
                // second time, which does nothing.
                propertyBag.ToStream(fileStream);
            }
            // Runs after the file is written. Failures here are only logged, so the written file
            // is kept either way.
            try
            {
                var fileSecurity = new FileSecurity(filePath, AccessControlSections.All);
                // The rule grants FullControl to the world SID, which is the Everyone group.
                var fileAccessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.ModifyAccessRule(AccessControlModification.Add, fileAccessRule, out bool result);
                File.SetAccessControl(filePath, fileSecurity);
            }
            catch(Exception ex)
            {
                LoggingService.LogWarning(typeof(IPropertyBagExtensions), "Error changing access control on file " + filePath, ex);
            }
        }

        #endregion IO

        #region Logical Operations

        /// <summary>
        /// Performs a union between two property bags, so that the result contains all properties that existed on either or both property bags.
        /// </summary>
        /// <param name="self">left operand</param>
        /// <param name="bag2">right operand</param>
        /// <returns>returns the set operation between the 2 property bags</returns>
        public static IPropertyBag Union(this IPropertyBag self, IPropertyBag bag2)
        {
            // Flags are includeLeft, includeRight, includeIntersection, unique.
            return self.SetOperation(bag2, true, true, true, false);
        }

        /// <summary>
        /// Performs an intersection between two property bags, so that the result contains the properties that exist in both property bags.
        /// For properties with the same name the value of the left operand is used; nested property bags are intersected recursively.
        /// </summary>
        /// <param name="self">left operand</param>
        /// <param name="bag2">right operand</param>
        /// <returns>returns the set operation between the 2 property bags</returns>
        public static IPropertyBag Intersection(this IPropertyBag self, IPropertyBag bag2)
        {
            return self.SetOperation(bag2, false, false, true, false);
        }

        /// <summary>
        /// Performs an intersection between two property bags, so that the result contains the properties that exist in both property bags.
        /// Properties where the same name has equal values in both property bags will not be included.
        /// </summary>
        /// <param name="self">left operand</param>
        /// <param name="bag2">right operand</param>
        /// <returns>returns the set operation between the 2 property bags</returns>
        public static IPropertyBag UniqueIntersection(this IPropertyBag self, IPropertyBag bag2)
        {
            return self.SetOperation(bag2, false, false, true, true);
        }

        /// <summary>
        /// Performs a set operation between two property bags, depending on the boolean inputs includes properties (from left or right operand) that exist in both property bags
        /// and the ones that only exist in either one of the property bags.
        /// </summary>
        /// <param name="self">left operand</param>
        /// <param name="bag2">right operand</param>
        /// <param name="includeLeft">whether to include the properties only in the left operand in the intersection result</param>
        /// <param name="includeRight">whether to include the properties only in the right operand in the intersection result</param>
        /// <param name="includeIntersection">whether to include properties that is in both left and right operands in the intersection result</param>
        /// <param name="unique">whether to leave out properties with a name that is the same in both operands and equal values - this does not apply to nested IPropertyBags</param>
        /// <returns>returns the set operation between the 2 property bags</returns>
        private static IPropertyBag SetOperation(this IPropertyBag self, IPropertyBag bag2, bool includeLeft, bool includeRight, bool includeIntersection, bool unique)
        {
            if (ReferenceEquals(self, bag2))
            {
                // Runs before the null checks. An operation of a bag with itself yields a copy of
                // it, not the same instance.
                return self.CreateDeepCopy();
            }

            // Here the result is the operand instance itself, not a copy.
            if ((includeLeft || includeIntersection) && bag2 == null)
            {
                return self;
            }

            if ((includeRight || includeIntersection) && self == null)
            {
                return bag2;
            }

            if (self == null || bag2 == null)
            {
                return null;
            }

            var resultBag = new MutablePropertyBag();

            // Names must be unique within each bag, or ToDictionary throws ArgumentException.
            var thisProps = self.GetNonVolatileProperties().ToDictionary(prop => prop.Name);
            var thatProps = bag2.GetNonVolatileProperties().ToDictionary(prop => prop.Name);

            if (includeIntersection)
            {
                // Common names are visited in the order of the left bag.
                var commonPropNames = thisProps.Keys.Intersect(thatProps.Keys);
                foreach (var propName in commonPropNames)
                {
                    var leftProp = thisProps[propName];
                    var rightProp = thatProps[propName];
                    object value = leftProp.Value;
                    if (value is IPropertyBag)
                    {
                        // Nested bags are combined recursively with the same flags, and unique
                        // never drops them. If the right value is not a bag, the null-operand
                        // rules above apply; for the intersections this returns the left nested
                        // bag unchanged.
                        value = SetOperation(leftProp.Value as IPropertyBag, rightProp.Value as IPropertyBag, includeLeft, includeRight, includeIntersection, unique);
                    }
                    else
                    {
                        // The right value is only used for this equality test; the result always
                        // takes the left value.
                        if (unique && Equals(value, rightProp.Value))
                        {
                            continue;
                        }
                    }

                    resultBag.CreateProperty(leftProp.Name, value);
                }
            }

            Action<IEnumerable<string>, IDictionary<string, IProperty>> copyPropertyValue = (names, props) =>
            {
                foreach (var propName in names)
                {
                    var prop = props[propName];
                    // Values are passed on as they stand, with no per-property copy.
                    resultBag.CreateProperty(propName, prop.Value);
                }
            };

            if (includeLeft)
            {
                copyPropertyValue(thisProps.Keys.Except(thatProps.Keys), thisProps);
            }

            if (includeRight)
            {
                copyPropertyValue(thatProps.Keys.Except(thisProps.Keys), thatProps);
            }

            return resultBag;
        }

        #endregion Logical Operations
    }
}
