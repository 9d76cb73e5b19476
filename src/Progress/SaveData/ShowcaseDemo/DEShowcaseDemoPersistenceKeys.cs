/*
 * Has a single key, CustomAvailableCommands, for the showcase demo's saved data.
 */
namespace Progress.SaveData.ShowcaseDemo
{
    public enum DEShowcaseDemoPersistenceKeys
    {
        CustomAvailableCommands,
    }
}
