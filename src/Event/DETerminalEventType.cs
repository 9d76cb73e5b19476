/*
 * Terminal event kinds for printing and clearing output and reporting commands; the DEPRECATED
 * member still occupies value 5, and removing it would shift the three members after it.
 */
namespace Event
{
    public enum DETerminalEventType
    {
        PrintOutput,
        PrintCountdownOutput,
        PrintLoadingOutput,
        ClearOutput,
        DidSendCommand,
        DEPRECATED_DidUnlockNewCommands,
        InterpretedValidCommand,
        DidSelectUninstallHalibutModule,
        PrintDaemonSysMetricSequence,
    }
}
