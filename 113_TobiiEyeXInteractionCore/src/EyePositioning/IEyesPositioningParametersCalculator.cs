/*
 * Takes eye position samples through ReceiveGazeData and exposes the derived eye size, optional
 * per-eye positions and distance, along with a Reset method.
 */
using System.Windows;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.EyePositioning
{
    public interface IEyesPositioningParametersCalculator
    {
        int EyeSize { get; }
        Point? LeftEyePosition { get; }
        Point? RightEyePosition { get; }
        double Distance { get; }

        void ReceiveGazeData(EyePositionData eyePos);
        void Reset();
    }
}
