// Stand-in for the Unity engine (UnityEngine.ParticleSystem): keeps its module settings (the module structs
// write straight through to the system, as in the engine) and its play state; simulates and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every module setting lives as a field on the system, and the main, emission,
    /// velocityOverLifetime, shape and textureSheetAnimation properties build a fresh module struct
    /// on each read that holds only a reference to the system. MinMaxCurve and MinMaxGradient pick
    /// a constant, curve or gradient value by their mode. Playback is kept as three flags
    /// (m_Playing, m_Paused, m_Emitting) plus a time and a particle count. Play, Stop, Pause,
    /// Clear, Simulate and IsAlive act on this system alone or, when withChildren is true, on every
    /// ParticleSystem that GetComponentsInChildren returns with inactive ones included.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }

    public sealed class ParticleSystem : Component
    {
        // ---- values ----

        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_CurveMultiplier;
            AnimationCurve m_CurveMin;
            AnimationCurve m_CurveMax;
            float m_ConstantMin;
            float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant; m_CurveMultiplier = 0f; m_CurveMin = null; m_CurveMax = null;
                m_ConstantMin = 0f; m_ConstantMax = constant;
            }
            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants; m_CurveMultiplier = 0f; m_CurveMin = null; m_CurveMax = null;
                m_ConstantMin = min; m_ConstantMax = max;
            }
            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Mode = ParticleSystemCurveMode.Curve; m_CurveMultiplier = multiplier; m_CurveMin = null; m_CurveMax = curve;
                m_ConstantMin = 0f; m_ConstantMax = 0f;
            }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max)
            {
                m_Mode = ParticleSystemCurveMode.TwoCurves; m_CurveMultiplier = multiplier; m_CurveMin = min; m_CurveMax = max;
                m_ConstantMin = 0f; m_ConstantMax = 0f;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float curveMultiplier { get { return m_CurveMultiplier; } set { m_CurveMultiplier = value; } }
            public AnimationCurve curveMax { get { return m_CurveMax; } set { m_CurveMax = value; } }
            public AnimationCurve curveMin { get { return m_CurveMin; } set { m_CurveMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public AnimationCurve curve { get { return m_CurveMax; } set { m_CurveMax = value; } }

            public float Evaluate(float time) { return Evaluate(time, 1f); }
            public float Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemCurveMode.Constant: return m_ConstantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time) * m_CurveMultiplier;
                    default:
                        float a = m_CurveMin == null ? 0f : m_CurveMin.Evaluate(time);
                        float b = m_CurveMax == null ? 0f : m_CurveMax.Evaluate(time);
                        return Mathf.Lerp(a, b, lerpFactor) * m_CurveMultiplier;
                }
            }

            /// <summary>The engine's "multiplier" view: the constant(s) for constant modes, the curve multiplier otherwise.</summary>
            internal float Multiplier
            {
                get { return m_Mode == ParticleSystemCurveMode.Constant || m_Mode == ParticleSystemCurveMode.TwoConstants ? m_ConstantMax : m_CurveMultiplier; }
                set
                {
                    if (m_Mode == ParticleSystemCurveMode.Constant) m_ConstantMax = value;
                    else if (m_Mode == ParticleSystemCurveMode.TwoConstants)
                    {
                        if (m_ConstantMax != 0f) m_ConstantMin *= value / m_ConstantMax;
                        m_ConstantMax = value;
                    }
                    else m_CurveMultiplier = value;
                }
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Gradient m_GradientMin;
            Gradient m_GradientMax;
            Color m_ColorMin;
            Color m_ColorMax;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color; m_GradientMin = null; m_GradientMax = null; m_ColorMin = Color.black; m_ColorMax = color;
            }
            public MinMaxGradient(Color min, Color max)
            {
                m_Mode = ParticleSystemGradientMode.TwoColors; m_GradientMin = null; m_GradientMax = null; m_ColorMin = min; m_ColorMax = max;
            }
            public MinMaxGradient(Gradient gradient)
            {
                m_Mode = ParticleSystemGradientMode.Gradient; m_GradientMin = null; m_GradientMax = gradient; m_ColorMin = Color.black; m_ColorMax = Color.black;
            }
            public MinMaxGradient(Gradient min, Gradient max)
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients; m_GradientMin = min; m_GradientMax = max; m_ColorMin = Color.black; m_ColorMax = Color.black;
            }

            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Gradient gradientMax { get { return m_GradientMax; } set { m_GradientMax = value; } }
            public Gradient gradientMin { get { return m_GradientMin; } set { m_GradientMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Gradient gradient { get { return m_GradientMax; } set { m_GradientMax = value; } }

            public Color Evaluate(float time) { return Evaluate(time, 1f); }
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (m_Mode)
                {
                    case ParticleSystemGradientMode.Color: return m_ColorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor);
                    case ParticleSystemGradientMode.Gradient:
                    case ParticleSystemGradientMode.RandomColor: return m_GradientMax == null ? Color.white : m_GradientMax.Evaluate(time);
                    default:
                        Color a = m_GradientMin == null ? Color.white : m_GradientMin.Evaluate(time);
                        Color b = m_GradientMax == null ? Color.white : m_GradientMax.Evaluate(time);
                        return Color.Lerp(a, b, lerpFactor);
                }
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        // ---- state (kept on the system itself, so a copied system gets its own values) ----

        float m_Duration = 5f;
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        MinMaxCurve m_StartDelay = 0f;
        MinMaxCurve m_StartLifetime = 5f;
        MinMaxCurve m_StartSpeed = 5f;
        MinMaxCurve m_StartSize = 1f;
        MinMaxCurve m_StartRotation = 0f;
        MinMaxGradient m_StartColor = Color.white;
        MinMaxCurve m_GravityModifier = 0f;
        ParticleSystemSimulationSpace m_SimulationSpace;
        ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        float m_SimulationSpeed = 1f;
        int m_MaxParticles = 1000;

        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        MinMaxCurve m_RateOverDistance = 0f;

        bool m_VelocityEnabled;
        MinMaxCurve m_VelX = 0f, m_VelY = 0f, m_VelZ = 0f;
        ParticleSystemSimulationSpace m_VelSpace;

        bool m_ShapeEnabled = true;
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        float m_ShapeRadius = 1f;
        float m_ShapeAngle = 25f;
        float m_ShapeArc = 360f;
        Vector3 m_ShapePosition, m_ShapeRotation, m_ShapeScale = Vector3.one;

        bool m_SheetEnabled;
        int m_SheetTilesX = 1, m_SheetTilesY = 1;
        MinMaxCurve m_FrameOverTime = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        MinMaxCurve m_StartFrame = 0f;
        int m_SheetCycles = 1;

        /// <summary>
        /// Setting main.playOnAwake to false never clears this flag, so the system still reports
        /// playing. In Unity, such a system stays stopped until Play is called.
        /// </summary>
        bool m_Playing = true;   // a system plays from the start when playOnAwake is set
        bool m_Paused;
        bool m_Emitting = true;
        int m_ParticleCount;
        float m_Time;

        // ---- modules ----

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem system) { s = system; }
            public float duration { get { return s.m_Duration; } set { s.m_Duration = value; } }
            public bool loop { get { return s.m_Loop; } set { s.m_Loop = value; } }
            public bool playOnAwake { get { return s.m_PlayOnAwake; } set { s.m_PlayOnAwake = value; } }
            public MinMaxCurve startDelay { get { return s.m_StartDelay; } set { s.m_StartDelay = value; } }
            public float startDelayMultiplier { get { return s.m_StartDelay.Multiplier; } set { s.m_StartDelay.Multiplier = value; } }
            public MinMaxCurve startLifetime { get { return s.m_StartLifetime; } set { s.m_StartLifetime = value; } }
            public float startLifetimeMultiplier { get { return s.m_StartLifetime.Multiplier; } set { s.m_StartLifetime.Multiplier = value; } }
            public MinMaxCurve startSpeed { get { return s.m_StartSpeed; } set { s.m_StartSpeed = value; } }
            public float startSpeedMultiplier { get { return s.m_StartSpeed.Multiplier; } set { s.m_StartSpeed.Multiplier = value; } }
            public MinMaxCurve startSize { get { return s.m_StartSize; } set { s.m_StartSize = value; } }
            public float startSizeMultiplier { get { return s.m_StartSize.Multiplier; } set { s.m_StartSize.Multiplier = value; } }
            public MinMaxCurve startRotation { get { return s.m_StartRotation; } set { s.m_StartRotation = value; } }
            public MinMaxGradient startColor { get { return s.m_StartColor; } set { s.m_StartColor = value; } }
            public MinMaxCurve gravityModifier { get { return s.m_GravityModifier; } set { s.m_GravityModifier = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.m_SimulationSpace; } set { s.m_SimulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return s.m_ScalingMode; } set { s.m_ScalingMode = value; } }
            public float simulationSpeed { get { return s.m_SimulationSpeed; } set { s.m_SimulationSpeed = value; } }
            public int maxParticles { get { return s.m_MaxParticles; } set { s.m_MaxParticles = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_EmissionEnabled; } set { s.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.m_RateOverTime; } set { s.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return s.m_RateOverTime.Multiplier; } set { s.m_RateOverTime.Multiplier = value; } }
            public MinMaxCurve rateOverDistance { get { return s.m_RateOverDistance; } set { s.m_RateOverDistance = value; } }
            public float rateOverDistanceMultiplier { get { return s.m_RateOverDistance.Multiplier; } set { s.m_RateOverDistance.Multiplier = value; } }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal VelocityOverLifetimeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_VelocityEnabled; } set { s.m_VelocityEnabled = value; } }
            public MinMaxCurve x { get { return s.m_VelX; } set { s.m_VelX = value; } }
            public MinMaxCurve y { get { return s.m_VelY; } set { s.m_VelY = value; } }
            public MinMaxCurve z { get { return s.m_VelZ; } set { s.m_VelZ = value; } }
            public float xMultiplier { get { return s.m_VelX.Multiplier; } set { s.m_VelX.Multiplier = value; } }
            public float yMultiplier { get { return s.m_VelY.Multiplier; } set { s.m_VelY.Multiplier = value; } }
            public float zMultiplier { get { return s.m_VelZ.Multiplier; } set { s.m_VelZ.Multiplier = value; } }
            public ParticleSystemSimulationSpace space { get { return s.m_VelSpace; } set { s.m_VelSpace = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_ShapeEnabled; } set { s.m_ShapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return s.m_ShapeType; } set { s.m_ShapeType = value; } }
            public float radius { get { return s.m_ShapeRadius; } set { s.m_ShapeRadius = value; } }
            public float angle { get { return s.m_ShapeAngle; } set { s.m_ShapeAngle = value; } }
            public float arc { get { return s.m_ShapeArc; } set { s.m_ShapeArc = value; } }
            public Vector3 position { get { return s.m_ShapePosition; } set { s.m_ShapePosition = value; } }
            public Vector3 rotation { get { return s.m_ShapeRotation; } set { s.m_ShapeRotation = value; } }
            public Vector3 scale { get { return s.m_ShapeScale; } set { s.m_ShapeScale = value; } }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem system) { s = system; }
            public bool enabled { get { return s.m_SheetEnabled; } set { s.m_SheetEnabled = value; } }
            public int numTilesX { get { return s.m_SheetTilesX; } set { s.m_SheetTilesX = value; } }
            public int numTilesY { get { return s.m_SheetTilesY; } set { s.m_SheetTilesY = value; } }
            public MinMaxCurve frameOverTime { get { return s.m_FrameOverTime; } set { s.m_FrameOverTime = value; } }
            public float frameOverTimeMultiplier { get { return s.m_FrameOverTime.Multiplier; } set { s.m_FrameOverTime.Multiplier = value; } }
            public MinMaxCurve startFrame { get { return s.m_StartFrame; } set { s.m_StartFrame = value; } }
            public int cycleCount { get { return s.m_SheetCycles; } set { s.m_SheetCycles = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }

        // ---- playback ----

        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isEmitting { get { return m_Playing && !m_Paused && m_Emitting; } }
        public int particleCount { get { return m_ParticleCount; } }
        public float time { get { return m_Time; } set { m_Time = value; } }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.m_Playing || ps.m_Paused) { if (!ps.m_Paused) ps.m_Time = 0f; }
                ps.m_Playing = true;
                ps.m_Paused = false;
                ps.m_Emitting = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>
        /// stopBehavior is never read, so StopEmittingAndClear and StopEmitting both end with no
        /// particles and time 0. In Unity, StopEmitting leaves live particles to finish their
        /// lifetime.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Emitting = false;
                // Nothing is simulated, so particles left alive by StopEmitting never die on their own: drop them too.
                ps.m_ParticleCount = 0;
                ps.m_Time = 0f;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) if (ps.m_Playing) ps.m_Paused = true;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) ps.m_ParticleCount = 0;
        }

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Systems(withChildren)) if (ps.m_Playing || ps.m_ParticleCount > 0) return true;
            return false;
        }

        /// <summary>
        /// Only a counter is raised, capped at maxParticles. Nothing lowers it again except Stop
        /// and Clear, whereas particles emitted in Unity die once their lifetime runs out.
        /// </summary>
        public void Emit(int count)
        {
            m_ParticleCount = Math.Min(m_MaxParticles, m_ParticleCount + Math.Max(0, count));
        }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        /// <summary>
        /// Only the time and the paused state change. No particles are emitted or aged, while Unity
        /// advances the simulation by t seconds and may emit particles.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Time = restart ? t : ps.m_Time + t;
                ps.m_Paused = true;
                ps.m_Playing = true;
            }
        }
    }
}
