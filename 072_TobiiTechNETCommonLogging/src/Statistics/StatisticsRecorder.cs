namespace Tobii.Tech.NETCommon.Logging.Statistics
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Tobii.Statistics;

  /// <summary>
  /// Facade providing easy access to and encapsulation of usage statistics recording.
  /// This class handles setup and destruction of usage statistics, and also forwards
  /// usage statistics calls to the <see cref="IUsageStatistics"/> instance.
  /// </summary>
  public class StatisticsRecorder : IStatisticsRecorder
  {
    /// <summary>
    ///  Keys that have been recorded once during this session.
    /// </summary>
    private readonly List<string> _onceLoggedKeys = new List<string>();

    /// <summary>
    /// Factory to use to create the IUsageStatistics instance.
    /// It is set during construction.
    /// </summary>
    private readonly IUsageStatisticsFactory _usageStatisticsFactory;

    /// <summary>
    ///   Object reference to lock when recording.
    /// </summary>
    private readonly object _recordLockObject = new object();

    /// <summary>
    ///  Reference to Usage statistics instance.
    /// </summary>
    protected IUsageStatistics Instance;

    /// <summary>
    /// constructor with injected Factory instance
    /// </summary>
    /// <param name="usageStatisticsFactory"></param>
    public StatisticsRecorder(IUsageStatisticsFactory usageStatisticsFactory)
    {
      _usageStatisticsFactory = usageStatisticsFactory;
    }

    /// <summary>
    ///   Initializes this instance.
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="defaultDatabasePath"></param>
    /// <param name="path"></param>
    public void Init(string applicationName, IStatisticsDatabasePath defaultDatabasePath, string path = "")
    {
      // Idempotent: a second Init keeps the first instance, even with another application name or
      // path.
      lock (_recordLockObject)
      {
        this.LogDebug("Instantiating StatisticsRecorder");
        if (Instance != null)
        {
          return;
        }

        // encrypted is left at the factory's default.
        Instance = _usageStatisticsFactory.CreateUsageStatisticsForApplication(applicationName, defaultDatabasePath, path: path);
        this.LogDebug("Finished instantiating statistics");
      }
    }

    /// <summary>
    /// Record statistics.
    /// </summary>
    /// <param name="key">The key of the statistic.</param>
    /// <param name="arguments">Arguments to be logged.</param>
    public void Record(string key, params object[] arguments)
    {
      Record(key, false, arguments);
    }

    /// <summary>
    /// Record statistics only if it has not been logged once before this session.
    /// </summary>
    /// <param name="key">The key of the statistic.</param>
    /// <param name="arguments">Arguments to be logged.</param>
    public void RecordOncePerSession(string key, params object[] arguments)
    {
      Record(key, true, arguments);
    }

    /// <summary>
    /// Forward <see cref="StatisticsRecorder.Upload"/>.
    /// </summary>
    public void Upload()
    {
      lock (_recordLockObject)
      {
        if (Instance == null)
        {
          this.LogWarning("Trying to upload the statistics before Init is called");
          return;
        }

        Instance?.Upload();
      }
    }

    /// <summary>
    /// Forward <see cref="StatisticsRecorder.SetTrackerId"/>.
    /// </summary>
    /// <param name="serialNumber">Number to set.</param>
    public void SetTrackerId(string serialNumber)
    {
      lock (_recordLockObject)
      {
        if (Instance == null)
        {
          this.LogWarning("Trying to set tracker id before Init is called");
          return;
        }

        Instance?.SetTrackerId(serialNumber);
      }
    }

    /// <summary>
    ///  Destructs the recorder. This also shuts down the statistics library.
    /// </summary>
    public void Dispose()
    {
      // After Dispose, Init can create a new instance. _onceLoggedKeys is not cleared, so
      // once-per-session keys stay suppressed.
      lock (_recordLockObject)
      {
        Instance?.Dispose();
        Instance = null;
      }
    }

    /// <summary>
    /// All calls share one lock, so recording, upload, tracker id and dispose never overlap.
    /// </summary>
    private void Record(string key, bool logOncePerSession, params object[] arguments)
    {
      lock (_recordLockObject)
      {
        // Events before Init are dropped, not queued. This check comes before the once-key check,
        // so a dropped event does not use up its once-per-session slot.
        if (Instance == null)
        {
          this.LogWarning("Trying to record " + key + " with arguments: " + string.Join("::", arguments ?? Array.Empty<object>()) +
                     " before Init is called");
          return;
        }

        // The dedup key is the key, prefixed with its length, joined with its arguments. For example,
        // "Open" with ("x", 2) stores "4:Openx::2", so each distinct argument set is recorded once.
        var onceKey = key?.Length + ":" + key + string.Join("::", arguments ?? Array.Empty<object>());
        if (logOncePerSession && _onceLoggedKeys.Contains(onceKey))
        {
          return;
        }

        if (logOncePerSession)
        {
          _onceLoggedKeys.Add(onceKey);
        }


        var argumentsString = arguments == null || arguments.Length == 0 ? string.Empty : "with arguments: " + string.Join("::", arguments);
        this.LogDebug("Recording key: " + key + " " + argumentsString);
        Instance.RecordEvent(key, StatisticsUtils.CreateArgumentArrayFrom(arguments ?? Array.Empty<object>()));
      }
    }
  }

}
