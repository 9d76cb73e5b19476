/*
 * Read-only shake settings for an image: whether shaking switches to alternate images, the visible
 * and hidden alternate lists, and the color-lens channel for the hidden list. Properties are
 * get-only, though the lists they return can still be changed.
 */
using System.Collections.Generic;
using Program;

namespace Models {
    public class DEImageShakeConfig {
        public DEImageShakeConfig(
            bool shakeToAltImage, 
            List<string> shakeAlternativeImages, 
            List<string> shakeHiddenAltImages, 
            ColorLensFilter shakeHiddenChannel) {
            ShakeToAltImage = shakeToAltImage;
            ShakeAlternativeImages = shakeAlternativeImages;
            ShakeHiddenAltImages = shakeHiddenAltImages;
            ShakeHiddenChannel = shakeHiddenChannel;
        }

        public bool ShakeToAltImage { get; }
        public List<string> ShakeAlternativeImages { get; }
        public List<string> ShakeHiddenAltImages { get; }
        public ColorLensFilter ShakeHiddenChannel { get; }
    }
}
