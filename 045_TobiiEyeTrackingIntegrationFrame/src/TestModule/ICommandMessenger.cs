/*
 * Contract that takes test module objects by registration and has a Run entry point.
 */
using System;

namespace Tobii.EyeTracking.Integration.Framework.TestModule
{
    public interface ICommandMessenger : IDisposable
    {
        void RegisterTestModule(object testModule);

        void Run();
    }
}
