/*
 * Pizarro speech speeds; Normal is zero and therefore the default.
 */
namespace Program
{
    public enum PizarroSpeechSpeed
    {
        Normal = 0,
        Slow = 1,
        Fast = 2,
    }
}
