/*
 * Holds one eye-position sample. It has a timestamp and an int presence flag for each eye, and for
 * each eye it gives X, Y and Z both raw and normalized.
 */
namespace Tobii.EyeX.Client
{
    public struct EyePositionDataEventParams
    {
        public double Timestamp;
        public int HasLeftEyePosition;
        public int HasRightEyePosition;
        public double LeftEyeX;
        public double LeftEyeY;
        public double LeftEyeZ;
        public double LeftEyeXNormalized;
        public double LeftEyeYNormalized;
        public double LeftEyeZNormalized;
        public double RightEyeX;
        public double RightEyeY;
        public double RightEyeZ;
        public double RightEyeXNormalized;
        public double RightEyeYNormalized;
        public double RightEyeZNormalized;
    }
}
