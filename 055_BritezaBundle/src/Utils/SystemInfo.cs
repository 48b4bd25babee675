using System;
using System.Runtime.InteropServices;

namespace Briteza.Bundle.Utils;

public static class SystemInfo
{
    /// <summary>
    /// Maps the machine-level PROCESSOR_ARCHITECTURE value to an Architecture; the comparison
    /// ignores case.
    /// </summary>
    public static Architecture GetCpuArchitecture()
    {
        // We cannot use the library RuntimeInformation.OSArchitecture because the library can
        // report the architecture of the runtime that invokes the library's API.
        // Refer to the article: https://learn.microsoft.com/en-us/dotnet/api/system.runtime.interopservices.runtimeinformation.osarchitecture?view=net-7.0#system-runtime-interopservices-runtimeinformation-osarchitecture

        // As this is Windows Desktop software (win-x86), the safest way is trying to obtain from the environment variable PROCESSOR_ARCHITECTURE 
        var environment = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);

        if (string.Equals(environment, "x86", StringComparison.OrdinalIgnoreCase))
        {
            return Architecture.X86;
        }

        if (string.Equals(environment, "ARM", StringComparison.OrdinalIgnoreCase))
        {
            return Architecture.Arm;
        }

        if (string.Equals(environment, "ARM64", StringComparison.OrdinalIgnoreCase))
        {
            return Architecture.Arm64;
        }

        // IA64 is reported as X64 as well, and so is any unknown or missing value.
        if (string.Equals(environment, "AMD64", StringComparison.OrdinalIgnoreCase) || string.Equals(environment, "IA64", StringComparison.OrdinalIgnoreCase))
        {
            return Architecture.X64;
        }

        // Otherwise, assume is x86-64 machine
        return Architecture.X64;
    }
}
