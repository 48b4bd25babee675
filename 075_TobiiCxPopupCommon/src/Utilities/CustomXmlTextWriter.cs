using System.IO;
using System.Text;
using System.Xml;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Writes indented UTF-8 XML to a stream, for files people may read.
    /// </summary>
    public class CustomXmlTextWriter : XmlTextWriter
    {
        public CustomXmlTextWriter(Stream stream)
            : base(stream, new UTF8Encoding(false))
        {
            Formatting = Formatting.Indented;
        }
    }
}
