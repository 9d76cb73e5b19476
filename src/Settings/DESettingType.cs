/*
 * Kind of settings control: a list choice, a toggle or a value.
 */
namespace Settings
{
    public enum DESettingType
    {
        List,
        Toggle,
        Value,
    }
}
