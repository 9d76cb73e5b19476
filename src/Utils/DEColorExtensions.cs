/*
 * Converts between hex strings and colors, compares colors by distance in RGB, reads the sprite
 * pixel under a screen point and counts a texture's pixels per exact color. The closeness checks
 * ignore alpha. The hex parser reads only red, green and blue and gives full alpha, while the
 * writer also emits alpha.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public static class DEColorExtensions
    {
        public static Color HexToColor(this string hex)
        {
            if (hex.StartsWith("#"))
                hex = hex.Substring(1);

            // Expects at least six hex digits after an optional leading '#'; any further
            // characters, such as an alpha pair, are ignored.
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);

            return new Color32(r, g, b, 255);
        }

        public static string ColorToHex(this Color color)
        {
            var color32 = (Color32)color;
            // Writes #RRGGBBAA, so opaque red gives #FF0000FF.
            return $"#{color32.r:X2}{color32.g:X2}{color32.b:X2}{color32.a:X2}";
        }

        public static bool AreColorClose(Color color1, Color color2, float tolerance)
        {
            // Euclidean distance over r, g and b in the 0..1 range: (1,0,0) against (0.9,0,0) is
            // 0.1, which counts as close for a tolerance of 0.1.
            return Mathf.Sqrt(
                Mathf.Pow(color1.r - color2.r, 2) +
                Mathf.Pow(color1.g - color2.g, 2) +
                Mathf.Pow(color1.b - color2.b, 2)
                ) <= tolerance;
        }
        public static bool AreColorCloseManhattan(this Color color1, Color color2, float tolerance)
        {
            // Sums the absolute channel differences: (1,0,0) against (0.9,0.1,0) gives 0.2 here,
            // versus about 0.141 with the Euclidean check.
            return Mathf.Abs(color1.r - color2.r) + Mathf.Abs(color1.g - color2.g) + Mathf.Abs(color1.b - color2.b) <= tolerance;
        }
        public static bool AreColorClose(this IEnumerable<Color> validColors, Color selectedColor, float tolerance)
        {
            // Returns true at the first valid color within tolerance, and false for an empty
            // sequence.
            foreach (var color in validColors)
            {
                if (Mathf.Sqrt(
                Mathf.Pow(color.r - selectedColor.r, 2) +
                Mathf.Pow(color.g - selectedColor.g, 2) +
                Mathf.Pow(color.b - selectedColor.b, 2)) <= tolerance)
                {
                    return true;
                }
            }

            return false;
        }

        public static Color GetPixelColorAtPoint(this Image image, RectTransform rectTransform,
            Vector2 mousePosition)
        {
            // Convert the mouse position to local pixel coordinates in the UI image's rect transform
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mousePosition, Camera.main,
                out var localPoint);

            // Convert local pixel coordinates to normalized coordinates in the sprite texture
            var normalizedPoint = new Vector2(
                Mathf.InverseLerp(0, rectTransform.rect.width, localPoint.x),
                Mathf.InverseLerp(0, rectTransform.rect.height, localPoint.y)
            );


            // Scales the normalized point by rect size times pixelsPerUnit to get texel indices;
            // InverseLerp clamps to 0..1, so points outside the rect map to an edge.
            var texturePoint = new Vector2(
                normalizedPoint.x * rectTransform.rect.width * image.sprite.pixelsPerUnit,
                normalizedPoint.y * rectTransform.rect.height * image.sprite.pixelsPerUnit
            );
            return image.sprite.texture.GetPixel((int)texturePoint.x, (int)texturePoint.y);
        }
        public static Dictionary<Color32, int> CountPixelsByColor(Texture2D texture)
        {
            var colorCounts = new Dictionary<Color32, int>();

            var pixels = texture.GetPixels32();

            foreach (var pixel in pixels)
            {
                // Keys are exact Color32 values, so colors that differ in any channel, alpha
                // included, are counted separately.
                if (colorCounts.ContainsKey(pixel))
                    colorCounts[pixel]++;
                else
                    colorCounts[pixel] = 1;
            }

            return colorCounts;
        }
    }
}
