/*
 * Origins of terminal commands; PromptInput is zero and therefore the default.
 */
namespace Program.Terminal
{
    public enum TerminalCommandSource
    {
        PromptInput = 0,
        Shell = 1,
        TowerNavigation = 2
    }
}
