namespace Tobii.EyeX.Common
{
    using System.ServiceModel;

    /// <summary>
    ///     A service contract exposed by the interaction application.
    /// </summary>
    [ServiceContract]
    public interface IEyeXInteractionApplicationService
    {
        /// <summary>
        ///     Launches the tutorial.
        /// </summary>
        [OperationContract]
        void LaunchTutorial();
    }
}
