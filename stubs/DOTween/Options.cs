// Stand-in for DOTween: plugin option structs (DG.Tweening.Plugins.Options).
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
        void Reset();
    }

    public enum AxisConstraint
    {
        None = 0, X = 2, Y = 4, Z = 8, W = 16
    }

    public partial struct NoOptions : IPlugOptions
    {
        public void Reset() { }
    }

    public partial struct FloatOptions : IPlugOptions
    {
        public bool snapping;

        public void Reset() { snapping = false; }
    }

    public partial struct VectorOptions : IPlugOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;

        public void Reset() { axisConstraint = AxisConstraint.None; snapping = false; }
    }

    public partial struct ColorOptions : IPlugOptions
    {
        public bool alphaOnly;

        public void Reset() { alphaOnly = false; }
    }

    public partial struct QuaternionOptions : IPlugOptions
    {
        public RotateMode rotateMode;
        public AxisConstraint axisConstraint;

        public void Reset() { rotateMode = RotateMode.Fast; axisConstraint = AxisConstraint.None; }
    }

    public partial struct StringOptions : IPlugOptions
    {
        public bool richTextEnabled;

        public void Reset() { richTextEnabled = false; }
    }

    public partial struct Vector3ArrayOptions : IPlugOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
        public float[] durations;

        public void Reset() { axisConstraint = AxisConstraint.None; snapping = false; durations = null; }
    }
}
