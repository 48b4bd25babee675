/*
 * A setting attribute that always marks its property as emulated and keeps the given default
 * value.
 */
namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public class EmulatedSettingAttribute : SettingAttribute
    {
        public EmulatedSettingAttribute(string defaultValue) : base(defaultValue)
        {
            IsEmulatedValue = true;
        }
    }
}
