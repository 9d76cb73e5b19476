/*
 * Collider shapes for images; FullImage is zero and thus the default.
 */
namespace Models
{
    public enum DEImageColliderType
    {
        FullImage = 0,
        Box = 1,
        None = 2
    }
}
