/*
 * Treats a parameterless Get-prefixed method as a property. The getter calls the method, the name
 * drops the three-letter prefix, and a setter is looked up by the same name with Set in place of
 * Get. For example, GetWidth becomes Width, paired with SetWidth.
 */
using System.Reflection;

namespace Tobii.EyeX.Common.Reflection
{
    public class ExtendedMethodInfo : ExtendedMemberInfo<MethodInfo>
    {
        private const string expectedGetPrefix = "Get";
        private const string expectedSetPrefix = "Set";

        protected override void OnInitialize()
        {
            Getter = CreateGetter(MemberInfo);

            // A method named exactly Get is not longer than the prefix, so no setter is looked up
            // for it.
            if (MemberInfo.Name.Length > expectedGetPrefix.Length)
            {
                var strippedName = MemberInfo.Name.Substring(expectedGetPrefix.Length);
                var nameWithExpectedSetPrefix = expectedSetPrefix + strippedName;
                // The lookup uses the model's SourceType and BindingFlags, so these must be set
                // before descriptors are built.
                var setterMethodInfo = Model.SourceType.GetMethod(nameWithExpectedSetPrefix, Model.BindingFlags);
                Setter = CreateSetter(setterMethodInfo);
            }

            IsBaggable = ResolveIsBaggable(MemberInfo.ReturnType);
        }

        protected override string GetNameFromMemberInfo()
        {
            return MemberInfo.Name.Substring(expectedGetPrefix.Length);
        }
    }
}
