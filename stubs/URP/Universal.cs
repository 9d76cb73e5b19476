// Stand-in for URP (UnityEngine.Rendering.Universal): camera anti-aliasing settings and the LensDistortion/FilmGrain volume components, as plain state.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public enum AntialiasingQuality { Low, Medium, High }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public AntialiasingQuality antialiasingQuality { get; set; } = AntialiasingQuality.High;
    }

    public sealed class LensDistortion : VolumeComponent { }

    public sealed class FilmGrain : VolumeComponent { }
}
