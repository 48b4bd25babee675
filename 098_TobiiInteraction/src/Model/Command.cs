using System;
using System.Threading.Tasks;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Model
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    /// <summary>
    /// A command (or an action command) to the engine; its parameters are its properties.
    /// </summary>
    public class Command : InteractionObject<Command>, ICommand
    {
        internal Command(Context context, IntPtr hCommand) : base(context, hCommand)
        {
        }

        internal static Command Create(Context context, CommandType commandType)
        {
            IntPtr hCommand;
            EyeX.CreateCommand(context, out hCommand, commandType).Validate();
            return new Command(context, hCommand);
        }

        public CommandType CommandType
        {
            get
            {
                CommandType commandType;
                EyeX.GetCommandType(this, out commandType).Validate();
                return commandType;
            }
        }

        public IPropertyBag Data
        {
            get { return GetPropertyValue<InteractionObject>(Literals.Data); }
            set { SetPropertyValue(Literals.Data, value); }
        }

        /// <summary>
        /// Sends the command; the completion handler gets the engine's result.
        /// </summary>
        public void ExecuteAsync(AsyncDataHandler completionHandler)
        {
            Context context = Context;
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                context.SafeInvokeClientCode(() =>
                {
                    var asyncData = new AsyncData(context, hAsyncData);
                    if (completionHandler != null)
                        completionHandler(asyncData);
                });
                context.DontKeepAlive(completionCallback);
            };
            context.KeepAlive(completionCallback);
            EyeX.ExecuteCommandAsync(this, completionCallback, IntPtr.Zero).Validate();
        }

        /// <summary>
        /// Sends the command; the task gives the engine's result data, and fails with an
        /// <see cref="InteractionApiException"/> when the engine refuses the command.
        /// </summary>
        public Task<InteractionObject> ExecuteAsync()
        {
            return new TaskCompletionSource<InteractionObject>().Work(source => ExecuteAsync(asyncData => source.CompleteAsyncOperation(asyncData)));
        }
    }
}
