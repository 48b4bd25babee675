// Stands in for MefContrib's MefContrib.Hosting.Interception.IExportedValueInterceptor (MefContrib is not served).
namespace MefContrib.Hosting.Interception
{
    /// <summary>
    /// Gets each exported value before the importer does, and returns the value to hand on.
    /// </summary>
    public interface IExportedValueInterceptor
    {
        object Intercept(object value);
    }
}
