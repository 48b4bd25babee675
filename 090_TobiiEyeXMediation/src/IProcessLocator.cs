/*
 * Looks up processes within a rectangle, giving a list of 64-bit values per string key.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Mediation
{
    public interface IProcessLocator
    {
        IDictionary<string, List<UInt64>> FindProcesses(double x, double y, double width, double height);
    }
}
