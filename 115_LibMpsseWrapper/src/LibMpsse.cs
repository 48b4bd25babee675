/*
 * Exposes Init and Cleanup entry points; both return immediately without doing anything.
 */
namespace LibMpsseWrapper;

public static class LibMpsse
{
    public static void Init()
    {
    }

    public static void Cleanup()
    {
    }
}
