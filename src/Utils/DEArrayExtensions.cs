/*
 * Rotates a string array into a new array, moving each element shift places to the right with
 * wrap-around.
 */
namespace Utils
{
    public static class DEArrayExtensions
    {
        
          public static string[] ShiftArray(this string[] array, int shift)
        {
            // A null or empty array is returned as is, which also avoids a modulo by zero.
            if (array == null || array.Length == 0)
                return array;
            int n = array.Length;
            shift %= n; // Normalize the shift amount
            // Example: n=4 and shift=-1 give -1, then 3, so [a,b,c,d] becomes [b,c,d,a].
            if (shift < 0) shift += n; // Handle negative shifts

            string[] shiftedArray = new string[n];

            for (int i = 0; i < n; i++)
            {
                int newIndex = (i + shift) % n;
                shiftedArray[newIndex] = array[i];
            }

            return shiftedArray;
        }
    }
}
