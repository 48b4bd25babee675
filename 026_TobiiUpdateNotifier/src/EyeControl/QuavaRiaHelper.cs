using System;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.QuavaRia.Common;

namespace Tobii.UpdateNotifier.EyeControl
{
    /// <summary>
    /// Picks the eye-control toolkit the dialogs use: the QuavaRia2 proxy when it initializes,
    /// otherwise the dummy that never connects.
    /// </summary>
    public class QuavaRiaHelper
    {
        private readonly Lazy<IQuavaRia> _quavaRia = new Lazy<IQuavaRia>(Create);

        /// <summary>
        /// True when the proxy is in use, so activation comes from the toolkit.
        /// </summary>
        public bool UseQuavaRia
        {
            get { return !(QuavaRia is QuavaRiaDummy); }
        }

        public IQuavaRia QuavaRia
        {
            get { return _quavaRia.Value; }
        }

        private static IQuavaRia Create()
        {
            try
            {
                var proxy = new Tobii.Cx.Popup.QuavaRia2Proxy.QuavaRia();
                if (proxy.Init(AppDomain.CurrentDomain.FriendlyName))
                {
                    return proxy;
                }
            }
            catch (Exception e)
            {
                Log.Warn("Could not start the eye-control toolkit.", e);
            }

            return new QuavaRiaDummy();
        }
    }
}
