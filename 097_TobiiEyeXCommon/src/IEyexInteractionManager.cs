/*
 * Declares a switchable EyeX interaction setting, separate from a read-only flag reporting whether
 * it runs.
 */
using System.ServiceModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Tobii.EyeX.Common.Logging;

namespace Tobii.EyeX.Common
{
    public interface IEyexInteractionManager
    {
        bool EyeXInteractionEnabled { get; set; }
        bool IsEyeXInteractionRunning { get; }
    }
}
