/*
 * Sends usage events and user traits to Segment through one lazily created shared instance. Setup
 * must run first: it stores the user id, the enabled flag and the error log, then calls
 * Initialize, which creates the Segment client and identifies the user with the trait set. Record
 * and AddOrUpdateTrait send nothing until a client exists, the instance is enabled and a user id
 * is set. Toggling IsEnabled creates or disposes the client, and Segment failures are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Segment;
using Segment.Model;

namespace Tobii.QuavaRia.Common.Analytics
{
    public class AnalyticsManager : IDisposable
    {
        private const string SEGMENT_WRITE_KEY = "YOUR_SEGMENT_WRITE_KEY";
        private Client _segmentClient;
        /// <summary>
        /// Trait set sent with every Identify; it keeps its entries while no client exists, so
        /// edits made then are sent on the next successful Initialize.
        /// </summary>
        private readonly Traits _traits;
        private bool _isInitialized;
        private bool _isEnabled;
        private string _userId;
        private IErrorReportingService _errorReportingService;

        private AnalyticsManager()
        {
            // Seeds the traits that every Identify carries: installed version, OS version string
            // and whether the OS is 64-bit.
            _traits = new Traits();
            _traits.Add("version", VersionUtilities.GetInstalledVersion(PathsAndConstants.TecSuiteProductName));
            _traits.Add("operating_system", Environment.OSVersion.VersionString);
            _traits.Add("is_64bit_system", Environment.Is64BitOperatingSystem);
        }

        #region Singleton ------------------------------------------------------------------

        private static readonly Lazy<AnalyticsManager> SingletonInstance = new Lazy<AnalyticsManager>(() => { return new AnalyticsManager(); });

        public static AnalyticsManager Instance
        {
            get { return SingletonInstance.Value; }
        }

        #endregion Singleton

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Acts only on a real change, so setting the same value twice does not recreate
                // the client; enabling still needs a user id from Setup before a client is made.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    if (_isEnabled)
                    {
                        Initialize();
                    }
                    else
                    {
                        Uninitialize();
                    }
                }
            }
        }

        /// <summary>
        /// Record an event in Segment.io
        /// </summary>
        /// <param name="eventName">Name of event. Use <see cref="AnalyticsEvent"/></param>
        /// <param name="eventProperties">Additional properties provided with step.</param>
        public void Record(string eventName, IDictionary<string, string> eventProperties = null)
        {
            // Events are dropped silently when disabled, before Setup, or after Initialize gave up
            // on a failed Identify.
            if (!IsEnabled || _segmentClient == null || string.IsNullOrEmpty(_userId))
            {
                return;
            }

            try
            {
                if (eventProperties != null)
                {
                    Properties props = new Properties();

                    foreach (var property in eventProperties)
                    {
                        props.Add(property.Key, property.Value);
                    }
                    _segmentClient.Track(_userId, eventName, props);
                }
                else
                {
                    _segmentClient.Track(_userId, eventName);
                }
            }
            catch (Exception ex)
            {
                // Failures never reach the caller; they are logged only when Setup supplied an
                // error log.
                if (_errorReportingService != null)
                {
                    _errorReportingService.LogError("Could not track Segment Analytics data.", ex);
                }
            }
        }

        public void AddOrUpdateTrait(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Example: with "lang" set to "EN", passing "en" changes nothing and sends nothing;
            // passing "" or null removes it; passing "de" replaces it and re-identifies. A new
            // name is added even with an empty value.
            if (_traits.ContainsKey(name))
            {
                if (string.Equals(value, _traits[name] as string, StringComparison.OrdinalIgnoreCase))
                {
                    // There's no reason to update if the value is the same.
                    return;
                }

                if (!string.IsNullOrEmpty(value))
                {
                    _traits[name] = value;
                }
                else
                {
                    _traits.Remove(name);
                }
            }
            else
            {
                _traits.Add(name, value);
            }

            // Sends the whole trait set again; this does nothing while no client exists.
            Identify();
        }

        public void Dispose()
        {
            if (_segmentClient != null)
            {
                // Flushes queued events before disposing the client.
                _segmentClient.Flush();
                _segmentClient.Dispose();
            }
        }

        public void Setup(string userId, bool isEnabled, IErrorReportingService errorReportingService)
        {
            _userId = userId;
            // Assigns the field directly instead of using the IsEnabled setter, so the client is
            // created once, by the Initialize call below.
            _isEnabled = isEnabled;
            _errorReportingService = errorReportingService;

            Initialize();
        }

        private bool Identify()
        {
            if (_segmentClient == null || string.IsNullOrEmpty(_userId) || !IsEnabled)
            {
                return false;
            }

            try
            {
                _segmentClient.Identify(_userId, _traits);
                return true;
            }
            catch (Exception ex)
            {
                if (_errorReportingService != null)
                {
                    _errorReportingService.LogError("Could not Identify Segment Analytics user.", ex);
                }
                return false;
            }
        }

        private void Initialize()
        {
            if (!_isInitialized && IsEnabled && !string.IsNullOrEmpty(_userId))
            {
                _isInitialized = true;

                _segmentClient = new Client(SEGMENT_WRITE_KEY);
                // If the first Identify fails, the client is disposed and the guard cleared, so a
                // later Setup or enable can try again.
                if (!Identify())
                {
                    Uninitialize();
                }
            }
        }

        private void Uninitialize()
        {
            if (_segmentClient != null)
            {
                _segmentClient.Dispose();
                _segmentClient = null;
            }

            _isInitialized = false;
        }
    }
}
