/*
 * Builds, for one type, arrays of extended descriptors for its properties, its parameterless
 * Get-prefixed methods and its fields, chosen by include flags and a predicate. ReflectionModel
 * closes the generic model over the default descriptor types, and ReflectionModelCache keeps one
 * model per Type in a concurrent dictionary. Each descriptor is initialized with the model itself
 * and reads SourceType and BindingFlags from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Common.Reflection
{
    public class ReflectionModel : ReflectionModel<ExtendedPropertyInfo, ExtendedMethodInfo, ExtendedFieldInfo>
    {
    }

    public class ReflectionModelCache
    {
        /// <summary>
        /// Static and shared by all callers, keyed only on the source Type.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, IReflectionModel> _cache =
            new System.Collections.Concurrent.ConcurrentDictionary<Type, IReflectionModel>();

        public static ReflectionModel GetOrCreateCached(Type sourceType, Predicate<MemberInfo> condition = null,
            bool includeProperties = true, bool includeFields = false, bool includeMethods = false,
            bool includeNonPublic = false)
        {
            return GetOrCreateCached<ReflectionModel>(sourceType, condition, includeProperties, includeFields,
                includeMethods, includeNonPublic);
        }

        public static TReflectionModel GetOrCreateCached<TReflectionModel>(Type sourceType,
            Predicate<MemberInfo> condition = null, bool includeProperties = true, bool includeFields = false,
            bool includeMethods = false, bool includeNonPublic = false)
            where TReflectionModel : IReflectionModel
        {
            IReflectionModel reflectionModel;
            var key = sourceType;
            // Two threads that miss at the same time may each build a model; TryAdd keeps the one
            // stored first, and the other caller returns its own instance.
            if (!_cache.TryGetValue(key, out reflectionModel))
            {
                reflectionModel = typeof(TReflectionModel).CreateInstance<TReflectionModel>();
                reflectionModel.Initialize(sourceType, condition, includeProperties, includeFields, includeMethods,
                    includeNonPublic);
                _cache.TryAdd(key, reflectionModel);
            }

            return (TReflectionModel) reflectionModel;
        }
    }

    public class ReflectionModel<TPropertyInfo, TMethodInfo, TFieldInfo> : IReflectionModel
        where TPropertyInfo : ExtendedPropertyInfo, new()
        where TMethodInfo : ExtendedMethodInfo, new()
        where TFieldInfo : ExtendedFieldInfo, new()
    {
        #region IReflectionModel Members

        public void Initialize(Type sourceType, Predicate<MemberInfo> condition = null, bool includeProperties = true,
            bool includeFields = false, bool includeMethods = false, bool includeNonPublic = false)
        {
            IncludeProperties = includeProperties;
            IncludeFields = includeFields;
            IncludeMethods = includeMethods;
            IncludeNonPublic = includeNonPublic;

            SourceType = sourceType;
            // A null predicate accepts every member.
            Condition = condition ?? (m => true);

            // Only instance members are considered; NonPublic is added only when includeNonPublic
            // is set.
            BindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            if (IncludeNonPublic)
            {
                BindingFlags |= BindingFlags.NonPublic;
            }

            // Runs after SourceType, Condition and BindingFlags are assigned, because descriptor
            // initialization and the member queries read them.
            PropertyInfos =
                (IncludeProperties ? GetPropertyInfosFromClrProperties() : new PropertyInfo[] { })
                .Select(p =>
                {
                    var extendedPropertyInfo = new TPropertyInfo();
                    extendedPropertyInfo.Initialize(p, this);
                    return extendedPropertyInfo;
                })
                .ToArray();

            MethodInfos =
                (IncludeMethods ? GetMethodInfosFromClrProperties().ToArray() : new MethodInfo[] { })
                .Select(m =>
                {
                    var extendedMethodInfo = new TMethodInfo();
                    extendedMethodInfo.Initialize(m, this);
                    return extendedMethodInfo;
                })
                .ToArray();

            FieldInfos =
                (IncludeFields ? GetFieldInfosFromClrFields().ToArray() : new FieldInfo[] { })
                .Select(f =>
                {
                    var extendedFieldInfo = new TFieldInfo();
                    extendedFieldInfo.Initialize(f, this);
                    return extendedFieldInfo;
                })
                .ToArray();

            // Example: 3 properties, no methods and 2 fields give 5.
            TotalNumberOfProperties = PropertyInfos.Length + MethodInfos.Length + FieldInfos.Length;
        }

        public Type SourceType { get; private set; }
        public bool IncludeProperties { get; private set; }
        public bool IncludeFields { get; private set; }
        public bool IncludeMethods { get; private set; }
        public bool IncludeNonPublic { get; private set; }
        public Predicate<MemberInfo> Condition { get; private set; }
        public BindingFlags BindingFlags { get; private set; }
        public ExtendedFieldInfo[] FieldInfos { get; private set; }
        public ExtendedMethodInfo[] MethodInfos { get; private set; }
        public ExtendedPropertyInfo[] PropertyInfos { get; private set; }

        #endregion

        public int TotalNumberOfProperties { get; private set; }

        private IEnumerable<PropertyInfo> GetPropertyInfosFromClrProperties()
        {
            // Indexers are dropped by the index-parameter check, as are special-name members and
            // anything declared on a type that typeof(ReflectingPropertyBag).Is accepts.
            return
                SourceType.GetProperties(BindingFlags)
                    .Where(propertyInfo =>
                        !typeof(ReflectingPropertyBag).Is(propertyInfo.DeclaringType) &&
                        Condition(propertyInfo) &&
                        !propertyInfo.IsSpecialName &&
                        !propertyInfo.GetIndexParameters().Any());
        }

        private IEnumerable<MethodInfo> GetMethodInfosFromClrProperties()
        {
            const string expectedGetPrefix = "Get";

            // Example: GetSize() passes, while GetItem(int) is rejected because it takes a
            // parameter.
            Predicate<MethodInfo> compositeCondition =
                methodInfo => !methodInfo.GetParameters().Any() &&
                              methodInfo.Name.StartsWith(expectedGetPrefix) &&
                              !typeof(ReflectingPropertyBag).Is(methodInfo.DeclaringType) &&
                              !methodInfo.IsSpecialName &&
                              Condition(methodInfo);

            return SourceType.GetMethods(BindingFlags)
                .Where(methodInfo => compositeCondition(methodInfo));
        }

        private IEnumerable<FieldInfo> GetFieldInfosFromClrFields()
        {
            // The CompilerGenerated check drops auto-property backing fields, so a property is not
            // listed again as its field.
            Predicate<FieldInfo> compositeCondition = fieldInfo =>
                !typeof(ReflectingPropertyBag).Is(fieldInfo.DeclaringType) &&
                !fieldInfo.IsSpecialName &&
                !fieldInfo.HasAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>() &&
                Condition(fieldInfo);

            return GetAllFields().Where(fieldInfo => compositeCondition(fieldInfo));
        }

        /// <summary>
        /// Walks the base chain with DeclaredOnly, because GetFields leaves out private fields of
        /// base classes. DeclaredOnly lists each field once, at the type that declares it, and the
        /// loop ends after object, whose BaseType is null.
        /// </summary>
        private IEnumerable<FieldInfo> GetAllFields()
        {
            var allFields = new List<FieldInfo>();
            Type currentType = SourceType;
            while (currentType != null)
            {
                var fields = currentType.GetFields(BindingFlags | BindingFlags.DeclaredOnly);
                allFields.AddRange(fields);
                currentType = currentType.BaseType;
            }
            return allFields;
        }
    }
}
