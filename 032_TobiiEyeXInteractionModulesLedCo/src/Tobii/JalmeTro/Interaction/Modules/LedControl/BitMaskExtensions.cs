/*
 * Counts the set bits of a 32-bit int by summing bit pairs, then nibbles, then bytes in parallel.
 */
namespace Tobii.JalmeTro.Interaction.Modules.LedControl
{
    internal static class BitMaskExtensions
    {
        public static int NumberOfSetBits(this int value)
        {
            value -= (value >> 1) & 0x55555555;
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            
            return (((value + (value >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }
    }
}
