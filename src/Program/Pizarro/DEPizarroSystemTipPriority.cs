/*
 * Tip priorities for Pizarro; OS is zero, Puzzle is one.
 */
namespace Program.Pizarro
{
    public enum DEPizarroSystemTipPriority
    {
        OS = 0,
        Puzzle = 1
    }  
    
}
