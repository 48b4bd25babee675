/*
 * Builds a system configuration helper for a given configuration path.
 */
using Tobii.Tech.NETCommon.IO;

namespace Tobii.Service
{
    internal interface ISystemConfigurationFactory
    {
        ISystemConfigurationHelper Create(string systemConfigurationPath);
    }
}
