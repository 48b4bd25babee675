/*
 * Holds a source name, a resource name and a property bag together; all three are assigned once by
 * the constructor.
 */
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking.StateComponents {
    public class ScreenPlaneResource {

        public readonly string Source;
        public readonly string Resource;
        public readonly IPropertyBag Data;

        public ScreenPlaneResource(string source, string resource, IPropertyBag data) {
            Source = source;
            Resource = resource;
            Data = data;
        }
    }
}
