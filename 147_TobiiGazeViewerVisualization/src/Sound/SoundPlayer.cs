/*
 * Wraps a WPF MediaPlayer to play one audio file, exposing its volume, position and length. A
 * Playing flag is kept in step with Play, Pause, Stop and the end of playback.
 */
using System;
using System.Windows.Media;

namespace Tobii.GazeViewer.Visualization.Sound
{
    public class SoundPlayer
    {
        private readonly MediaPlayer _mediaPlayer;

        public SoundPlayer()
        {
            _mediaPlayer = new MediaPlayer();
            // When the media reaches its end, Stop runs so Playing returns to false.
            _mediaPlayer.MediaEnded += delegate
            {
                Stop();
            };
        }

        public string AudioFilePath
        {
            get { return _mediaPlayer.Source.AbsolutePath; }
            // The setter builds a Uri from the string, so the value must be an absolute path or
            // URI.
            set { _mediaPlayer.Open(new Uri(value)); }
        }

        public double Volume
        {
            get { return _mediaPlayer.Volume; }
            set { _mediaPlayer.Volume = value; }
        }
        
        public TimeSpan Position
        {
            get { return _mediaPlayer.Position; }
            set { _mediaPlayer.Position = value; }
        }

        public TimeSpan Length
        {
            get
            {
                // The duration is unknown until the media has opened, and zero is returned until
                // then.
                if (_mediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    return _mediaPlayer.NaturalDuration.TimeSpan;
                }
                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// Tracked by this class rather than read from the player.
        /// </summary>
        public bool Playing { get; set; }

        public void Play()
        {
            _mediaPlayer.Play();
            Playing = true;
        }

        public void Pause()
        {
            _mediaPlayer.Pause();
            Playing = false;
        }

        public void Stop()
        {
            _mediaPlayer.Stop();
            Playing = false;
        }

        public void ResetPosition()
        {
            _mediaPlayer.Position = new TimeSpan(0);
        }
    }
}
