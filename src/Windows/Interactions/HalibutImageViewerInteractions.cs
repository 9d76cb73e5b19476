using Event;

namespace Windows.Interactions
{
    public class HalibutImageViewerInteractions : ImageViewerInteractions
    {
        public void LightStalagmiteFormation(ImageViewerController imageViewerController, DEImageColliderEvent imageColliderEvent)
        {
            // Once a cave map is opened, the base image processes the 'Torch_On' Collision with the 'Torch_Off' image.
            // This function swaps the images, putting the 'Torch_On' on top when an entry type collision appears,
            // and placing the base Torch off image when the exit event appears.
            // ImageTags are Case Sensitive
            var oldImage = imageViewerController.GetImage();
            // Both images are fetched up front but are only used when the tag pair matches.
            var newImage = imageViewerController.GetAlternateImage();
            if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Enter)
            {
                // Tags are compared exactly and case-sensitively. Any other pairing is ignored,
                // even on Enter.
                if (imageColliderEvent.BottomImageTag == "newRubiconBMP" && imageColliderEvent.TopImageTag == "Torch_On")
                {
                    var torchImage =  newImage.gameObject;
                    // Moving the object to the last sibling draws it over its siblings. Enter
                    // raises the alternate torch image; Exit raises the original again.
                    torchImage.transform.SetAsLastSibling();
                }
                return;
            }

            // Event types other than Enter and Exit fall through with no change.
            if (imageColliderEvent.ImageColliderEventType == DEImageColliderEventType.Exit)
            {
                if (imageColliderEvent.BottomImageTag == "newRubiconBMP" && imageColliderEvent.TopImageTag == "Torch_On")
                {
                    var torchImage = oldImage.gameObject;
                    torchImage.transform.SetAsLastSibling();
                }
                return;
            }
        }
    }
}
