// Stand-in for UnityEngine.Camera, Light, ReflectionProbe, Projector and LightProbeProxyVolume (Unity engine, not available here): they keep their settings and draw nothing; each frame the enabled cameras raise onPreCull/onPreRender/onPostRender.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPreRender, onPostRender;
        static bool hooked;

        static Camera()
        {
            StandIn.Engine.Resetting += () => { onPreCull = onPreRender = onPostRender = null; hooked = false; current = null; };
        }

        public Camera()
        {
            if (hooked) return;
            hooked = true;
            StandIn.Engine.FrameEnded += RenderFrame;
        }

        // After LateUpdate, as Unity renders: each enabled camera raises its callbacks; nothing is drawn.
        static void RenderFrame()
        {
            foreach (Camera cam in allCameras.OrderBy(c => c.depth))
            {
                if (!cam.isActiveAndEnabled) continue;
                current = cam;
                foreach (CameraCallback callback in new[] { onPreCull, onPreRender, onPostRender })
                {
                    try { callback?.Invoke(cam); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                current = null;
            }
        }

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current { get; private set; }
        public static Camera[] allCameras => Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public static int GetAllCameras(Camera[] cameras)
        {
            Camera[] all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        [SerializeField] float m_FieldOfView = 60f, m_NearClip = 0.3f, m_FarClip = 1000f, m_OrthographicSize = 5f, m_Depth, m_Aspect = -1f;
        [SerializeField] bool m_Orthographic, m_AllowHDR = true, m_AllowMSAA = true, m_UseOcclusionCulling = true;
        [SerializeField] int m_CullingMask = -1, m_EventMask = -1;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] StereoTargetEyeMask m_StereoTargetEye = StereoTargetEyeMask.Both;
        [SerializeField] DepthTextureMode m_DepthTextureMode;
        [SerializeField] RenderingPath m_RenderingPath = RenderingPath.UsePlayerSettings;
        [SerializeField] int m_TargetDisplay;
        readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = -1f;
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public int eventMask { get => m_EventMask; set => m_EventMask = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int targetDisplay { get => m_TargetDisplay; set => m_TargetDisplay = value; }
        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public int pixelWidth => m_TargetTexture ? m_TargetTexture.width : (int)(Screen.width * m_Rect.width);
        public int pixelHeight => m_TargetTexture ? m_TargetTexture.height : (int)(Screen.height * m_Rect.height);
        public Rect pixelRect => new Rect(0f, 0f, pixelWidth, pixelHeight);
        public bool allowHDR { get => m_AllowHDR; set => m_AllowHDR = value; }
        public bool allowMSAA { get => m_AllowMSAA; set => m_AllowMSAA = value; }
        public bool useOcclusionCulling { get => m_UseOcclusionCulling; set => m_UseOcclusionCulling = value; }
        public DepthTextureMode depthTextureMode { get => m_DepthTextureMode; set => m_DepthTextureMode = value; }
        public RenderingPath renderingPath { get => m_RenderingPath; set => m_RenderingPath = value; }
        public RenderingPath actualRenderingPath => m_RenderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : m_RenderingPath;
        public StereoTargetEyeMask stereoTargetEye { get => m_StereoTargetEye; set => m_StereoTargetEye = value; }
        public bool stereoEnabled => false;
        public CameraType cameraType { get; set; } = CameraType.Game;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void CopyFrom(Camera other)
        {
            m_FieldOfView = other.m_FieldOfView; m_NearClip = other.m_NearClip; m_FarClip = other.m_FarClip; m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize; m_Depth = other.m_Depth; m_Aspect = other.m_Aspect; m_CullingMask = other.m_CullingMask;
            m_ClearFlags = other.m_ClearFlags; m_BackgroundColor = other.m_BackgroundColor; m_TargetTexture = other.m_TargetTexture; m_Rect = other.m_Rect;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.TryGetValue(evt, out var list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (commandBuffers.TryGetValue(evt, out var list)) list.Remove(buffer); }
        public void RemoveCommandBuffers(CameraEvent evt) => commandBuffers.Remove(evt);
        public void RemoveAllCommandBuffers() => commandBuffers.Clear();
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => commandBuffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
        public int commandBufferCount => commandBuffers.Values.Sum(l => l.Count);
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public partial class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f, m_Range = 10f, m_SpotAngle = 30f, m_BounceIntensity = 1f, m_ShadowStrength = 1f, m_ShadowBias = 0.05f, m_ShadowNormalBias = 0.4f, m_CookieSize = 10f, m_ColorTemperature = 6570f;
        [SerializeField] LightShadows m_Shadows;
        [SerializeField] LightShadowResolution m_ShadowResolution = LightShadowResolution.FromQualitySettings;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] LightRenderMode m_RenderMode;
        [SerializeField] Texture m_Cookie;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public float bounceIntensity { get => m_BounceIntensity; set => m_BounceIntensity = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
        public LightShadowResolution shadowResolution { get => m_ShadowResolution; set => m_ShadowResolution = value; }
        public float shadowBias { get => m_ShadowBias; set => m_ShadowBias = value; }
        public float shadowNormalBias { get => m_ShadowNormalBias; set => m_ShadowNormalBias = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public LightRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Texture cookie { get => m_Cookie; set => m_Cookie = value; }
        public float cookieSize { get => m_CookieSize; set => m_CookieSize = value; }
        public float colorTemperature { get => m_ColorTemperature; set => m_ColorTemperature = value; }
    }

    public partial class ReflectionProbe : Behaviour
    {
        static int renderId;

        [SerializeField] ReflectionProbeMode m_Mode = ReflectionProbeMode.Baked;
        [SerializeField] ReflectionProbeRefreshMode m_RefreshMode = ReflectionProbeRefreshMode.OnAwake;
        [SerializeField] ReflectionProbeTimeSlicingMode m_TimeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        [SerializeField] int m_Resolution = 128, m_Importance = 1, m_CullingMask = -1;
        [SerializeField] Vector3 m_Size = new Vector3(10f, 10f, 10f), m_Center;
        [SerializeField] float m_Intensity = 1f, m_BlendDistance = 1f, m_NearClip = 0.3f, m_FarClip = 1000f;
        [SerializeField] bool m_BoxProjection, m_Hdr = true;
        [SerializeField] Texture m_BakedTexture, m_CustomBakedTexture;
        [SerializeField] RenderTexture m_RealtimeTexture;
        [SerializeField] ReflectionProbeClearFlags m_ClearFlags = ReflectionProbeClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public ReflectionProbeMode mode { get => m_Mode; set => m_Mode = value; }
        public ReflectionProbeRefreshMode refreshMode { get => m_RefreshMode; set => m_RefreshMode = value; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get => m_TimeSlicingMode; set => m_TimeSlicingMode = value; }
        public int resolution { get => m_Resolution; set => m_Resolution = value; }
        public int importance { get => m_Importance; set => m_Importance = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public float blendDistance { get => m_BlendDistance; set => m_BlendDistance = value; }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public bool boxProjection { get => m_BoxProjection; set => m_BoxProjection = value; }
        public bool hdr { get => m_Hdr; set => m_Hdr = value; }
        public ReflectionProbeClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public Texture bakedTexture { get => m_BakedTexture; set => m_BakedTexture = value; }
        public Texture customBakedTexture { get => m_CustomBakedTexture; set => m_CustomBakedTexture = value; }
        public RenderTexture realtimeTexture { get => m_RealtimeTexture; set => m_RealtimeTexture = value; }
        public Texture texture => m_Mode == ReflectionProbeMode.Realtime ? m_RealtimeTexture : m_Mode == ReflectionProbeMode.Custom ? m_CustomBakedTexture : m_BakedTexture;
        public Bounds bounds => new Bounds(transform.position + m_Center, m_Size);

        // Nothing is captured; the render is finished at once.
        public int RenderProbe() => RenderProbe(null);
        public int RenderProbe(RenderTexture targetTexture) => ++renderId;
        public bool IsFinishedRendering(int renderId) => true;
    }

    public partial class Projector : Behaviour
    {
        [SerializeField] Material m_Material;
        [SerializeField] float m_NearClip = 0.1f, m_FarClip = 100f, m_FieldOfView = 60f, m_AspectRatio = 1f, m_OrthographicSize = 10f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] int m_IgnoreLayers;

        public Material material { get => m_Material; set => m_Material = value; }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int ignoreLayers { get => m_IgnoreLayers; set => m_IgnoreLayers = value; }
    }

    public partial class LightProbeProxyVolume : Behaviour
    {
        public enum RefreshMode { Automatic, EveryFrame, ViaScripting }
        public enum BoundingBoxMode { AutomaticLocal, AutomaticWorld, Custom }

        [SerializeField] RefreshMode m_RefreshMode = RefreshMode.Automatic;
        [SerializeField] BoundingBoxMode m_BoundingBoxMode = BoundingBoxMode.AutomaticLocal;
        [SerializeField] Vector3 m_SizeCustom = Vector3.one, m_OriginCustom;

        public static bool isFeatureSupported => true;
        public RefreshMode refreshMode { get => m_RefreshMode; set => m_RefreshMode = value; }
        public BoundingBoxMode boundingBoxMode { get => m_BoundingBoxMode; set => m_BoundingBoxMode = value; }
        public Vector3 sizeCustom { get => m_SizeCustom; set => m_SizeCustom = value; }
        public Vector3 originCustom { get => m_OriginCustom; set => m_OriginCustom = value; }
        public Bounds boundsGlobal => new Bounds(transform.position + m_OriginCustom, m_SizeCustom);
        public void Update() { }
    }
}
