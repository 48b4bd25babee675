/*
 * Keys passed to IHardwareInformation.Detect, each naming one system fact, with explicit fixed
 * values from 0 to 10.
 */
using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    public enum HardwareInformationKey
    {
        NumCPUCores = 0,
        CPUSpeedMHz = 1,
        OSVersion = 2,
        Memory = 3,
        DotNETVersion = 4,
        OSBitness = 5,
        ProcessBitness = 6,
        OSFullName = 7,
        Language = 8,
        Region = 9,
        KeyboardLayoutID = 10
    }
}
