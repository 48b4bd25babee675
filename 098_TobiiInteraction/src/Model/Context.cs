using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// The members of <see cref="IContext"/> that the context's older part (080) lacks: task-based state access,
    /// the profile commands and interaction objects copied from managed property bags.
    /// </summary>
    public partial class Context : IContext
    {
        /// <summary>
        /// A native property bag holding a copy of the source bag's (non-volatile) properties.
        /// </summary>
        public InteractionObject CreateInteractionObject(IPropertyBag sourcePropertyBag)
        {
            var result = CreatePropertyBag(PropertyBagType.Object);
            result.CopyPropertiesFrom(sourcePropertyBag);
            return result;
        }

        /// <summary>
        /// The connection parameters (such as the client mode), set before the connection is enabled.
        /// </summary>
        public void SetParams(IPropertyBag parameters)
        {
            using (var parametersObject = CreateInteractionObject(parameters))
            {
                Tobii.Interaction.Client.Interop.EyeX.SetContextParams(this, parametersObject).Validate();
            }
        }

        InteractionObject IContext.CreateInteractionObject(PropertyBag sourcePropertyBag)
        {
            return CreateInteractionObject((IPropertyBag)sourcePropertyBag);
        }

        /// <summary>
        /// The state bag at the path; it holds no value when none is set there.
        /// </summary>
        public Task<StateBag> GetStateAsync(string statePath)
        {
            return new TaskCompletionSource<StateBag>().Work(source => GetStateAsync(statePath, asyncData => source.CompleteAsyncOperation(asyncData)));
        }

        public Task SetStateAsync(string statePath, object stateData)
        {
            return new TaskCompletionSource<InteractionObject>().Work(source => SetStateAsync(statePath, stateData, asyncData => source.CompleteAsyncOperation(asyncData)));
        }

        public void CreateProfileAsync(string profileName, AsyncDataHandler completionHandler)
        {
            ExecuteProfileCommand(CommandType.CreateProfile, profileName, completionHandler);
        }

        public void RenameProfileAsync(string oldProfileName, string profileName, AsyncDataHandler completionHandler)
        {
            ExecuteProfileCommand(CommandType.RenameProfile, profileName, completionHandler, command => command.SetPropertyValue(Literals.OldProfileName, oldProfileName));
        }

        public void SetProfileCalibrationDataAsync(string profileName, Uri trackerUri, string timestamp, int numOfDataPoints, byte[] data, AsyncDataHandler completionHandler)
        {
            ExecuteProfileCommand(CommandType.SetProfileCalibrationData, profileName, completionHandler, command =>
            {
                command.SetPropertyValue(Literals.Uri, trackerUri.ToString());
                command.SetPropertyValue(Literals.Timestamp, timestamp);
                command.SetPropertyValue(Literals.NumOfCalibrationPoints, numOfDataPoints);
                command.SetPropertyValue(Literals.Data, data);
            });
        }

        private void ExecuteProfileCommand(CommandType commandType, string profileName, AsyncDataHandler completionHandler, Action<Command> setParameters = null)
        {
            var command = CreateCommand(commandType);
            command.SetPropertyValue(Literals.ProfileName, profileName);
            setParameters?.Invoke(command);
            command.ExecuteAsync(completionHandler);
        }
    }
}
