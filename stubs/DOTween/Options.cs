// Stand-in for DOTween: plugin option structs (DG.Tweening.Plugins.Options).
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }

    public enum AxisConstraint
    {
        None = 0, X = 2, Y = 4, Z = 8, W = 16
    }

    public partial struct NoOptions : IPlugOptions
    {
    }

    public partial struct FloatOptions : IPlugOptions
    {
        public bool snapping;
    }

    public partial struct VectorOptions : IPlugOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }

    public partial struct ColorOptions : IPlugOptions
    {
        public bool alphaOnly;
    }

    public partial struct QuaternionOptions : IPlugOptions
    {
        public RotateMode rotateMode;
        public AxisConstraint axisConstraint;
    }
}
