/*
 * Immutable result that pairs a point index with a focus change type and a previous integer value,
 * all set in the constructor.
 */
namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class FocusResult
    {
        public FocusResult(int index, FocusType focusType, int previousValue)
        {
            Index = index;
            FocusType = focusType;
            PreviousValue = previousValue;
        }

        public FocusType FocusType { get; private set; }

        public int Index { get; private set; }

        public int PreviousValue { get; private set; }
    }
}
