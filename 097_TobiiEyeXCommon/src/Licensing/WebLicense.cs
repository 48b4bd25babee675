using System;

namespace Tobii.EyeX.Common.Licensing
{
    /// <summary>
    /// The licence of a web application: who it is, where it may connect from and when.
    /// </summary>
    public class WebLicense
    {
        public string KeyId { get; set; }

        public string AppName { get; set; }

        public string AllowedUrl { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime ValidTo { get; set; }

        public bool DemoApp { get; set; }
    }
}
