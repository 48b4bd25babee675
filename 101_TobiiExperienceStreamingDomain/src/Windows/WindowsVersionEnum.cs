/*
 * Orders Windows releases by ascending value, between NoMinLimit (0) and NoMaxLimit (5).
 */
namespace Tobii.Experience.Streaming.Domain.Windows
{
    public enum WindowsVersionEnum
    {
        NoMinLimit = 0,
        Windows7 = 1,
        Windows8 = 2,
        Windows10 = 3,
        Windows11 = 4,
        NoMaxLimit = 5
    }
}
