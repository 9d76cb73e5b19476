/*
 * Pizarro message kinds, visible only inside this assembly; Simple is default.
 */
namespace Progress  
{
    internal enum PizarroMessageType
    {
        Simple = 0,
        Blocking = 1,
        Cutscene = 2
    }
}
