/*
 * Contract for a module that applies a set of local settings and reads back one setting by
 * property name.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeTracking.Integration.Framework
{
    public interface ILocalSettingsModule : IDisposable
    {
        void SetLocalSettings(IEnumerable<object> settings);

        string GetLocalSetting(string propertyName);

        string TestModuleId { get; }
    }
}
