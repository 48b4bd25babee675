/*
 * Names the three kinds of activation input: press, release and activate.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum ActivationAction
    {
        Press,
        Release,
        Activate
    }
}
