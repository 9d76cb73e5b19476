/*
 * Holds the data needed to redraw one sketch step: the start and end points, the tool, the
 * selected color, an array of pixel colors and a separate broken-circuits color. Either
 * SetColorSnapshot overload fills every field except brokenCircuitsColor, which is set on its own
 * through SetBrokenCircuitsColor.
 */
using UnityEngine;
namespace Program.Sketchy
{
    /// <summary>
    /// Data structure that represents the primitive's data necessary to reconstruct a sketch.
    /// </summary>
    public class DESketchySnapshot
    {
        public Vector2Int initialPoint;
        public Vector2Int finalPoint;
        public DESketchyTool sketchyTool;
        public Color selectedColor;
        /// <summary>
        /// Stores the reference to the array the caller passed, so later changes to that array show
        /// up in the snapshot.
        /// </summary>
        public Color32[] colors;
        public Color32 brokenCircuitsColor;
        
        public void SetColorSnapshot(Vector2Int initialPoint, 
            Vector2Int finalPoint, 
            Color32[] colors, 
            DESketchyTool tool, 
            Color selectedColor)
        {
            this.colors = colors;
            this.initialPoint = initialPoint;
            this.finalPoint = finalPoint;
            sketchyTool = tool;
            this.selectedColor = selectedColor;
        }

        public void SetBrokenCircuitsColor(Color32 brokenCircuitsColor)
        {
            this.brokenCircuitsColor = brokenCircuitsColor;
        }


        public void SetColorSnapshot(Vector2 initialPoint, 
            Vector2 finalPoint, 
            Color32[] colors, 
            DESketchyTool tool, 
            Color selectedColor)
        {
            this.colors = colors;
            // The casts truncate toward zero, so (2.7, -1.5) becomes (2, -1).
            this.initialPoint = new Vector2Int((int)initialPoint.x, (int)initialPoint.y);
            this.finalPoint = new Vector2Int((int)finalPoint.x, (int)finalPoint.y);
            sketchyTool = tool;
            this.selectedColor = selectedColor;
        }
    }
}
