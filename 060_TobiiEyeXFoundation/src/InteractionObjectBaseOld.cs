using System;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;
using Tobii.EyeX.Framework;
using JetBrains.Annotations;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Provides a way for classes to automatically have all properties cloned and configured
    /// when deriving from <see cref="InteractionObjectBase" />.
    /// </summary>
    public class InteractionObjectBaseOld : ReflectingPropertyBag, IInitializableInteractionObject, IInteractionObject
    {
        #region Internal classes

        /// <summary>
        /// Member metadata type for the reflection model built by CreateReflectionModel; it records
        /// once, at initialization, whether the member's PropertyAttribute asks for manual cloning,
        /// so InitializeProperties need not read attributes again per copy.
        /// </summary>
        private class MyPropertyInfo : ExtendedPropertyInfo, IMyMemberInfo
        {
            protected override void OnInitialize()
            {
                base.OnInitialize();
                IsClonedManually = DetermineIfIsClonedManually(this);
            }

            public bool IsClonedManually { get; private set; }
        }

        /// <summary>
        /// Method counterpart of MyPropertyInfo; PropertyAttribute may target methods, so methods
        /// carry the same cached flag.
        /// </summary>
        private class MyMethodInfo : ExtendedMethodInfo, IMyMemberInfo
        {
            protected override void OnInitialize()
            {
                base.OnInitialize();
                IsClonedManually = DetermineIfIsClonedManually(this);
            }

            public bool IsClonedManually { get; private set; }
        }

        /// <summary>
        /// Field counterpart of MyPropertyInfo. PropertyAttribute cannot target fields, so for
        /// fields the flag read from attributes stays false.
        /// </summary>
        private class MyFieldInfo : ExtendedFieldInfo, IMyMemberInfo
        {
            protected override void OnInitialize()
            {
                base.OnInitialize();
                IsClonedManually = DetermineIfIsClonedManually(this);
            }

            public bool IsClonedManually { get; private set; }
        }

        /// <summary>
        /// Lets IsClonedManually read the cached flag without knowing which of the three member
        /// kinds it holds.
        /// </summary>
        private interface IMyMemberInfo
        {
            bool IsClonedManually { get; }
        }

        #endregion

        /// <summary>
        /// Handed out by GetObjectLock so callers can synchronize on this object; it is a separate
        /// object from PropertiesLock, which guards the property collection.
        /// </summary>
        private readonly object _objectLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionObjectBaseOld" /> class.
        /// </summary>
        protected InteractionObjectBaseOld([NotNull] IReflectionModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionObjectBaseOld" /> class.
        /// </summary>
        protected InteractionObjectBaseOld()
            : base(EvaluateMember, false, true, true)
        {
        }

        public object GetObjectLock()
        {
            return _objectLock;
        }

        /// <summary>
        /// Creates a property on this object.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="valueType">The type of the property's value.</param>
        /// <param name="value">The desired initial value of the property</param>
        /// <param name="attributes">An array of attributes.</param>
        /// <returns>
        /// The property.
        /// </returns>
        public IProperty CreateProperty(string name, Type valueType, object value, object[] attributes = null)
        {
            var property = new BasicProperty(name, valueType, attributes, value);
            // AddProperty runs under PropertiesLock here; CreatePropertyInternal skips the lock
            // and is the variant used while initialization is already in progress.
            lock (PropertiesLock)
            {
                AddProperty(property);
            }
            return property;
        }

        /// <summary>
        /// Creates a property on this object.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="valueType">The type of the property's value.</param>
        /// <param name="attributes">The attributes, used to configure the property.</param>
        /// <returns>The property</returns>
        public IProperty CreateProperty(string name, Type valueType, object[] attributes = null)
        {
            return CreateProperty(name, valueType, null, attributes);
        }

        /// <summary>
        /// Initializes this object from another object.
        /// </summary>
        /// <param name="sourceBag">The source bag.</param>
        /// <remarks>Properties marked as <see cref="PropertyAttribute.IsClonedManually" /> are not affected by this method.
        /// See <see cref="ApplyManualCloning" />.
        /// Properties not found on this object, but on the source object will be created from the source.</remarks>
        public virtual void Initialize(IPropertyBag sourceBag, bool onlyInitializeLooseProperties)
        {
            // A null source leaves the object untouched, and the property cache is not rebuilt
            // either.
            if (sourceBag == null)
            {
                return;
            }

            if (onlyInitializeLooseProperties)
            {
                InitializeLoosePropertes(sourceBag);
            }
            else
            {
                InitializeProperties(sourceBag);
            }

            // Runs after either copy path so that properties created from the source are part of
            // the cache.
            CacheProperties();
        }

        /// <summary>
        /// Performs manual cloning of properties marked with <see cref="PropertyAttribute.IsClonedManually" />.
        /// </summary>
        /// <param name="sourceBag">The source bag.</param>
        protected virtual void ApplyManualCloning(IPropertyBag sourceBag)
        {
        }

        /// <summary>
        /// Creates the a reflection model and put it in the cache pool.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// The reflection model
        /// </returns>
        protected static IReflectionModel CreateReflectionModel(Type type)
        {
            // The model is cached per type, so every instance of a type shares one set of
            // MyPropertyInfo, MyMethodInfo and MyFieldInfo objects and their cached flags.
            return ReflectionModelCache.GetOrCreateCached<ReflectionModel<MyPropertyInfo, MyMethodInfo, MyFieldInfo>>(
                type, EvaluateMember, true, false, true, false);
        }

        /// <summary>
        /// Evaluates whether the specified member is to be included in the bag.
        /// </summary>
        /// <param name="memberInfo">The member info.</param>
        /// <returns>
        /// Returns <c>true</c> if the member is going to be included in the bag.
        /// </returns>
        private static bool EvaluateMember(MemberInfo memberInfo)
        {
            // Only members carrying PropertyAttribute, including one that is inherited, become bag
            // properties.
            return memberInfo.HasAttribute<PropertyAttribute>(true);
        }

        /// <summary>
        /// A member without PropertyAttribute counts as not cloned manually, so its value is copied
        /// automatically.
        /// </summary>
        private static bool DetermineIfIsClonedManually(ExtendedMemberInfo memberInfo)
        {
            Attribute attributeInstance;

            if (memberInfo.Attributes.TryGetValue(typeof(PropertyAttribute), out attributeInstance))
            {
                return ((PropertyAttribute)attributeInstance).IsClonedManually;
            }

            return false;
        }

        /// <summary>
        /// Creates a property on this object.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="valueType">The type of the property's value.</param>
        /// <param name="value">The desired initial value of the property</param>
        /// <param name="attributes">An array of attributes.</param>
        /// <returns>
        /// The property.
        /// </returns>
        public IProperty CreatePropertyInternal(string name, Type valueType, object value, object[] attributes = null)
        {
            var property = new BasicProperty(name, valueType, attributes, value);
            AddPropertyInternal(property);
            return property;
        }

        private void InitializeProperties(IPropertyBag sourceBag)
        {
            var sourceProperties = sourceBag.GetProperties();

            int lengthProperties = sourceProperties.Length;

            // An empty source skips EnsureProperties and the loop, but ApplyManualCloning below
            // still runs.
            if (lengthProperties > 0)
            {
                EnsureProperties();

                for (int i = 0; i < lengthProperties; i++)
                {
                    var sourceProperty = sourceProperties[i];

                    try
                    {
                        IProperty property;
                        // Source properties that match a reflected member overwrite its value in
                        // place; names unknown here become new BasicProperty entries.
                        if (TryGetPropertyInternal(sourceProperty.Name, out property))
                        {
                            // Reflected members use ClrMemberPropertyBase; loose properties do not
                            var clrMemberProperty = property as ClrMemberPropertyBase;
                            // Manually cloned members are left alone here and are expected to be
                            // filled by ApplyManualCloning afterwards.
                            if (clrMemberProperty == null)
                            {
                                property.Value = sourceProperty.Value;
                            }
                            else if (!IsClonedManually(clrMemberProperty))
                            {
                                clrMemberProperty.InitializeValue(sourceProperty.Value);
                            }
                        }
                        else
                        {
                            CreatePropertyInternal(sourceProperty.Name, sourceProperty.ValueType, sourceProperty.Value);
                        }
                    }
                    catch (Exception)
                    {
                        // Every failure, whether a failed cast or a failed value assignment, is
                        // rethrown as a plain Exception naming the property; the original
                        // exception is not attached as the inner exception.
                        throw new Exception("Could not parse property " + sourceProperty.Name);
                    }
                }
            }

            // Runs last, so overrides can see the automatically copied values.
            ApplyManualCloning(sourceBag);
        }

        private static bool IsClonedManually(ClrMemberPropertyBase clrProperty)
        {
            // Members from a model built by CreateReflectionModel carry the cached flag; any other
            // member info falls back to reading its attributes each time.
            var memberInfo = clrProperty.MemberInfo as IMyMemberInfo;

            // We know that this particular implementation is always using these types
            if (memberInfo != null)
            {
                return memberInfo.IsClonedManually;
            }

            return DetermineIfIsClonedManually(clrProperty.MemberInfo);
        }

        /// <summary>
        /// Only adds properties that do not exist yet; existing properties keep their current
        /// values. CreateProperty takes PropertiesLock for each addition.
        /// </summary>
        private void InitializeLoosePropertes(IPropertyBag sourceBag)
        {
            foreach (var sourceProperty in sourceBag.GetProperties())
            {
                IProperty property;
                if (!TryGetPropertyInternal(sourceProperty.Name, out property))
                {
                    property = CreateProperty(sourceProperty.Name, sourceProperty.ValueType);
                    property.Value = sourceProperty.Value;
                }
            }
        }
    }
}
