/*
 * Decides which interactors the base gating node treats as matching: only those with a
 * FixationData behavior whose "FixationDataMode" value equals the mode given at construction.
 */
using System.Linq;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Core.Nodes
{
    internal class FixationDataGatedByModeNode : InteractorsWithDataGatedByConditionNode<ITimestampedData<FixationData>>
    {
        #region Data members

        private readonly FixationDataMode _mode;

        #endregion Data members

        public FixationDataGatedByModeNode(FixationDataMode mode, bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            _mode = mode;
        }

        protected override bool EvaluateInteractor(IInteractor interactor)
        {
            // Any means a single matching behavior is enough; other behaviors on the same
            // interactor are ignored.
            return interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.FixationData && behavior.Data.GetValue<FixationDataMode>("FixationDataMode") == _mode);
        }
    }
}
