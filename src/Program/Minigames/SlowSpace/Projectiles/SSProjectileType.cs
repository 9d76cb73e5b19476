/// <summary>
/// Description        : ENUM representing the different types of enemy projectiles in the game.
/// </summary>

namespace Program.Minigames.SlowSpace.Projectiles
{
    /// <summary>
    /// Values 0 to 6 are explicit; UnlockableProjectileType and WormHoleWaveMetadata store them.
    /// </summary>
    public enum SSProjectileType
    {
        Straight = 0,
        Line = 1,
        Sine = 2,
        Expansion = 3,
        Geometry = 4,
        Charging = 5,
        Tracking = 6
    }
}
