/*
 * Broadcasts a terminal event saying the uninstall option for the Halibut module was selected,
 * then yields one frame step.
 */
using System;
using System.Collections;
using OS;
using Event;

namespace Progress.Actions.Tower.CommandActions.SafeMode
{
  public class DESelectUninstallHalibutModuleAction : DEAction
  {
    public DEActionId ActionId => DEActionId.DidSelectUninstallHalibutModule;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      DETerminalEvent.Sender.SendDidSelectUninstallHalibutModule();
      yield return null;
    }
  }
}
