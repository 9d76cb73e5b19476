/*
 * Names how a website's background is drawn: a tiled sprite or a solid colour.
 */
namespace Program.WebSurfer
{
    public enum WebsiteBackgroundType
    {
        TiledSprite,
        SolidColor,
    }
}
