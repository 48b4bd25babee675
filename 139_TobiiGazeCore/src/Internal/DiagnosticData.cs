/*
 * Wraps a diagnostics byte array. GetAllBytes returns that same array, not a copy.
 */
namespace Tobii.Gaze.Core.Internal
{
    public class DiagnosticData
    {
        private readonly byte[] _data;

        public DiagnosticData(byte[] data)
        {
            _data = data;
        }

        public byte[] GetAllBytes()
        {
            return _data;
        }
    }
}
