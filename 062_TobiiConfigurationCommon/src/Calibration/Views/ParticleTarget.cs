/*
 * Holds one ellipse particle of a calibration target with its offset and fade start time, plus a
 * storyboard that callers assign and then start or stop on that ellipse. Stopping is skipped when
 * no storyboard is set, but both start methods need one assigned first.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Tobii.Configuration.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.Views
{
    public class ParticleTarget
    {
        private System.Windows.Media.Animation.Storyboard _currentStoryboard;

        public ParticleTarget(Ellipse particle, Vector2 offset, double fadeBeginTime)
        {
            Particle = particle;
            Offset = offset;
            FadeBeginTime = fadeBeginTime;
        }

        public Ellipse Particle { get; private set; }

        public Vector2 Offset { get; private set; }

        public double FadeBeginTime { get; private set; }

        public System.Windows.Media.Animation.Storyboard CurrentStoryboard
        {
            get { return _currentStoryboard; }
            set { _currentStoryboard = value; }
        }

        public void StopAnimation()
        {
            if (_currentStoryboard != null)
            {
                _currentStoryboard.Stop(Particle);
            }
        }

        public void StartAnimation()
        {
            // Passing true makes the storyboard controllable, which Stop on the same element
            // requires.
            _currentStoryboard.Begin(Particle, true);
        }

        public Task StartAnimationAsync()
        {
            return _currentStoryboard.BeginAsync(Particle, true);
        }
    }
}
