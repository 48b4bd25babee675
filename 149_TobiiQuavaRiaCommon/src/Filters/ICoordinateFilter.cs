/*
 * Filter that is handed its coordinate source through a write-only property.
 */
namespace Tobii.QuavaRia.Common.Filters
{
    public interface ICoordinateFilter
    {
        ICoordinateProvider CoordinateProvider { set; }
    }
}
