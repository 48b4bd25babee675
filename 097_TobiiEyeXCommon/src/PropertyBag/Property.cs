using System.Diagnostics;
using Tobii.EyeX.Common.PropertyBag.Debug;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
	/// <summary>
	///     Base implementation of a single property with an interchangeable data source.
	/// </summary>
	[DebuggerTypeProxy(typeof(PropertyDebuggerTypeProxy))]
	public abstract class PropertyBase : IProperty
	{
		private static readonly object[] EmtpyAttributes = new object[0];

		private readonly string _name;
		private readonly object[] _attributes;

		/// <summary>
		/// Initializes a new instance of <see cref="PropertyBase"/>.
		/// </summary>
		/// <param name="name">The name of the new property.</param>
		/// <param name="attributes">The (optional) attributes of the property.</param>
		protected PropertyBase(string name, object[] attributes)
		{
			_name = name;
			// A null list becomes the shared empty array, so Attributes is never null with this
			// constructor.
			_attributes = attributes ?? EmtpyAttributes;
		}

		/// <summary>
		/// The argument order is reversed to tell this overload apart; it keeps a null list as it
		/// is.
		/// </summary>
		protected PropertyBase(object[] attributes, string name)
		{
			_name = name;
			_attributes = attributes;
		}

		protected PropertyBase(string name)
		{
			_name = name;
			_attributes = EmtpyAttributes;
		}

		public string Name
		{
			get { return _name; }
		}

		public object[] Attributes
		{
			get { return _attributes; }
		}

		/// <inheritdoc />
		public abstract System.Type ValueType { get; }

		public object Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Gets the value for the property represented.
		/// </summary>
		/// <returns>The value for the property.</returns>
		/// <remarks>
		/// This method is called when <see cref="IProperty.Value" /> is accessed.
		/// </remarks>
		protected abstract object GetValue();

		/// <summary>
		/// Sets the value for the property represented.
		/// </summary>
		/// <param name="value">The value to set.</param>
		/// <returns>True if the new value overwrote an existing value.</returns>
		/// <remarks>
		/// This method is called when <see cref="IProperty.Value" /> is set.
		/// </remarks>
		protected abstract bool SetValue(object value);
	}

	/// <summary>
	///     Basic implementation of <see cref="IProperty" />.
	/// </summary>
	public class BasicProperty : PropertyBase
	{
		private readonly System.Type _valueType;
		private object _value;

		public BasicProperty(string name, System.Type valueType, object[] attributes)
			: base(name, attributes)
		{
			_valueType = valueType;
		}

		public BasicProperty(string name, System.Type valueType, object[] attributes, object value)
			: base(name, attributes)
		{
			_valueType = valueType;
			_value = value;
		}

		public BasicProperty(string name, System.Type valueType, object value)
			: base(name)
		{
			_valueType = valueType;
			_value = value;
		}

		public override System.Type ValueType => _valueType;

		protected override object GetValue()
		{
			return _value;
		}

		protected override bool SetValue(object value)
		{
			// An equal value returns before the type check, so setting the same value never
			// throws.
			if (_value.SafeEquals(value))
			{
				return false;
			}

			var valueType = value.SafeGetType();
			// The new value must be assignable to the declared type, checked against the value's
			// runtime type.
			if (!valueType.Is(_valueType))
			{
				throw new InvalidPropertyTypeException(_valueType, valueType);
			}

			_value = value;
			return true;
		}
	}
}
