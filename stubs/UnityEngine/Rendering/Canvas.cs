// Stand-in for the Unity engine: Canvas, CanvasGroup and their enums (hold their values; draw nothing).
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16
    }

    /// <summary>
    /// Unity's ICanvasRaycastFilter declares IsRaycastLocationValid(Vector2, Camera), but this stub
    /// declares no members. Implementing it, as CanvasGroup does, therefore requires nothing, and
    /// nothing can ask a filter for a result through it.
    /// </summary>
    public interface ICanvasRaycastFilter
    {
    }

    public partial class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingLayerID;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private AdditionalCanvasShaderChannels m_AdditionalShaderChannels;

        public static event WillRenderCanvases willRenderCanvases;

        public delegate void WillRenderCanvases();

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        public bool overrideSorting
        {
            get => m_OverrideSorting;
            set => m_OverrideSorting = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = value ?? "Default";
        }

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value;
        }

        public float referencePixelsPerUnit
        {
            get => m_ReferencePixelsPerUnit;
            set => m_ReferencePixelsPerUnit = value;
        }

        public AdditionalCanvasShaderChannels additionalShaderChannels
        {
            get => m_AdditionalShaderChannels;
            set => m_AdditionalShaderChannels = value;
        }
    }

    public partial class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }
    }
}
