/*
 * Collects every coordinate the provider reports while recording is active, in arrival order.
 * BeginRecording subscribes the handler and EndRecording removes it. Reset replaces the list, so a
 * sequence returned earlier by ObtainData keeps its old contents while new samples go into a fresh
 * list.
 */
namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using System.Collections.Generic;
    using Common;
    using Common.Selection;

    public class CoordinateDataRecorder : IDataRecorder<CoordinateData>
    {
        private readonly ICoordinateProvider _coordinateProvider;
        private List<CoordinateData> _recordedData;

        public CoordinateDataRecorder(ICoordinateProvider coordinateProvider)
        {
            _coordinateProvider = coordinateProvider;
            _recordedData = new List<CoordinateData>();
        }

        public void Reset()
        {
            _recordedData = new List<CoordinateData>();
        }

        public void BeginRecording()
        {
            // Calling this twice without EndRecording subscribes the handler twice, so each sample
            // would then be added twice.
            _coordinateProvider.CoordinateChanged += CoordinateChangedHandler;
        }

        public void EndRecording()
        {
            _coordinateProvider.CoordinateChanged -= CoordinateChangedHandler;
        }

        public IEnumerable<CoordinateData> ObtainData()
        {
            // Returns the live list itself, so it keeps growing while recording continues.
            return _recordedData;
        }

        private void CoordinateChangedHandler(object sender, CoordinateChangedEventArgs e)
        {
            _recordedData.Add(e.NewCoordinate);
        }
    }
}
