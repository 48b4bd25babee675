using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
	/// <summary>
	/// A property bag that is projection of some other object. The <see cref="SourceValue"/> represents the
	/// "root" value for the bag.
	/// </summary>
	/// <remarks>
	/// <para>Properties of this bag will be generated automatically based on the public properties of
	/// the source value. Sub-properties will be explored lazily on demand, so expanding the full tree
	/// of properties is an expensive operation.</para>
	/// <para>This type can be overridden to customize the behavior of specific parts of the
	/// object projection.</para>
	/// </remarks>
	public class ReflectingPropertyBag : PropertyBagBase
    {
        private Tobii.EyeX.Common.Reflection.IReflectionModel _reflectionModel;

        /// <summary>
        /// 0 means the properties have not been built; EnsureProperties sets it to 1 once.
        /// </summary>
        private int _propertiesCreated;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReflectingPropertyBag"/> class with a null source value.
		/// <para>The source value for this bag should be set in the overriding type constructor.</para>
		/// </summary>
		/// <param name="condition">Capture rule for attribute values. Use null to capture all attributes.</param>
		/// <param name="includeFields">Whether to explore fields.</param>
		/// <param name="includeMethods">Whether to explore methods.</param>
		/// <param name="includeNonPublic">Use false to search for public properties only. Use true to search for both public and non-public properties.</param>
		protected ReflectingPropertyBag(Predicate<MemberInfo> condition = null, bool includeFields = false, bool includeMethods = false, bool includeNonPublic = false)
			: base()
		{
            // GetType here is the runtime subclass, so the model follows the derived type and the
            // bag projects itself.
            Tobii.EyeX.Common.Reflection.ReflectionModel reflectionModel = Reflection.ReflectionModelCache.GetOrCreateCached(GetType(), condition, true, includeFields, includeMethods, includeNonPublic);

            Initialize(this, reflectionModel);
		}

		protected ReflectingPropertyBag(Reflection.IReflectionModel model)
			: base()
		{
			Initialize(this, model);
		}

		private void Initialize(object sourceValue, Reflection.IReflectionModel model)
		{
			SourceValue = sourceValue;
			_reflectionModel = model;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectingPropertyBag"/> class.
        /// </summary>
        /// <param name="sourceValue">The object to project to the bag.</param>
        /// <param name="condition">Capture rule for attribute values. Use null to capture all attributes.</param>
        /// <param name="includeFields">Whether to explore fields.</param>
        /// <param name="includeMethods">Whether to explore methods.</param>
        /// <param name="includeNonPublic">Use false to search for public properties only. Use true to search for both public and non-public properties.</param>
        public ReflectingPropertyBag(object sourceValue, Predicate<MemberInfo> condition = null, bool includeFields = false, bool includeMethods = false, bool includeNonPublic = false)
            : this(sourceValue, Reflection.ReflectionModelCache.GetOrCreateCached(sourceValue.GetType(), condition, true, includeFields, includeMethods, includeNonPublic))
        {
		}

		public ReflectingPropertyBag(object sourceValue, Reflection.IReflectionModel model)
			: base()
		{
			Initialize(sourceValue, model);
			// Initialize already set this, so the second assignment changes nothing.
			SourceValue = sourceValue;
		}

        /// <summary>
        /// Returns the source object for the property bag.
        /// </summary>
        public object SourceValue { get; private set; }

        /// <inheritdoc />
        public override IEnumerable<string> PropertyNames
		{
			get
			{
				EnsureProperties();
				return base.PropertyNames;
			}
		}

		/// <inheritdoc cref="PropertyBagBase.GetProperties" />
		public override IProperty[] GetProperties()
		{
			EnsureProperties();
			return base.GetProperties();
		}

		/// <inheritdoc cref="PropertyBagBase.TryGetProperty" />
		public override bool TryGetProperty(string name, out IProperty property)
		{
			EnsureProperties();
			return base.TryGetProperty(name, out property);
		}

		/// <summary>
		/// Ensures that the properties of the source value have been created.
		/// </summary>
		protected void EnsureProperties()
        {
			// lock free fast path for the common case when we already have created all properties
			if (Interlocked.CompareExchange(ref _propertiesCreated, 0, 0) != 0)
			{
				return;
			}

			lock (PropertiesLock)
			{
				// only the first caller under the lock builds the properties; the flag is set once they are complete
				if (_propertiesCreated != 0)
				{
					return;
				}

				CreateProperties(SourceValue, _reflectionModel);
				Interlocked.Exchange(ref _propertiesCreated, 1);
			}
        }

        private void CreateProperties(object sourceValue, Reflection.IReflectionModel model)
        {
			lock (PropertiesLock)
			{
				CreatePropertiesFromClrProperties(sourceValue, model);

				if (model.IncludeMethods)
				{
					CreatePropertiesFromClrMethods(sourceValue, model);
				}

				if (model.IncludeFields)
				{
					CreatePropertiesFromClrFields(sourceValue, model);
				}

				CacheProperties();
			}
        }

        private void CreatePropertiesFromClrProperties(object sourceValue, Reflection.IReflectionModel model)
        {
            var properties = model.PropertyInfos;

			var l = properties.Length;
			for (var i = 0; i < l; i++)
			{
				var property = properties[i];
				// Each member property reads the source object live, so its values follow later
				// changes to the source.
				AddPropertyInternal(new ClrPropertyProperty(sourceValue, model, property));
			}
		}

		private void CreatePropertiesFromClrMethods(object sourceValue, Reflection.IReflectionModel model)
		{
			var methodInfos = model.MethodInfos;

			var l = methodInfos.Length;
			for (var i = 0; i < l; i++)
			{
				var methodInfo = methodInfos[i];
				AddPropertyInternal(new ClrMethodProperty(sourceValue, model, methodInfo));
			}
		}

		private void CreatePropertiesFromClrFields(object sourceValue, Reflection.IReflectionModel model)
		{
			var fields = model.FieldInfos;

			var l = fields.Length;
			for (var i = 0; i < l; i++)
			{
				var field = fields[i];
				AddPropertyInternal(new ClrFieldProperty(sourceValue, model, field));
			}
		}
		
		/// <summary>
		/// Turns a member value into something a bag can show: simple values as they are, arrays as
		/// shallow copies, other objects as nested bags, and sequences as lazy projections.
		/// </summary>
		private static object Bagify(object value, Reflection.IReflectionModel model)
		{
			if (!IsBaggable(value))
			{
				return value;
			}

			if (value is IPropertyBagConvertible bagConvertible)
			{
				return bagConvertible.ConvertToPropertyBag();
			}

			if (value is Array array)
			{
				var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				Array.Copy(array, arrayCopy, array.Length);
				return arrayCopy;
			}

			var enumerable = value as System.Collections.IEnumerable;
			if (enumerable == null)
			{
				// The nested bag reuses the parent's capture rules, so the whole tree is explored
				// the same way.
				return new ReflectingPropertyBag(value, model.Condition, model.IncludeFields, model.IncludeMethods, model.IncludeNonPublic);
			}

			// The result is lazy, so each walk bagifies the elements again and creates new nested
			// bags.
			return enumerable.Cast<object>().Select(v => ReflectingPropertyBag.Bagify(v, model));
		}

		private static bool IsBaggable(object value)
		{
			if (value == null)
			{
				return false;
			}

			if (value is IPropertyBag)
			{
				return false;
			}

			// since the code if blindly dispatching to various concrete types using
			// something similar to a visitor pattern, basically checking for primitive
			// values and expanding enumerables is [relatively] hard, whereas calling
			// properties on arbitrary values is virutally free.

			var type = value.GetType();
			if (type.IsPrimitive)
			{
				return false;
			}

			if (type.IsEnum)
			{
				return false;
			}

			if (value is string)
			{
				return false;
			}

			// DateTime is neither primitive nor an enum, so it has to be kept from being expanded
			// into a nested bag here.
			if (value is System.DateTime)
			{
				return false;
			}

			return true;
		}

		protected abstract class ClrMemberPropertyBase : PropertyBase
		{
			public object SourceValue;
			public Reflection.IReflectionModel Model;
			public Reflection.ExtendedMemberInfo MemberInfo;

			protected ClrMemberPropertyBase(object sourceValue, Reflection.IReflectionModel model, Reflection.ExtendedMemberInfo memberInfo)
				: base(memberInfo.AttributeValues, memberInfo.Name)
			{
				SourceValue = sourceValue;
				Model = model;
				MemberInfo = memberInfo;
			}

			public virtual bool TryFindAttribute(out Attribute attr, Type attributeType)
			{
				return MemberInfo.Attributes.TryGetValue(attributeType, out attr);
			}

			public void InitializeValue(object value)
			{
				MemberInfo.Setter(SourceValue, value);
			}

			protected sealed override object GetValue()
			{
				var value = MemberInfo.Getter(SourceValue);
				if (!MemberInfo.IsBaggable)
				{
					return value;
				}

				return ReflectingPropertyBag.Bagify(value, Model);
			}

			protected sealed override bool SetValue(object value)
			{
				// The comparison uses the raw member value, not the bagified form GetValue returns.
				var originalValue = MemberInfo.Getter(SourceValue);

				if (value.SafeEquals(originalValue))
					return false;

				// No type check happens here; a value of the wrong type fails inside the member
				// setter.
				MemberInfo.Setter(SourceValue, value);
				return true;
			}
		}

		protected class ClrPropertyProperty : ClrMemberPropertyBase
		{
			public ClrPropertyProperty(object sourceValue, Reflection.IReflectionModel model, Reflection.ExtendedPropertyInfo memberInfo)
				: base(sourceValue, model, memberInfo)
			{
			}

			public override System.Type ValueType => ((Reflection.ExtendedPropertyInfo)MemberInfo).MemberInfo.PropertyType;
		}

		protected class ClrMethodProperty : ClrMemberPropertyBase
		{
			public ClrMethodProperty(object sourceValue, Reflection.IReflectionModel model, Reflection.ExtendedMethodInfo methodInfo)
				: base(sourceValue, model, methodInfo)
			{
			}

			public Reflection.ExtendedMethodInfo MethodInfo { get { return (Reflection.ExtendedMethodInfo)MemberInfo; } }

			public override System.Type ValueType => MethodInfo.MemberInfo.ReturnType;
		}

		protected class ClrFieldProperty : ClrMemberPropertyBase
		{
			public ClrFieldProperty(object sourceValue, Reflection.IReflectionModel model, Reflection.ExtendedFieldInfo memberInfo)
				: base(sourceValue, model, memberInfo)
			{
			}

			public override System.Type ValueType => ((Reflection.ExtendedFieldInfo)MemberInfo).MemberInfo.FieldType;
		}
	}

	public static class PropertyHelpers
	{
		public static bool HasProperty(IPropertyBag propertyBag, string name)
		{
			// A linear, case-sensitive scan over the cached properties, which also triggers
			// creation for a reflecting bag; a null bag throws here, unlike the method below.
			return propertyBag.GetProperties().Any(x => x.Name.Equals(name, StringComparison.Ordinal));
		}

		public static bool HasPropertyOfType<T>(IPropertyBag propertyBag, string name)
		{
			if (propertyBag == null)
				return false;

			IProperty property;
			if (!propertyBag.TryGetProperty(name, out property))
			{
				return false;
			}

			// An exact type match only, so a derived or nullable type does not count as T.
			return property.ValueType == typeof(T);
		}
	}

	/// <summary>
	/// Marks an accessor as having a different property name for <see cref="ReflectingPropertyBag"/>. Useful
	/// to alleviate name conflicts when using the <see cref="ReflectingPropertyBag"/> type.
	/// </summary>
	public class ReflectingPropertyNameAttribute : Attribute
    {
        public ReflectingPropertyNameAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
