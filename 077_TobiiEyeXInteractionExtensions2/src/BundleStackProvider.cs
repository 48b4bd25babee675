/*
 * Reports a fixed bundle stack value of 2 to every caller.
 */
using Tobii.EyeX.Interaction.Core.Constraints;

namespace Tobii.EyeX.Interaction.Extensions2
{
    public class BundleStackProvider : IBundleStackProvider
    {
        public int CurrentBundleStack { get { return 2;  } }


    }
}
