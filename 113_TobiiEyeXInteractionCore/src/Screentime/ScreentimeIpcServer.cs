using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    /// <summary>
    /// The screen time channel to the companion app over engine states: commands it writes are
    /// handed to the command handler from Run until Halt, and the features' updates are written to
    /// their update paths.
    /// </summary>
    public class ScreentimeIpcServer : DisposableBase, IScreentimeIpcServer
    {
        private readonly IContext _context;
        private readonly IScreentimeCommandStateObserver _commandStateObserver;
        private readonly IScreentimeCommandHandler _commandHandler;

        public ScreentimeIpcServer(IContext context, IScreentimeCommandStateObserver commandStateObserver, IScreentimeCommandHandler commandHandler)
        {
            _context = context;
            _commandStateObserver = commandStateObserver;
            _commandHandler = commandHandler;
        }

        public void Run()
        {
            _commandStateObserver.Changed -= OnCommand;
            _commandStateObserver.Changed += OnCommand;
        }

        public void Halt()
        {
            _commandStateObserver.Changed -= OnCommand;
        }

        public void SendScreentimeMovementUpdate(InteractionScreentimeMovement movement)
        {
            _context.SetStateAsync(InteractionScreentimeStatePaths.ScreenTimeMovementUpdate, movement);
        }

        public void SendScreentimeDistanceToScreenUpdate(InteractionScreentimeDistanceToScreen distanceToScreen)
        {
            _context.SetStateAsync(InteractionScreentimeStatePaths.ScreenTimeDistanceToScreenUpdate, distanceToScreen);
        }

        public void SendScreentimeScreenBreaksUpdate(InteractionScreentimeScreenBreaks screenBreaks)
        {
            _context.SetStateAsync(InteractionScreentimeStatePaths.ScreenTimeScreenBreaks, screenBreaks);
        }

        protected override void DisposeManagedResources()
        {
            Halt();
            base.DisposeManagedResources();
        }

        private void OnCommand(object sender, EngineStateValue<InteractionScreentimeCommand> command)
        {
            // Invalid or empty states carry no command.
            if (command.IsValid && command.Value != null)
            {
                _commandHandler.Handle(command.Value);
            }
        }
    }
}
