/*
 * Configures fixation data by choosing a single FixationDataMode value.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct FixationDataParams
    {
        public FixationDataMode FixationDataMode;
    }
}
