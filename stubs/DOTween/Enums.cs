// Stand-in for DOTween: enums, callbacks and getter/setter delegates.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc,
        InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType
    {
        Restart, Yoyo, Incremental
    }

    public enum UpdateType
    {
        Normal, Late, Fixed, Manual
    }

    public enum AutoPlay
    {
        None, AutoPlaySequences, AutoPlayTweeners, All
    }

    public enum LogBehaviour
    {
        Default, Verbose, ErrorsOnly
    }

    public enum RotateMode
    {
        Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd
    }

    public enum ShakeRandomnessMode
    {
        Full, Harmonic
    }

    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
