/*
 * Describes a CLR property for the reflection model: its accessors, non-public ones included,
 * become getter and setter, and its type decides baggability.
 */
using System.Reflection;

namespace Tobii.EyeX.Common.Reflection
{
    public class ExtendedPropertyInfo : ExtendedMemberInfo<PropertyInfo>
    {
        protected override void OnInitialize()
        {
            IsBaggable = ResolveIsBaggable(MemberInfo.PropertyType);
            Getter = CreateGetter(MemberInfo.GetGetMethod(true));
            Setter = CreateSetter(MemberInfo.GetSetMethod(true));
        }
    }
}
