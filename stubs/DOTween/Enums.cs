// Stand-in for DOTween (DG.Tweening enums and delegates): the public names the game uses.
namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
        INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }
    public enum PathType { Linear, CatmullRom, CubicBezier }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    public enum AutoPlay { None, AutoPlaySequences, AutoPlayTweeners, All }
    public enum TweenType { Tweener, Sequence, Callback }
    public enum ShakeRandomnessMode { Full, Harmonic }

    [System.Flags]
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum SpecialStartupMode { None, SetLookAt, SetShake, SetPunch, SetCameraShakePosition }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { void Reset(); }
    public struct NoOptions : IPlugOptions { public void Reset() { } }
    public struct FloatOptions : IPlugOptions { public bool snapping; public void Reset() { snapping = false; } }
    public struct VectorOptions : IPlugOptions { public AxisConstraint axisConstraint; public bool snapping; public void Reset() { axisConstraint = AxisConstraint.None; snapping = false; } }
    public struct ColorOptions : IPlugOptions { public bool alphaOnly; public void Reset() { alphaOnly = false; } }
    /// <summary>
    /// DOTween's StringOptions also keeps the custom scramble characters; this stub keeps only the
    /// rich-text flag and the mode.
    /// </summary>
    public struct StringOptions : IPlugOptions { public bool richTextEnabled; public ScrambleMode scrambleMode; public void Reset() { richTextEnabled = false; scrambleMode = ScrambleMode.None; } }
    public struct QuaternionOptions : IPlugOptions { public RotateMode rotateMode; public void Reset() { rotateMode = RotateMode.Fast; } }
    /// <summary>
    /// DOTween's PathOptions also carries orientation and look-ahead settings; this stub keeps only
    /// the mode.
    /// </summary>
    public struct PathOptions : IPlugOptions { public PathMode mode; public void Reset() { mode = PathMode.Ignore; } }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>Path data (path tweens are not supported by this stand-in).</summary>
    public class Path
    {
        public PathType type;
        public UnityEngine.Vector3[] wps = new UnityEngine.Vector3[0];
    }
}
