/*
 * Carries a state-holder property name, such as StartMenu or CharmsBar_ followed by a handle,
 * together with the ExplorerWindow it now holds.
 */
namespace Tobii.EyeX.Interaction.Core.Win8Concepts
{
  using System;

  public class ExplorerWindowStateEventArgs : EventArgs
  {
    public ExplorerWindowStateEventArgs(string name, ExplorerWindow desktopChild)
    {
      Name = name;
      Data = desktopChild;
    }

    public string Name { get; private set; }
    public ExplorerWindow Data { get; private set; }
  }
}
