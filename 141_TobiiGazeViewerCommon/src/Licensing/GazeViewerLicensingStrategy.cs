/*
 * Sets up the licensing check from an ordered list of pass conditions and keeps the licensing
 * manager's monitor in step with them. The constructor lists a debug condition, the license
 * condition, any optional ones and the device condition last. It subscribes to each condition's
 * change event, registers each with the base strategy and applies the current state once. After
 * that, every change pauses the monitor while some condition passes and resumes it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Licensing;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;

namespace Tobii.GazeViewer.Common.Licensing
{
    public class GazeViewerLicensingStrategy : LicensingStrategy
    {
        private const string LicensingTitle = "Gaze Viewer";
        private readonly ILicensingManager _licensingManager;
        private readonly List<ILicensePassCondition> _conditions;

        public GazeViewerLicensingStrategy(ILicensingManager licensingManager, ILicensePassCondition licenseCondition,
            ILicensePassCondition deviceCondition, params ILicensePassCondition[] optionalConditions)
            : base(LicensingTitle, Icon, licensingManager)
        {
            IsUnknownStatePass = false;
            _licensingManager = licensingManager;
            _conditions = new List<ILicensePassCondition>
            {
                new DebugPassCondition(),
                licenseCondition
            };
            // A params array is null only when a caller passes null explicitly; omitted arguments
            // give an empty array.
            if(optionalConditions != null)
                _conditions.AddRange(optionalConditions);
            _conditions.Add(deviceCondition);

            foreach (var c in _conditions)
                c.ConditionChanged += OnPassConditionChanged;

            foreach (var c in _conditions)
                AddPassCondition(c);

            UpdateMonitoring();
        }

        private static Uri Icon
        {
            get { return new Uri("pack://application:,,,/Tobii.GazeViewer.BlendViews;component/Resources/gazeviewer_app.ico", UriKind.RelativeOrAbsolute); }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                foreach (var c in _conditions)
                {
                    // Null entries, such as a null passed in the optional array, are skipped so
                    // that unsubscribing and disposing do not throw.
                    if (c == null)
                        continue;
                    c.ConditionChanged -= OnPassConditionChanged;
                    c.Dispose();
                }
            }
        }

        private void OnPassConditionChanged(object sender, EventArgs e)
        {
            UpdateMonitoring();
        }

        private void UpdateMonitoring()
        {
            var conditions = GetPassConditions();
            // IsPass is compared with true, so a condition whose result is null or false counts as
            // not passing; one passing condition is enough to pause monitoring.
            if (conditions != null && conditions.Any(condition => condition.IsPass == true))
                _licensingManager.PauseMonitor();
            else
                _licensingManager.ResumeMonitor();
        }
    }
}
