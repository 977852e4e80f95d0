// Stand-in for UnityEngine's Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimatorOverrideController and AnimationClip (Unity animation, not available here): parameters and curves kept, nothing animates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
    }

    public partial struct AnimatorStateInfo
    {
        internal int hash;
        internal float time;
        public int shortNameHash => hash;
        /// <summary>
        /// Time stays at whatever Play gave, and length and loop are fixed at 0 and false. In
        /// Unity, normalized time advances while the state plays.
        /// </summary>
        public float normalizedTime => time;
        public float length => 0f;
        public bool loop => false;
    }

    public partial class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Always empty in this stub. Unity lists every clip the controller uses.
        /// </summary>
        public virtual AnimationClip[] animationClips => new AnimationClip[0];
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { m_Controller = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out AnimationClip clip) ? clip : null;
            set { if (value == null) overrides.Remove(name); else overrides[name] = value; }
        }
        public AnimationClip this[AnimationClip clip]
        {
            get => this[clip.name];
            set => this[clip.name] = value;
        }
        public override AnimationClip[] animationClips => overrides.Values.ToArray();
    }

    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, (AnimatorControllerParameterType type, float value)> values = new Dictionary<int, (AnimatorControllerParameterType, float)>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        [SerializeField] RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public float speed { get; set; } = 1f;

        // The CRC-32 of the name, as Unity's hashes are.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            int hash = (int)~crc;
            lock (names) names[hash] = name;
            return hash;
        }

        float Get(int id, AnimatorControllerParameterType type) => values.TryGetValue(id, out var v) ? v.value : 0f;
        /// <summary>
        /// Any id is stored as a new parameter of the given type. In Unity the controller defines
        /// the parameters, and setting an unknown one only logs a warning.
        /// </summary>
        void Set(int id, AnimatorControllerParameterType type, float value) => values[id] = (type, value);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get(id, AnimatorControllerParameterType.Bool) != 0f;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get(id, AnimatorControllerParameterType.Float);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => (int)Get(id, AnimatorControllerParameterType.Int);
        // Nothing consumes a trigger, so it stays set until it is reset.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 1f);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, 0f);

        /// <summary>
        /// Only parameters that have been set are listed. Unity lists the controller's parameters
        /// with their declared types.
        /// </summary>
        public AnimatorControllerParameter[] parameters => values.Select(p => new AnimatorControllerParameter
        {
            name = names.TryGetValue(p.Key, out string n) ? n : "",
            type = p.Value.type
        }).ToArray();

        // A state entered by Play is reported by its hash; otherwise a layer is in a default state.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
        /// <summary>
        /// The state is reported at once, and layer -1 is stored as layer 0. Unity switches state
        /// at the next update, and with -1 plays the first state of that name on any layer.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => states[Math.Max(layer, 0)] = new AnimatorStateInfo { hash = stateNameHash, time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
    }

    public partial class AnimationClip : Object
    {
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> curves = new List<(string, Type, string, AnimationCurve)>();

        public float frameRate { get; set; } = 60f;
        public bool empty => curves.Count == 0;
        public float length => curves.Count == 0 ? 0f : curves.Max(c => c.curve.length > 0 ? c.curve[c.curve.length - 1].time : 0f);

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) curves.Add((relativePath, type, propertyName, curve));
        }

        // Flips the sign of rotation keys where needed so that each key is on the short path from the one before.
        public void EnsureQuaternionContinuity()
        {
            foreach (var group in curves.Where(c => c.property.StartsWith("localRotation.")).GroupBy(c => (c.path, c.type)))
            {
                AnimationCurve[] q = new[] { "x", "y", "z", "w" }.Select(e => group.FirstOrDefault(c => c.property == "localRotation." + e).curve).ToArray();
                if (q.Any(c => c == null) || q.Any(c => c.length != q[0].length)) continue;
                Keyframe[][] keys = q.Select(c => c.keys).ToArray();
                for (int i = 1; i < keys[0].Length; i++)
                {
                    float dot = 0f;
                    for (int e = 0; e < 4; e++) dot += keys[e][i - 1].value * keys[e][i].value;
                    if (dot >= 0f) continue;
                    for (int e = 0; e < 4; e++)
                    {
                        Keyframe k = keys[e][i];
                        k.value = -k.value; k.inTangent = -k.inTangent; k.outTangent = -k.outTangent;
                        keys[e][i] = k;
                    }
                }
                for (int e = 0; e < 4; e++) q[e].keys = keys[e];
            }
        }
    }
}
