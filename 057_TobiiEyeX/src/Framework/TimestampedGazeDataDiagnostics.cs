using System;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Diagnostics related to gaze.
    /// </summary>
    public class GazeDataDiagnostics : IGazeDataDiagnostics
    {
        /// <summary>
        /// Gets or sets a flag describing whether the gaze data is valid or not. This is based on whether there was any gaze data available or not. A value of false means that the system
        /// didn't detect any eyes in the provided images or that the tracking confidence was so bad that the tracking had to stop.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is valid or not.
        /// </value>
        public bool IsValid
        {
            // Defaults to false, so a new instance reads as invalid until it is set.
            get;
            set;
        }

        /// <summary>
        /// The flag for what gazedata consider as a fixation is. If true, it means gazedata is within a fixation. This calculation from ET is based on
        /// 500ms boundaries.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is within a fixation or not.
        /// </value>
        public bool InFixation
        {
            get;
            set;
        }

        /// <summary>
        /// The flag for what gazedata consider as saccade is or if true, it means gazedata is a saccadic
        /// movement between fixation. This calculation from ET is based on 500ms boundaries.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is within a saccade or not.
        /// </value>
        public bool InSaccade
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the noise measured instantly on the latest data point received from the (live stream).
        /// This value is in RMS deviation from the origin eyeball center.
        /// </summary>
        /// <value>
        /// A <see cref="System.Double"/> that represents the current temporal noise level.
        /// </value>
        public double Noise
        {
            // Defaults to 0.0 until set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the quality level of the tracking.
        /// <br/>Bad = 0.0
        /// <br/>Good = 0.5
        /// <br/>Excellent = 1.0
        /// </summary>
        /// <value>
        ///   <see cref="System.Double"/> whose value ranges from 0.0 - 1.0. The higher the value the better tracking is.
        /// </value>
        public double Quality
        {
            // Defaults to 0.0, the Bad end of the scale, until set.
            get;
            set;
        }
    }

    /// <summary>
    /// Diagnostics <see cref="GazeDataDiagnostics"/> related to gaze that happened at a certain time.
    /// </summary>
    public class TimestampedGazeDataDiagnostics : TimestampedData<GazeDataDiagnostics>, ITimestampedGazeDataDiagnostics
    {
        /// <summary>
        /// The constructor fills Data with a fresh GazeDataDiagnostics, so every forwarding
        /// property below can read and write through Data without a null check.
        /// </summary>
        public TimestampedGazeDataDiagnostics() : base()
        {
            Data = new GazeDataDiagnostics();
        }

        /// <summary>
        /// Gets or sets a flag describing whether the gaze data is valid or not. This is based on whether there was any gaze data available or not. A value of false means that the system
        /// didn't detect any eyes in the provided images or that the tracking confidence was so bad that the tracking had to stop.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is valid or not.
        /// </value>
        public bool IsValid
        {
            // This and the following properties keep no state of their own; they read and write
            // the wrapped Data instance, so a change here shows up in Data and the other way
            // round.
            get
            {
                return Data.IsValid;
            }
            set
            {
                Data.IsValid = value;
            }
        }

        /// <summary>
        /// The flag for what gazedata consider as a fixation is. If true, it means gazedata is within a fixation. This calculation from ET is based on
        /// 500ms boundaries.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is within a fixation or not.
        /// </value>
        public bool InFixation
        {
            get
            {
                return Data.InFixation;
            }
            set
            {
                Data.InFixation = value;
            }
        }

        /// <summary>
        /// The flag for what gazedata consider as saccade is or if true, it means gazedata is a saccadic
        /// movement between fixation. This calculation from ET is based on 500ms boundaries.
        /// </summary>
        /// <value>
        /// A <see cref="System.Boolean"/> indicating whether the gaze data is within a saccade or not.
        /// </value>
        public bool InSaccade
        {
            get
            {
                return Data.InSaccade;
            }
            set
            {
                Data.InSaccade = value;
            }
        }

        /// <summary>
        /// Gets or sets the noise measured instantly on the latest data point received from the (live stream).
        /// This value is in RMS deviation from the origin eyeball center.
        /// </summary>
        /// <value>
        /// A <see cref="System.Double"/> that represents the current temporal noise level.
        /// </value>
        public double Noise
        {
            get
            {
                return Data.Noise;
            }
            set
            {
                Data.Noise = value;
            }
        }

        /// <summary>
        /// Gets or sets the quality level of the tracking.
        /// <br/>Bad = 0.0
        /// <br/>Good = 0.5
        /// <br/>Excellent = 1.0
        /// </summary>
        /// <value>
        ///   <see cref="System.Double"/> whose value ranges from 0.0 - 1.0. The higher the value the better tracking is.
        /// </value>
        public double Quality
        {
            // Quality is passed through unchanged, with no clamping to the 0.0 - 1.0 range given
            // above.
            get
            {
                return Data.Quality;
            }
            set
            {
                Data.Quality = value;
            }
        }
    }
}
