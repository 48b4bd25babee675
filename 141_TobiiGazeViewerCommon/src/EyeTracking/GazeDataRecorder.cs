/*
 * Records gaze samples and fixations side by side by driving two injected recorders through the
 * same start and stop sequence. StartRecording resets each recorder and then begins it.
 * StopRecording ends each recorder, stores its obtained data in the public properties and only
 * then runs the caller's callback, so both properties stay null until the first stop.
 */
using System;
using System.Collections.Generic;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeViewer.Common.EyeTracking
{
    public class GazeDataRecorder : DisposableBase, IRecorder
    {
        private readonly IDataRecorder<CoordinateData> _gazeDataRecorder;
        private readonly IDataRecorder<Fixation> _fixationRecorder;

        public GazeDataRecorder(IDataRecorder<CoordinateData> gazeDataRecorder, IDataRecorder<Fixation> fixationRecorder)
        {
            _gazeDataRecorder = gazeDataRecorder;
            _fixationRecorder = fixationRecorder;
        }

        public IEnumerable<CoordinateData> RecordedGazeData { get; private set; }

        public IEnumerable<Fixation> RecordedFixations { get; private set; }

        public void StartRecording(string recordingId)
        {
            _gazeDataRecorder.Reset();
            _fixationRecorder.Reset();
            _gazeDataRecorder.BeginRecording();
            _fixationRecorder.BeginRecording();
        }

        /// <summary>
        /// The callback is invoked directly after both results are stored, so it can read
        /// RecordedGazeData and RecordedFixations straight away.
        /// </summary>
        public void StopRecording(Action stoppedCallback)
        {
            _gazeDataRecorder.EndRecording();
            RecordedGazeData = _gazeDataRecorder.ObtainData();
            _fixationRecorder.EndRecording();
            RecordedFixations = _fixationRecorder.ObtainData();
            stoppedCallback();
        }

        protected override void Dispose(bool disposeManaged)
        {
        }
    }
}
