// Stand-in for the App Center SDK's Analytics service (Microsoft.AppCenter.Analytics); the code
// only passes its type to AppCenter.Start.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
