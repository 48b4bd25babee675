/*
 * Adapts a delegate to ICommandHandler: it reports a fixed command type and forwards each received
 * command to that delegate.
 */
namespace Tobii.EyeX.Foundation
{
  using System;
  using Framework;
  using Tobii.Interaction.Framework;

  public class DelegateCommandHandler : ICommandHandler
  {
    private readonly Action<ICommand> _commandHandler;
    private readonly CommandType _commandType;

    public DelegateCommandHandler(CommandType commandType, Action<ICommand> commandHandler)
    {
      _commandHandler = commandHandler;
      _commandType = commandType;
    }

    public CommandType GetCommandType()
    {
      return _commandType;
    }

    void ICommandHandler.HandleCommand(ICommand command)
    {
      // Reachable only through ICommandHandler. A null delegate makes this throw
      // NullReferenceException.
      _commandHandler.Invoke(command);
    }
  }
}
