// Stand-in for UnityEngine.Rendering's pipeline hooks (RenderPipelineManager, ScriptableRenderContext, AsyncGPUReadback, DefaultReflectionMode): no picture; each frame "renders" every enabled camera by raising beginCameraRendering.
using System;

namespace UnityEngine.Rendering
{
    public enum DefaultReflectionMode { Skybox, Custom }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        private static Action<ScriptableRenderContext, Camera> beginHandlers;
        private static bool hooked;

        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering
        {
            add
            {
                if (!hooked) { EngineLoop.PostLateUpdate += RenderFrame; hooked = true; }
                beginHandlers += value;
            }
            remove => beginHandlers -= value;
        }

        private static void RenderFrame()
        {
            if (beginHandlers == null) return;
            foreach (var camera in Object.FindObjectsOfType<Camera>())
                if (camera.isActiveAndEnabled) beginHandlers?.Invoke(default, camera);
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool done { get; internal set; }
        public bool hasError { get; internal set; }
    }

    public static class AsyncGPUReadback
    {
        /// <summary>There is no GPU: the read-back is complete at once and the callback runs now.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var request = new AsyncGPUReadbackRequest { done = true, hasError = src == null };
            callback?.Invoke(request);
            return request;
        }
    }
}
