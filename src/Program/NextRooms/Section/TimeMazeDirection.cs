/*
 * Maze directions numbered 0–3 counterclockwise from North: West, South, East.
 */
namespace Program.NextRooms.Section
{
    public enum TimeMazeDirection
    {
        North = 0,
        West = 1,
        South = 2,
        East = 3
    }
}
