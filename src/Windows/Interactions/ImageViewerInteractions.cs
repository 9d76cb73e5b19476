/*
 * Empty base class extended by game-specific interaction sets, such as
 * HalibutImageViewerInteractions.
 */
namespace Windows.Interactions
{
    public class ImageViewerInteractions
    {
    }
}
