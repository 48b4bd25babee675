/*
 * Exported through MEF as a service plugin. It does no work on run or stop and reacts only to
 * service control messages, restarting the tracker when the control code is 128.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.Service.Plugin.Interface;

namespace Tobii.Service.Plugins.Moonshot
{
  [Export(typeof(ITobiiServicePlugin))]
  public class MoonshotPlugin : TobiiServicePlugin
  {
    const int TrackerRestartControlCode = 128;
    
    public override string Name
    {
      get { return "MoonshotPlugin"; }
    }

    protected override void DoRun()
    {
    }

    protected override void OnStop()
    {
    }

    public override void ReceiveMessage(ITobiiServiceMessage serviceMessage)
    {
      if (serviceMessage.MessageType != MessageType.ScmControl)
        return;
      if (((ScmControlMessageBody)serviceMessage.MessageBody).Control != TrackerRestartControlCode)
        return;
      // Failures are logged as errors instead of being rethrown from message handling.
      try
      {
        MoonshotInterface.RestartTracker();
      }
      catch (Exception ex)
      {
        SendLogErrorMessage("Could not restart tracker: " + ex.Message);
      }
    }
  }
}
