/*
 * Wraps one native property handle and converts its value between the engine's typed slots (empty,
 * integer, real, string, blob, object) and CLR values. Reads go through GetValue, which dispatches
 * on the reported value type, and GetValueAs then coerces that result to a requested CLR type,
 * recursing through PropertyBag.PopulateObject for nested bags. Writes go through SetValue, which
 * picks one native setter by a fixed order of type tests. The stored Context is needed to wrap
 * returned object handles and to build bags for nested or collection values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Utils;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    [System.Diagnostics.DebuggerTypeProxy(typeof(Debug.PropertyDebuggerTypeProxy))]
    [System.Diagnostics.DebuggerDisplay("{Name}@[{GetHandleAsHexString()}]")]
    public class Property : HandleWrapper, IProperty
    {
        internal Property(Context context, IntPtr hProperty)
            : base(hProperty)
        {
            // Kept so object-typed values can be wrapped, and bags created, in the same context as
            // this property.
            Context = context;
        }

        public Context Context { get; private set; }

        public string Name
        {
            get { return EyeXUtils.GetString(this, EyeX.GetPropertyName); }
        }

        public object Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public PropertyValueType ValueType
        {
            get
            {
                PropertyValueType result;
                EyeX.GetPropertyValueType(this, out result).Validate();
                return result;
            }
        }

        public PropertyFlags Flags
        {
            get
            {
                PropertyFlags result;
                EyeX.GetPropertyFlags(this, out result).Validate();
                return result;
            }
        }

        /// <summary>
        /// The cast unboxes whatever GetValueAs produced, so a conversion it cannot make surfaces
        /// as an InvalidCastException or as the exception thrown by Convert or Enum.Parse.
        /// </summary>
        public TValue GetValueAs<TValue>()
        {
            return (TValue)GetValueAs(typeof(TValue));
        }

        /// <summary>
        /// Only array-style bags can be enumerated: a non-object value, an object handle that is
        /// not a property bag, or a bag of type Object each throw InvalidCastException. Select is
        /// lazy, so per-element conversions run, and can throw, only when the caller enumerates.
        /// </summary>
        public IEnumerable<TValue> GetValueAsEnumerable<TValue>()
        {
            PropertyValueType valueType;
            EyeX.GetPropertyValueType(this, out valueType).Validate();

            if (valueType != PropertyValueType.Object)
            {
                throw new InvalidCastException();
            }
            IntPtr hPropertyBag;
            EyeX.GetPropertyValueAsObject(this, out hPropertyBag).Validate();
            var value = Context.CreateInteractionObject(hPropertyBag);

            if (value.ObjectType != InteractionObjectType.PropertyBag)
            {
                throw new InvalidCastException();
            }
            PropertyBag pb = (PropertyBag)value;
            if (pb.PropertyBagType == PropertyBagType.Object)
            {
                throw new InvalidCastException();
            }

            return pb.Properties.Select(property => property.GetValueAs<TValue>());
        }

        /// <summary>
        /// Tests run in order: null passes through, a value already of the target type is returned
        /// as is, and a bag fills a new instance made by Activator.CreateInstance, which needs a
        /// public parameterless constructor. Otherwise enums are handled, and everything else goes
        /// through Convert.ChangeType with the invariant culture; for example an Integer 5
        /// requested as long becomes 5L.
        /// </summary>
        public object GetValueAs(Type valueType)
        {
            var value = Value;
            if (value == null) return null;
            if (valueType.IsInstanceOfType(value)) return value;
            var valuePb = value as PropertyBag;
            if (valuePb != null)
            {
                value = Activator.CreateInstance(valueType);
                valuePb.PopulateObject(value);
                return value;
            }
            // An enum target parses a string value by member name; any other value, such as an
            // integer, is returned unchanged and left to the caller's cast.
            if(valueType.IsEnum)
            {
                var stringValue = value as string;
                if (stringValue != null)
                {
                    return Enum.Parse(valueType, stringValue);
                }
                return value;
            }
            return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True only when every bit of ManualCloning is set in the property's flags.
        /// </summary>
        internal bool IsManuallyCloned { get { return (Flags & PropertyFlags.ManualCloning) == PropertyFlags.ManualCloning; } }

        /// <summary>
        /// Every call asks the native side for the value type first, so the result always reflects
        /// the current slot, and an unknown type throws NotSupportedException.
        /// </summary>
        public object GetValue()
        {
            PropertyValueType valueType;
            EyeX.GetPropertyValueType(this, out valueType).Validate();

            switch (valueType)
            {
                case PropertyValueType.Empty:
                    return null;
                case PropertyValueType.Integer:
                    int intValue;
                    EyeX.GetPropertyValueAsInteger(this, out intValue).Validate();
                    return intValue;
                case PropertyValueType.Real:
                    double realValue;
                    EyeX.GetPropertyValueAsReal(this, out realValue).Validate();
                    return realValue;
                case PropertyValueType.String:
                    return EyeXUtils.GetString(this, EyeX.GetPropertyValueAsString);
                case PropertyValueType.Blob:
                    return EyeXUtils.GetBufferData<byte>(this, EyeX.GetPropertyValueAsBlob);
                // An object handle that is not a bag is returned as the wrapper, a bag of type
                // Object as the bag itself, and an array bag as a lazy sequence of its element
                // values.
                case PropertyValueType.Object:
                    IntPtr hPropertyBag;
                    EyeX.GetPropertyValueAsObject(this, out hPropertyBag).Validate();
                    InteractionObject obj = Context.CreateInteractionObject(hPropertyBag);
                    if (obj.ObjectType != InteractionObjectType.PropertyBag)
                    {
                        return obj;
                    }
                    PropertyBag pb = (PropertyBag)obj;
                    if (pb.PropertyBagType == PropertyBagType.Object)
                    {
                        return pb;
                    }
                    return pb.Properties.Select(property => property.Value);
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Unexpected property value type: {0}", valueType));
            }
        }

        /// <summary>
        /// The order of the tests matters: byte[] and string are both IEnumerable, so they must be
        /// handled before the general enumerable branch, or they would be stored as array bags of
        /// bytes or characters.
        /// </summary>
        private void SetValue(object value)
        {
            if (value == null)
            {
                EyeX.ClearPropertyValue(this).Validate();
                return;
            }

            // float, uint, long, ulong and decimal are widened to double and stored as Real.
            if (value is float || value is uint || value is long || value is ulong || value is decimal)
            {
                value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                EyeX.SetPropertyValueAsReal(this, (double)value).Validate();
                return;
            }

            // This is required as there's no Blob type in C# and sending a byte[] will lead to an integer
            // value to be sent. Sending a byte[] as a Blob, requires extra work here.
            byte[] byteArray = (value as byte[]);
            if (byteArray != null)
            {
                // The pin keeps the array from moving while native code reads its address, and is
                // released as soon as the call returns.
                using (Pin<byte[]> pin = Pin.Create(byteArray))
                {
                    EyeX.SetPropertyValueAsBlob(this, pin.Address, byteArray.Length).Validate();
                }
                return;
            }

            if (value is bool)
            {
                // The bool becomes the integer form used by EyeXBoolean and then falls through to
                // the integer setter below.
                value = new EyeXBoolean((bool)value).integerValue;
            }

            if (value is sbyte || value is byte || value is short || value is ushort)
            {
                value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }

            // Enums are stored through the integer setter by casting the boxed value to int.
            if (value is int||value.GetType().IsEnum)
            {
                EyeX.SetPropertyValueAsInteger(this, (int)value).Validate();
                return;
            }

            var stringValue = value as string;
            if (stringValue != null)
            {
                EyeX.SetPropertyValueAsString(this, stringValue).Validate();
                return;
            }

            // A bag-like value is turned into a native object by the context before being
            // attached; a null result becomes the empty handle.
            var propertyBag = value as IPropertyBag;
            if (propertyBag != null)
            {
                var result = Context.CreateInteractionObject(propertyBag);
                EyeX.SetPropertyValueAsObject(this, HandleWrapper.EmptyIfNull(result)).Validate();
                return;
            }

            // The sequence is copied into an array, and each element becomes an unnamed property
            // of a new Array bag through the Value setter, so elements follow these same rules
            // recursively; three ints become an array bag of three Integer properties.
            var values = value as System.Collections.IEnumerable;
            if (values != null)
            {
                var valueEntries = values.Cast<object>().ToArray();
                var pb = Context.CreatePropertyBag(PropertyBagType.Array);
                foreach (var v in valueEntries)
                {
                    pb.CreateProperty("").Value = v;
                }
                EyeX.SetPropertyValueAsObject(this, HandleWrapper.EmptyIfNull(pb)).Validate();
                return;
            }

            // Any other object is converted into a bag by the context, which is then attached as
            // the property's object value.
            PropertyBag result2 = Context.CreatePropertyBagFromObject(value);

            EyeX.SetPropertyValueAsObject(this, HandleWrapper.EmptyIfNull(result2)).Validate();
        }

        /// <summary>
        /// Built from Flags on first read and reused afterwards.
        /// </summary>
        object[] _attributes;
        public object[] Attributes
        {
            get
            {
                if (_attributes == null)
                {
                    _attributes = new object[] { new PropertyFlagsAttribute(Flags) };
                }
                return _attributes;
            }
        }

        /// <summary>
        /// Maps each native value type to the CLR type GetValue returns for it; a value type not
        /// listed gives null.
        /// </summary>
        Type IProperty.ValueType
        {
            get
            {
                switch (ValueType)
                {
                    case PropertyValueType.Empty: return typeof(object);
                    case PropertyValueType.Integer: return typeof(int);
                    case PropertyValueType.Real: return typeof(double);
                    case PropertyValueType.String: return typeof(string);
                    case PropertyValueType.Object: return typeof(IPropertyBag);
                    case PropertyValueType.Blob: return typeof(byte[]);
                    default: return null;
                }
            }
        }
    }
}
