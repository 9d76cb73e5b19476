// Stand-in for UnityEngine's global settings and info (RenderSettings, LightmapSettings, QualitySettings, SystemInfo, Profiler, GUIUtility, Gizmos): plain state read from this process.
using System;

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Cubemap customReflectionTexture { get; set; }
        public static Rendering.DefaultReflectionMode defaultReflectionMode { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D shadowMask { get; set; }
    }

    public sealed class LightProbes : Object { }

    public static class QualitySettings
    {
        /// <summary>
        /// The level is fixed at 2 with no way to change it, whereas Unity takes it from the
        /// project settings and QualitySettings.SetQualityLevel changes it.
        /// </summary>
        static int level = 2;
        public static string[] names { get; } = { "Performant", "Balanced", "High Fidelity" };
        public static int GetQualityLevel() => level;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    /// <summary>The clipboard, kept in this process.</summary>
    public static class GUIUtility
    {
        static GUIUtility() => EngineLoop.Resetting += () => systemCopyBuffer = "";
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>Gizmos draw nothing; the colour and matrix are kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
    }
}
