/*
 * Exposes one monitor's ScreenInformation as a state value under the low-level screen information
 * path, keyed by the component's numeric id, and answers only for that id.
 */
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class ScreenInformationComponent : ValueStateComponentBase
    {
        private readonly ValueContainer<ScreenInformation> _screenInformationContainer;

        /// <summary> This can be used to plugout/change screens (they are "IsPluggedIn" in the screenInformation) </summary>
        public ScreenInformation ScreenInformation
        {
            get
            {
                return _screenInformationContainer.Value;
            }
            set
            {
                _screenInformationContainer.Value = value;
            }
        }

        public int Id { get; set; }

        private static readonly PropertyPath Path = new PropertyPath("component.trackingSpace.lowlevel.screenInformation");

        /// <summary>
        /// The container key is the id's string at construction time, so changing Id later does not
        /// move the value.
        /// </summary>
        public ScreenInformationComponent(ScreenInformation screenInformation, int id, IStateSetter stateSetter)
        {
            Id = id;
            _screenInformationContainer = AddValueByContainer(Path, screenInformation, stateSetter, Id.ToString());
        }

        /// <summary>
        /// Eligible only when the parameter is exactly the decimal text of Id, for example "3" for
        /// id 3.
        /// </summary>
        public override bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError)
        {
            evaluationError = null;
            return param.Equals(Id.ToString());
        }
    }
}
