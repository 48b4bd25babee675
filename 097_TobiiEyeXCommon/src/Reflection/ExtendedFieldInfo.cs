/*
 * Describes a field for the reflection model: its baggability comes from the field type, and it
 * reads and writes through FieldInfo.GetValue and SetValue.
 */
using System.Reflection;

namespace Tobii.EyeX.Common.Reflection
{
    public class ExtendedFieldInfo : ExtendedMemberInfo<FieldInfo>
    {
        protected override void OnInitialize()
        {
            IsBaggable = ResolveIsBaggable(MemberInfo.FieldType);
            Getter = obj => MemberInfo.GetValue(obj);
            Setter = (obj, value) => MemberInfo.SetValue(obj, value);
        }
    }
}
