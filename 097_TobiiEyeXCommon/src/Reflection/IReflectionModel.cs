using System;
using System.Reflection;

namespace Tobii.EyeX.Common.Reflection
{
    /// <summary>
    /// The members of a type that a <see cref="PropertyBag.ReflectingPropertyBag"/> projects.
    /// </summary>
    public interface IReflectionModel
    {
        void Initialize(Type sourceType, Predicate<MemberInfo> condition = null, bool includeProperties = true,
            bool includeFields = false, bool includeMethods = false, bool includeNonPublic = false);

        Type SourceType { get; }
        bool IncludeProperties { get; }
        bool IncludeFields { get; }
        bool IncludeMethods { get; }
        bool IncludeNonPublic { get; }
        Predicate<MemberInfo> Condition { get; }
        BindingFlags BindingFlags { get; }
        ExtendedFieldInfo[] FieldInfos { get; }
        ExtendedMethodInfo[] MethodInfos { get; }
        ExtendedPropertyInfo[] PropertyInfos { get; }
    }
}
