using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// Where screen planes are read from, in priority order, and where new ones are kept.
    /// </summary>
    public interface IScreenPlaneStorage
    {
        IEnumerable<ScreenPlaneResource> EnumerateScreenPlanes();

        void PersistScreenPlane(IPropertyBag screenPlaneBag);
    }
}
