/*
 * Builds fixations from raw gaze data by chaining a velocity calculator and a BasicIvtClassifier,
 * then keeping only the fixation movements as plain Fixation values. The classifier threshold is
 * read from the settings store once, at construction, so a later change to the setting needs a new
 * filter.
 */
using System.Collections.Generic;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.Settings;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public class BasicIvtFilter : IFixationFilter
    {
        private readonly GazeVelocityCalculator _velocityCalculator;
        private readonly BasicIvtClassifier _classifier;

        public BasicIvtFilter(IDisplayPlaneProvider displayPlaneProvider)
        {
            _velocityCalculator = new GazeVelocityCalculator(displayPlaneProvider);
            _classifier = new BasicIvtClassifier
            {
                FixationVelocityThreshold = SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.BasicIvtFixationVelocityThreshold)
            };
        }

        public ICollection<Fixation> GetFixationList(IEnumerable<GazeData> gazeData)
        {
            // Both stages are lazy; the data is processed only as the loop below enumerates it.
            var eyeMovements = _classifier.Transform(_velocityCalculator.Transform(gazeData));
            var fixations = new List<Fixation>();
            foreach (var eyeMovement in eyeMovements)
            {
                var basicIvtFixation = eyeMovement as BasicIvtFixation;
                if (basicIvtFixation != null)
                {
                    // The position is the first sample's normalized point, because
                    // BasicIvtClassifier passes the run's first sample to BasicIvtFixation.
                    fixations.Add(new Fixation(basicIvtFixation.NormalizedGazePoint, basicIvtFixation.Interval));
                }
            }
            return fixations;
        }
    }
}
