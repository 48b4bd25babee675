/*
 * Runs the add-enrollment and clear-enrollment face-id commands by registering one handler for
 * each with the command manager while the shared export is being constructed. Each handler calls
 * the eye-tracking host. If no host has been set, the result counts as NotInitialized. Any result
 * other than Ok is mapped to a ResultCode and thrown as a CommandException whose property bag
 * carries an ErrorMessage naming the error. EyeTrackingHost must be assigned after construction;
 * until then both commands fail with NoCamera.
 */
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFaceIdCommandHandler))]
    public class FaceIdCommandHandler : IFaceIdCommandHandler
    {
        #region Constructors

        [ImportingConstructor]
        public FaceIdCommandHandler(ICommandManager commandManager)
        {
            RegisterCommands(commandManager);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Null until assigned. The handlers read it on every command, so a replaced host is used
        /// from the next command on.
        /// </summary>
        public IEyeTrackingHost EyeTrackingHost { get; set; }

        #endregion Properties

        #region Private Methods

        private void RegisterCommands(ICommandManager commandManager)
        {
            commandManager.RegisterCommandHandler(CommandType.FaceIdAddEnrollment, cmd =>
            {
                // Ok returns without a result; any other code, including NotInitialized from a
                // null host, falls through to the throw.
                var error = EyeTrackingHost?.FaceIdEnrollment() ?? EyeXInternalErrorCode.NotInitialized;
                if (error == EyeXInternalErrorCode.Ok)
                    return;

                var errorCode = FaceIdErrorToResultCode(error);
                var bag = new PropertyBagBuilder();
                bag.Add("ErrorMessage", $"Face id new enrollment failed {error}");
                throw new CommandException(bag.Build(), errorCode);
            });

            commandManager.RegisterCommandHandler(CommandType.FaceIdClearEnrollment, cmd =>
            {
                var error = EyeTrackingHost?.ClearFaceIdEnrollment() ?? EyeXInternalErrorCode.NotInitialized;
                if (error == EyeXInternalErrorCode.Ok)
                    return;

                var errorCode = FaceIdErrorToResultCode(error);
                var bag = new PropertyBagBuilder();
                bag.Add("ErrorMessage", $"Face id clear enrollment failed {error}");
                throw new CommandException(bag.Build(), errorCode);
            });
        }

        /// <summary>
        /// Maps host errors to command results: NotInitialized gives NoCamera; CameraIsInUse or
        /// CameraIsTurnedOff gives CameraProblem; CameraIsNotRunning, StreamAlreadyExist and any
        /// unlisted code give Failed.
        /// </summary>
        private static ResultCode FaceIdErrorToResultCode(EyeXInternalErrorCode error)
        {
            switch (error)
            {
                case EyeXInternalErrorCode.NotInitialized:
                    return ResultCode.NoCamera;
                case EyeXInternalErrorCode.CameraIsInUse:
                case EyeXInternalErrorCode.CameraIsTurnedOff:
                    return ResultCode.CameraProblem;
                case EyeXInternalErrorCode.CameraIsNotRunning:
                case EyeXInternalErrorCode.StreamAlreadyExist:
                default:
                    return ResultCode.Failed;
            }
        }

        #endregion Private Methods
    }
}
