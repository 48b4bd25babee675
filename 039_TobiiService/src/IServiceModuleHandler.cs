/*
 * Exposes whether a service module handler is currently running.
 */
namespace Tobii.Service
{
    internal interface IServiceModuleHandler
    {
        bool Running { get; }
    }
}
