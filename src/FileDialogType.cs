/// <summary>
/// File dialog mode; None at 0 is the default, followed by Save and Open.
/// </summary>
public enum FileDialogType
{
    None,
    Save,
    Open,
}
