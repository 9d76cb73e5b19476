/*
 * Treats two floats as equal when they differ by strictly less than epsilon.
 */
using System;

namespace Utils
{
    public static class FloatExtensions
    {
       public static bool AreEqual(this float a, float b, float epsilon = 0.00001f)
        {
            return Math.Abs(a - b) < epsilon;
        } 
    }
}
