/*
 * Holds the id, properties and color passed to its constructor for one LED, as returned by
 * LedControl.GetLedInfo; ToString prints them as TypeName{Id=..., Properties=..., Color=...}.
 */
using System.Text;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    public class LedInfo
    {
        public LedInfo(LedId id, LedProperty properties, Color color)
        {
            Id = id;
            Properties = properties;
            Color = color;
        }

        public LedId Id { get; }
        public LedProperty Properties { get; }
        public Color Color { get; }

        public override string ToString()
        {
            return new StringBuilder()
                .Append(GetType())
                .Append('{')
                .Append("Id=")
                .Append(Id)
                .Append(", Properties=")
                .Append(Properties)
                .Append(", Color=")
                .Append(Color)
                .Append('}')
                .ToString();
        }
    }
}
