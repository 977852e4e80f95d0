// Stand-in for Unity's UnityEngine.Rendering namespace (Unity engine, not available here): command buffers record nothing, GPU readback finishes at once with the texture's pixels, and the enums the scripts name.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }

    public enum CameraEvent { AfterForwardAlpha = 17 }
    public enum BuiltinRenderTextureType { CameraTarget = 2 }

    // Names a render target: a built-in one or a shader property id.
    public partial struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { }
        public RenderTargetIdentifier(int nameID) { }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
    }

    // Records nothing: a camera that runs it draws nothing.
    public partial class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";

        public void Clear() { }
        public void Dispose() { }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
        public void ReleaseTemporaryRT(int nameID) { }

        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void EnableShaderKeyword(string keyword) { }
        public void DisableShaderKeyword(string keyword) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
    }

    // A readback that is done at once and carries the pixels the texture had when it was asked for.
    public partial struct AsyncGPUReadbackRequest
    {
        internal bool requested;
        internal Color32[] data;
        public bool done => true;
        public bool hasError => !requested;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => data is T[] items ? new NativeArray<T>(items) : default;
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var request = new AsyncGPUReadbackRequest { requested = true, data = Array.ConvertAll(src.Pixels ?? new Color[0], c => (Color32)c) };
            callback?.Invoke(request);
            return request;
        }
    }
}
