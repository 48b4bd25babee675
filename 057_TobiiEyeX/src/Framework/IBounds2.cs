using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface of a Bounds object.
    /// </summary>
    public interface IBounds2 : IBounds
    {
        /// <summary>
        /// Gets or sets the rectangle representing these bounds.
        /// </summary>
        /// <value>The rectangle.</value>
        Rectangle Rectangle { get; set; }
    }
}
