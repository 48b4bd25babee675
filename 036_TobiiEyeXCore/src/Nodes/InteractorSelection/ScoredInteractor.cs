using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.InteractorSelection
{
    /// <summary>
    /// An interactor with the score it got from one scoring run.
    /// </summary>
    internal class ScoredInteractor
    {
        public IInteractor Interactor { get; set; }

        public double Score { get; set; }
    }
}
