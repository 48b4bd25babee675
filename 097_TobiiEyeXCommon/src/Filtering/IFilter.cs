namespace Tobii.EyeX.Common.Filtering
{
    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    ///     A filter interface, to be implemented by classes performing filtering on values
    /// </summary>
    public interface IFilter : System.ICloneable
    {
        /// <summary>
        ///     Filters a "value being filtered" in-place, i.e. the value is modified directly; no new value is returned.
        /// </summary>
        /// <param name="valueToFilter">The value to filter. Value will be altered by the filtering operation.</param>
        void Filter(ref double valueToFilter);

        /// <summary>
        ///     Filters a "value being filtered" in-place, i.e. the value is modified directly; no new value is returned.
        /// </summary>
        /// <param name="valueToFilter">A 2D vector containing the value(s) to filter. Value will be altered by the filtering.</param>
        void Filter(ref Vector2 valueToFilter);

        /// <summary>
        ///     Filters a "value being filtered" in-place, i.e. the value is modified directly; no new value is returned.
        /// </summary>
        /// <param name="valueToFilter">A 3D vector containing the value(s) to filter. Value will be altered by the filtering.</param>
        void Filter(ref Vector3 valueToFilter);
    }
}
