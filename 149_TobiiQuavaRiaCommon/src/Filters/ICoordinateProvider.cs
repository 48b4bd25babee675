/*
 * Source that raises one event per timestamped coordinate it produces.
 */
using System;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Common.Filters
{
    public interface ICoordinateProvider
    {
        event EventHandler<CoordinateEventArgs> Coordinate;
    }
}
