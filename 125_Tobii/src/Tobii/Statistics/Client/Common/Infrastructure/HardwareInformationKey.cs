namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public enum HardwareInformationKey
  {
    // Counts available CPU cores.
    NumCPUCores = 0,

    // Returns the CPU speed in MHz
    CPUSpeedMHz,

    // Returns the version of the operating system running
    OSVersion,

    // Returns the amount of memory
    Memory,

    // Refers to the version of the .NET Framework.
    DotNETVersion,

    // Determines the bitness of the underlying operating system.
    OSBitness,

    // Determines the bitness of the currently running process.
    ProcessBitness,

    // Refers to the display name of the operating system. E.g. "Mac OS X" or "Windows XP"
    OSFullName,

    // Returns a human readable ISO 639-1 identifier in string format for the system language
    Language,
    // Returns a human readable ISO 3166-1 identifier in string format for the region setting
    Region,

    // Returns the hash code of the current keyboard layout ID to the operating system
    KeyboardLayoutID
  }
}
