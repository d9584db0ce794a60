// Stand-in for the Unity engine (UnityEngine.Animator and kin): keeps the parameters it is given and the state it
// was told to play; the state's normalized time runs with game time over the state's clip length
// (1 second when the controller names no clip for it). Nothing is animated; a clip's events are sent, as
// messages to the animator's object, when the played state's time passes them (after Update, as the engine does).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        internal float m_SpeedMultiplier;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int nameHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return m_SpeedMultiplier; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_Name || h == m_FullPath;
        }

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;
        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, string> m_ParameterNames = new Dictionary<int, string>();

        RuntimeAnimatorController m_Controller;
        int m_StateHash;
        int m_FullPathHash;
        bool m_HasState;
        float m_NormalizedAtSync;   // normalized time at the last sync
        float m_ClockAtSync;        // clock reading at the last sync
        float m_Speed = 1f;
        float m_ManualClock;        // time advanced through Update(deltaTime)

        static readonly List<Animator> s_WithEvents = new List<Animator>();
        float m_EventsAt;           // normalized time up to which the state's events were sent

        public Animator()
        {
            updateMode = AnimatorUpdateMode.Normal;
            cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        /// <summary>Sends the events of each playing state's clip that its time passed since the last call.</summary>
        internal static void SendClipEvents()
        {
            foreach (var a in s_WithEvents.ToArray())
            {
                if (a == null) { s_WithEvents.Remove(a); continue; }
                // A disabled animator stepped by hand (Update) sends its events too.
                if (!a.m_HasState || !a.gameObject.activeInHierarchy) continue;
                var clip = a.m_Controller == null ? null : a.m_Controller.ClipOf(a.m_StateHash);
                if (clip == null || clip.events.Length == 0) continue;
                float from = a.m_EventsAt, to = a.CurrentNormalizedTime;
                bool loop = clip.isLooping;
                if (!loop) to = Math.Min(to, 1f);
                a.m_EventsAt = to;
                foreach (var e in clip.events)
                {
                    float at = e.time / a.StateLength;
                    for (float k = loop ? (float)Math.Floor(from) : 0f; k + at <= to; k++)
                        if (k + at > from && e.functionName != null && a != null)
                            a.gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_HasState = false;
                m_StateHash = 0;
                m_FullPathHash = 0;
                m_Triggers.Clear();
            }
        }

        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        /// <summary>
        /// Never read: clip events are sent whatever this holds, while in Unity setting it to false
        /// stops the animator from firing animation events.
        /// </summary>
        public bool fireEvents { get; set; }
        public bool logWarnings { get; set; }
        public bool isInitialized { get { return m_Controller != null; } }
        public bool hasBoundPlayables { get { return m_Controller != null; } }
        /// <summary>
        /// Always one layer here, named "Base Layer" with weight 1, whatever the controller holds;
        /// Unity reports the controller's own layers.
        /// </summary>
        public int layerCount { get { return 1; } }
        public float playbackTime { get; set; }

        public float speed
        {
            get { return m_Speed; }
            set { Sync(); m_Speed = value; }
        }

        // ---- hashing ----

        static uint[] s_CrcTable;

        /// <summary>A stable 32-bit hash of the name (CRC-32), as the engine gives state and parameter ids.</summary>
        public static int StringToHash(string name)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        // ---- clock ----

        float Clock
        {
            get
            {
                float t = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
                return t + m_ManualClock;
            }
        }

        float StateLength
        {
            get
            {
                float len = m_Controller == null ? 0f : m_Controller.LengthOf(m_StateHash);
                return len > 0f ? len : 1f;
            }
        }

        float CurrentNormalizedTime
        {
            get
            {
                if (!m_HasState) return 0f;
                return m_NormalizedAtSync + (Clock - m_ClockAtSync) * m_Speed / StateLength;
            }
        }

        void Sync()
        {
            m_NormalizedAtSync = CurrentNormalizedTime;
            m_ClockAtSync = Clock;
        }

        /// <summary>Advances this animator's time by deltaTime (as a manual update does).</summary>
        public void Update(float deltaTime)
        {
            if (deltaTime > 0f) m_ManualClock += deltaTime;
        }

        public void Rebind() { m_HasState = false; m_Triggers.Clear(); }
        /// <summary>
        /// Both are empty in this stub; in Unity they switch the animator into and out of the
        /// recorder's playback mode.
        /// </summary>
        public void StopPlayback() { }
        public void StartPlayback() { }

        // ---- states ----

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            string shortName = stateName ?? "";
            int dot = shortName.LastIndexOf('.');
            if (dot >= 0) shortName = shortName.Substring(dot + 1);
            int fullPath = StringToHash(dot >= 0 ? stateName : "Base Layer." + stateName);
            PlayHash(StringToHash(shortName), fullPath, normalizedTime);
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            PlayHash(stateNameHash, stateNameHash, normalizedTime);
        }

        void PlayHash(int shortHash, int fullPath, float normalizedTime)
        {
            bool same = m_HasState && m_StateHash == shortHash;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                // Without a time, playing the current state keeps going; another state starts from 0.
                if (same) return;
                normalizedTime = 0f;
            }
            m_StateHash = shortHash;
            m_FullPathHash = fullPath;
            m_HasState = true;
            m_NormalizedAtSync = normalizedTime;
            m_ClockAtSync = Clock;
            // An event at the state's start time is sent too.
            m_EventsAt = normalizedTime - 1e-5f;
            if (!s_WithEvents.Contains(this)) s_WithEvents.Add(this);
        }

        public void PlayInFixedTime(string stateName) { Play(stateName); }
        /// <summary>
        /// The seconds are turned into normalized time with the length of the state playing before
        /// the call, not the named one; Unity starts the named state that many seconds in.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) { Play(stateName, layer, fixedTime / Math.Max(0.0001f, StateLength)); }
        public void PlayInFixedTime(int stateNameHash) { Play(stateNameHash); }
        public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime) { Play(stateNameHash, layer, fixedTime / Math.Max(0.0001f, StateLength)); }

        /// <summary>
        /// Every cross-fade switches at once with no blend, so IsInTransition is always false and
        /// the next state info is always empty; Unity blends over the given duration and reports
        /// the transition meanwhile.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) { Play(stateHashName, -1, 0f); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) { Play(stateHashName, layer, 0f); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration) { Play(stateHashName, -1, 0f); }

        /// <summary>True when the controller lists the state.</summary>
        public bool HasState(int layerIndex, int stateID)
        {
            if (m_Controller == null) return false;
            return m_Controller.HasState(stateID);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var info = new AnimatorStateInfo();
            if (!m_HasState) return info;
            info.m_Name = m_StateHash;
            info.m_FullPath = m_FullPathHash;
            info.m_NormalizedTime = CurrentNormalizedTime;
            info.m_Length = StateLength;
            info.m_Speed = 1f;
            info.m_SpeedMultiplier = 1f;
            info.m_Loop = m_Controller != null && m_Controller.IsLooping(m_StateHash);
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = m_Controller == null ? null : m_Controller.ClipOf(m_StateHash);
            if (!m_HasState || clip == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
        }

        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return GetCurrentAnimatorClipInfo(layerIndex).Length; }

        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : null; }
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        /// <summary>
        /// SetLayerWeight ignores its value, so this never changes; Unity stores the weight set for
        /// each layer.
        /// </summary>
        public float GetLayerWeight(int layerIndex) { return layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { }

        // ---- parameters ----

        int Id(string name)
        {
            int id = StringToHash(name);
            m_ParameterNames[id] = name;
            return id;
        }

        public void SetFloat(string name, float value) { m_Floats[Id(name)] = value; }
        /// <summary>
        /// The damping arguments are ignored and the value is set at once; Unity moves the
        /// parameter toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetInteger(string name, int value) { m_Ints[Id(name)] = value; }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

        public void SetBool(string name, bool value) { m_Bools[Id(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        /// <summary>A trigger stays set until reset (no state machine consumes it here).</summary>
        public void SetTrigger(string name) { m_Triggers.Add(Id(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { m_Triggers.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }
        /// <summary>Whether a trigger is currently set (no such call in the engine; for tests and the host).</summary>
        public bool IsTriggerSet(int id) { return m_Triggers.Contains(id); }

        /// <summary>
        /// Always false here; Unity returns true when an animation curve drives the parameter.
        /// </summary>
        public bool IsParameterControlledByCurve(string name) { return false; }
        public bool IsParameterControlledByCurve(int id) { return false; }

        /// <summary>
        /// Counts only names seen by the string setters, so a parameter set only by id is not
        /// listed; Unity lists the controller's declared parameters and their real defaults, not
        /// the last values set.
        /// </summary>
        public int parameterCount { get { return m_ParameterNames.Count; } }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var pair in m_ParameterNames)
                {
                    var p = new AnimatorControllerParameter { name = pair.Value };
                    if (m_Floats.ContainsKey(pair.Key)) { p.type = AnimatorControllerParameterType.Float; p.defaultFloat = m_Floats[pair.Key]; }
                    else if (m_Ints.ContainsKey(pair.Key)) { p.type = AnimatorControllerParameterType.Int; p.defaultInt = m_Ints[pair.Key]; }
                    else if (m_Bools.ContainsKey(pair.Key)) { p.type = AnimatorControllerParameterType.Bool; p.defaultBool = m_Bools[pair.Key]; }
                    else p.type = AnimatorControllerParameterType.Trigger;
                    list.Add(p);
                }
                return list.ToArray();
            }
        }
    }

    /// <summary>Stand-in for the engine's animation clip asset: a name, a length, whether it loops, its events.</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; }
        public bool isLooping { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        AnimationEvent[] m_Events = new AnimationEvent[0];
        public AnimationEvent[] events
        {
            get { return (AnimationEvent[])m_Events.Clone(); }
            set { m_Events = value == null ? new AnimationEvent[0] : (AnimationEvent[])value.Clone(); }
        }
        public void AddEvent(AnimationEvent evt) { var l = new List<AnimationEvent>(m_Events); l.Add(evt); m_Events = l.ToArray(); }

        public AnimationClip() { frameRate = 60f; length = 1f; }
    }

    /// <summary>Stand-in for the engine's animation event: the message a clip sends at a time (seconds).</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
    }

    /// <summary>Stand-in for the engine's animator controller asset: the clips of its states (a state is named
    /// like its clip). A controller that names no clips is taken to have every state asked for.</summary>
    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] m_Clips = new AnimationClip[0];

        public RuntimeAnimatorController() { }

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])m_Clips.Clone(); }
            set { m_Clips = value == null ? new AnimationClip[0] : (AnimationClip[])value.Clone(); }
        }

        internal AnimationClip ClipOf(int stateHash)
        {
            foreach (var c in m_Clips)
                if (c != null && (Animator.StringToHash(c.name) == stateHash || Animator.StringToHash("Base Layer." + c.name) == stateHash)) return c;
            return null;
        }

        internal float LengthOf(int stateHash) { var c = ClipOf(stateHash); return c == null ? 0f : c.length; }
        internal bool IsLooping(int stateHash) { var c = ClipOf(stateHash); return c != null && c.isLooping; }
        // A controller lists the states it has: one naming none has none (the game probes "Melee" + i until one is missing).
        internal bool HasState(int stateHash) { return ClipOf(stateHash) != null; }
    }
}
