using System.Collections.Concurrent;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public abstract partial class ScreenPlaneForTrackerBase
    {
        /// <summary>
        /// Provides the primary tracking space's screen plane and screen id for each tracker param
        /// the component is eligible for, and pushes later changes through the state manager.
        /// </summary>
        protected ScreenPlaneForTrackerBase(IStateComponentManager stateComponentManager, IStateManager stateManager, int rank)
        {
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            _screenPlanes = new ConcurrentDictionary<string, Parallelogram3>();
            _screenIds = new ConcurrentDictionary<string, int>();
            _primaryScreenInformationComponents = new ConcurrentDictionary<string, PrimaryScreenInformationComponent>();
            _needReEvaluationForTracker = new ConcurrentDictionary<int, bool>();
            Rank = rank;

            _screenPlaneGetter = AddValueByGetter(ScreenPlanePath, GetScreenPlane, stateManager);
            _screenIdGetter = AddValueByGetter(_trackedScreenId, param => _screenIds.GetValueOrDefault(param), stateManager);
        }

        /// <summary>
        /// A needed path of the tracker the component is evaluated for ("{param}"-rooted).
        /// </summary>
        protected void AddNeededPath(PropertyPath path)
        {
            AddNeededPath(path, true);
        }
    }
}
