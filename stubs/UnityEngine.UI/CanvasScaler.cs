// Stand-in for UnityEngine.UI: CanvasScaler computing the canvas scale factor like Unity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Sets the Canvas scale factor on enable and on every Update, from a fixed value, the
        /// screen size or the DPI.
        /// </summary>
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public enum Unit
        {
            Centimeters,
            Millimeters,
            Inches,
            Points,
            Picas
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [SerializeField] protected float m_DynamicPixelsPerUnit = 1;
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); Handle(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // Unity also skips non-root canvases and gives world-space canvases a scale from
            // dynamic pixels per unit; this stub does neither.
            if (canvas == null || !isActiveAndEnabled || canvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize:
                    canvas.scaleFactor = m_ScaleFactor;
                    break;
                case ScaleMode.ScaleWithScreenSize:
                    canvas.scaleFactor = ScreenSizeScale(new Vector2(Screen.width, Screen.height));
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    canvas.scaleFactor = PhysicalSizeScale();
                    break;
            }
            // In physical-size mode, Unity multiplies this by the target DPI over the default
            // sprite DPI; this stub does not.
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        private float ScreenSizeScale(Vector2 screenSize)
        {
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    var logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                    var logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                    return Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
            }
        }

        private float PhysicalSizeScale()
        {
            var currentDpi = Screen.dpi;
            var dpi = currentDpi == 0 ? m_FallbackScreenDPI : currentDpi;
            float targetDPI = 1;
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: targetDPI = 2.54f; break;
                case Unit.Millimeters: targetDPI = 25.4f; break;
                case Unit.Inches: targetDPI = 1; break;
                case Unit.Points: targetDPI = 72; break;
                case Unit.Picas: targetDPI = 6; break;
            }
            return dpi / targetDPI;
        }
    }
}
