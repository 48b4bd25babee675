// Stands in for the Windows Runtime device APIs (Windows.Devices.Enumeration, Windows.Devices.Sensors).
// This machine has no Windows device stack: enumeration finds no device and there is no default sensor.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        All = 0,
        AudioCapture = 1,
        AudioRender = 2,
        PortableStorageDevice = 3,
        VideoCapture = 4
    }

    public sealed class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public bool IsEnabled { get; internal set; }
        public IReadOnlyDictionary<string, object> Properties { get; internal set; } = new Dictionary<string, object>();

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter) =>
            Task.FromResult<IReadOnlyList<DeviceInformation>>(new List<DeviceInformation>());

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties) =>
            FindAllAsync(aqsFilter);

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass) =>
            Task.FromResult<IReadOnlyList<DeviceInformation>>(new List<DeviceInformation>());

        public static DeviceWatcher CreateWatcher() => new DeviceWatcher();

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher();

        public static DeviceWatcher CreateWatcher(DeviceClass deviceClass) => new DeviceWatcher();

        public void Update(DeviceInformationUpdate updateInfo)
        {
        }
    }

    public sealed class DeviceInformationUpdate
    {
        public string Id { get; internal set; }
        public IReadOnlyDictionary<string, object> Properties { get; internal set; } = new Dictionary<string, object>();
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted
    }

    /// <summary>
    /// Finds no device: Start completes the enumeration at once and Stop stops.
    /// </summary>
    public sealed class DeviceWatcher
    {
        public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            Status = DeviceWatcherStatus.EnumerationCompleted;
            EnumerationCompleted?.Invoke(this, null);
        }

        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}

namespace Windows.Devices.Sensors
{
    public enum HumanPresence
    {
        Unknown = 0,
        Present = 1,
        NotPresent = 2
    }

    public sealed class HumanPresenceSensorReading
    {
        public HumanPresenceSensorReading(DateTimeOffset timestamp, HumanPresence presence)
        {
            Timestamp = timestamp;
            Presence = presence;
        }

        public DateTimeOffset Timestamp { get; }
        public HumanPresence Presence { get; }
    }

    public sealed class HumanPresenceSensorReadingChangedEventArgs
    {
        public HumanPresenceSensorReadingChangedEventArgs(HumanPresenceSensorReading reading)
        {
            Reading = reading;
        }

        public HumanPresenceSensorReading Reading { get; }
    }

    public sealed class HumanPresenceSensor
    {
        private HumanPresenceSensor()
        {
        }

        public event TypedEventHandler<HumanPresenceSensor, HumanPresenceSensorReadingChangedEventArgs> ReadingChanged;

        public static string GetDeviceSelector() => "System.Devices.InterfaceClassGuid:=\"{HumanPresenceSensor}\"";

        /// <summary>
        /// No presence sensor on this machine.
        /// </summary>
        public static Task<HumanPresenceSensor> GetDefaultAsync() => Task.FromResult<HumanPresenceSensor>(null);
    }
}

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X;
        public float Y;
    }
}
