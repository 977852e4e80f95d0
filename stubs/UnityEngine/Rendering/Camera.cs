// Stand-in for UnityEngine.Camera, Light, ReflectionProbe, Projector and LightProbeProxyVolume (Unity engine, not available here): they keep their settings and draw nothing; a camera's render (each frame for the enabled cameras, StandIn.Engine) raises onPreCull/onPostRender and sends OnWillRenderObject to the renderers in its view.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull, onPostRender;

        static Camera()
        {
            StandIn.Engine.Resetting += () => onPreCull = onPostRender = null;
        }

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();

        [SerializeField] float m_FieldOfView = 60f, m_NearClip = 0.3f, m_FarClip = 1000f, m_OrthographicSize = 5f, m_Depth, m_Aspect = -1f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClip; set => m_NearClip = value; }
        public float farClipPlane { get => m_FarClip; set => m_FarClip = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int pixelWidth => m_TargetTexture ? m_TargetTexture.width : (int)(Screen.width * m_Rect.width);
        public int pixelHeight => m_TargetTexture ? m_TargetTexture.height : (int)(Screen.height * m_Rect.height);

        // A render draws nothing: it raises the callbacks and sends OnWillRenderObject to the renderers in view.
        public void Render() => RenderView();
        internal List<Renderer> RenderView()
        {
            Invoke(onPreCull);
            var inView = FindObjectsOfType<Renderer>().Where(r => r.enabled && InView(r.bounds)).ToList();
            foreach (Renderer r in inView)
                foreach (MonoBehaviour mb in r.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) StandIn.Messages.Send(mb, "OnWillRenderObject", null);
            Invoke(onPostRender);
            return inView;
        }
        void Invoke(CameraCallback callback)
        {
            try { callback?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // The view (a pyramid, or a box when orthographic, between the clip planes) against a world box,
        // plane by plane: the box is out when its corner farthest inside a plane is outside it.
        bool InView(Bounds bounds)
        {
            Bounds view = Renderer.ToWorld(bounds, Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse);
            Vector3 min = view.min, max = view.max;
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * max.z;
            float halfWidth = halfHeight * aspect;
            return max.z >= nearClipPlane && min.z <= farClipPlane
                && max.x >= -halfWidth && min.x <= halfWidth && max.y >= -halfHeight && min.y <= halfHeight;
        }

        // The ray from the camera through a point of its picture, in pixels (as ScreenPointToRay).
        internal (Vector3 origin, Vector3 direction) PixelRay(Vector2 pixel)
        {
            float x = pixel.x / pixelWidth * 2f - 1f, y = pixel.y / pixelHeight * 2f - 1f;
            if (orthographic)
                return (transform.TransformPoint(new Vector3(x * orthographicSize * aspect, y * orthographicSize, 0f)), transform.forward);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return (transform.position, transform.rotation * new Vector3(x * tan * aspect, y * tan, 1f).normalized);
        }

        /// <summary>
        /// In Unity the buffer is attached and runs at that camera event; here both calls ignore
        /// it, so its commands never run.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
    }

    public enum LightType { Point = 2 }
    public enum LightShadows { None, Soft = 2 }

    public partial class Light : Behaviour
    {
        [SerializeField] LightType m_Type = LightType.Point;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] float m_Intensity = 1f, m_Range = 10f, m_BounceIntensity = 1f;
        [SerializeField] LightShadows m_Shadows;
        [SerializeField] LightShadowResolution m_ShadowResolution = LightShadowResolution.FromQualitySettings;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float bounceIntensity { get => m_BounceIntensity; set => m_BounceIntensity = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public LightShadowResolution shadowResolution { get => m_ShadowResolution; set => m_ShadowResolution = value; }
    }

    public partial class ReflectionProbe : Behaviour
    {
        static int renderId;

        [SerializeField] ReflectionProbeRefreshMode m_RefreshMode = ReflectionProbeRefreshMode.OnAwake;
        [SerializeField] ReflectionProbeTimeSlicingMode m_TimeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
        [SerializeField] int m_Resolution = 128;

        public ReflectionProbeRefreshMode refreshMode { get => m_RefreshMode; set => m_RefreshMode = value; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get => m_TimeSlicingMode; set => m_TimeSlicingMode = value; }
        public int resolution { get => m_Resolution; set => m_Resolution = value; }

        // Nothing is captured; the render is finished at once.
        public int RenderProbe() => RenderProbe(null);
        /// <summary>
        /// The target texture is ignored, where Unity writes the capture into it.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) => ++renderId;
    }

    public partial class Projector : Behaviour
    {
        [SerializeField] Material m_Material;

        public Material material { get => m_Material; set => m_Material = value; }
    }

    public partial class LightProbeProxyVolume : Behaviour
    {
        /// <summary>
        /// Empty here, where Unity refreshes the volume's probe data.
        /// </summary>
        public void Update() { }
    }
}
