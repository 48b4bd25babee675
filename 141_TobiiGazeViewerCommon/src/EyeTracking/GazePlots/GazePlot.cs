/*
 * Collects fixations and turns them into a GazePlotImage, rebuilding it lazily only when the data,
 * plot size or fade time has changed since the last build. Such changes set _recordingChanged, and
 * GenerateGazePlotImage, GenerateGazePlotPlayer and SetTimeInterval call
 * EnsureGazePlotImageIsUpToDate first. An image gets a snapshot array of the fixations, so data
 * added later appears only after the next rebuild. The image is returned shared, while each player
 * is a copy with its own playback position.
 */
namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots
{
    using System.Collections.Generic;
    using System.Windows;

    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using Tobii.GazeViewer.Common.Time;

    public class GazePlot
    {
        #region Fields

        private TimeInterval _timeInterval;
        private bool _recordingChanged;
        private readonly List<Fixation> _fixationData;
        private GazePlotImage _gazePlotImage;
        private int _secondsUntilGazePlotFade;
        private Size _gazePlotSize;

        #endregion

        #region Constructors
        public GazePlot(Size gazePlotSize)
        {
            // Must exist before GazePlotSize is assigned, because the setter clears this list.
            this._fixationData = new List<Fixation>();
            // This first assignment already builds an image, with a fade time of 0 because that
            // field is still unset; the next lines mark it stale again, so the first request
            // rebuilds it.
            this.GazePlotSize = gazePlotSize;
            this.SecondsUntilGazePlotFade = 5;
            this._timeInterval = new TimeInterval(0, 0);
            this._recordingChanged = true;
            this.TimeInterval = new TimeInterval(long.MinValue, long.MaxValue);
        }

        #endregion

        #region Public methods and properties

        public Size GazePlotSize
        {
            get
            {
                return this._gazePlotSize;
            }

            set
            {
                this._gazePlotSize = value;
                // Changing the size discards all fixations, not just the image.
                this.ClearData();
                this.EnsureGazePlotImageIsUpToDate();
            }
        }

        public TimeInterval TimeInterval { get; private set; }

        public int SecondsUntilGazePlotFade
        {
            get
            { 
                return this._secondsUntilGazePlotFade; 
            }

            set
            {
                if (this._secondsUntilGazePlotFade == value)
                {
                    return;
                }

                this._secondsUntilGazePlotFade = value;
                this._recordingChanged = true;
            }
        }

        public IGazePlotImage GenerateGazePlotImage()
        {
            this.EnsureGazePlotImageIsUpToDate();
            
            return this._gazePlotImage;
        }

        public IGazePlotPlayer GenerateGazePlotPlayer()
        {
            this.EnsureGazePlotImageIsUpToDate();
            
            // Each copy shares the fixation array but keeps its own frame indices, so players do
            // not disturb each other or the shared image.
            return this._gazePlotImage.Copy();
        }

        public void AddData(Fixation newFixation)
        {
            this._fixationData.Add(newFixation);
            this._recordingChanged = true;
        }

        public bool HasData()
        {
            return this._fixationData != null && this._fixationData.Count > 0;
        }

        public void ClearData()
        {
            this._fixationData.Clear();
            this._recordingChanged = true;
        }

        public void SetTimeInterval(TimeInterval interval)
        {
            this._timeInterval = interval;
            this.EnsureGazePlotImageIsUpToDate();
            this._gazePlotImage.SetTimeInterval(this._timeInterval);
        }

        private void EnsureGazePlotImageIsUpToDate()
        {
            if (!this._recordingChanged)
            {
                return;
            }
            
            this._recordingChanged = false;
            this._gazePlotImage = new GazePlotImage((int)this.GazePlotSize.Width, (int)this.GazePlotSize.Height, this.SecondsUntilGazePlotFade, this._fixationData);
        }

        #endregion
    }
}
