/*
 * Declares PostProcessEffect, an empty class with only a parameterless constructor.
 */
namespace Utils
{
    public class PostProcessEffect
    {
        public PostProcessEffect()
        {
        }
    }
}
