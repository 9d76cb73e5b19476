/*
 * Character models with explicit values 0–5; CJ is the default.
 */
namespace OS.FullScreenSequence.MaxPostMall
{
    public enum MimiModel
    {
        CJ = 0,
        Emmet = 1,
        Mimi = 2,
        Max = 3,
        Hazel = 4,
        Femur = 5
    }
}
