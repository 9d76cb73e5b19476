/*
 * Terminal menu node kinds with explicit values 0–7; Menu is the default.
 */
namespace Program.Terminal.CommandListeners
{
    public enum MenuNodeType
    {
        Menu = 0,
        YesNo = 1,
        Password = 2,
        Output = 3,
        QuittableOutput = 4,
        ConditionalOutput = 5,
        CustomOutput = 6,
        ConditionalRoute = 7,
        
    }
}
