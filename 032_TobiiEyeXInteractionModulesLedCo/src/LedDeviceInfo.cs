/*
 * Holds the description and property flags of one device, as returned by LedControl.GetDeviceInfo;
 * ToString prints them as TypeName{Description=..., Properties=...}.
 */
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    public class LedDeviceInfo
    {
        public LedDeviceInfo(string description, LedDeviceProperty property)
        {
            Description = description;
            Property = property;
        }

        public string Description { get; }
        public LedDeviceProperty Property { get; }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType())
                .Append('{')
                .Append("Description=")
                .Append(Description)
                .Append(", Properties=")
                .Append(Property)
                .Append('}')
                .ToString();
        }
    }
}
