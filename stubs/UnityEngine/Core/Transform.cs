// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local and world placement, UI rectangles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentValue;
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root => parentValue == null ? this : parentValue.root;

        public int childCount => children.Count;

        /// <summary>
        /// Only this transform's own local setters raise the flag, so children of a moved parent
        /// stay false. Unity also flags descendants when a parent's placement changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public Vector3 localPosition
        {
            get => localPositionValue;
            set
            {
                localPositionValue = value;
                hasChanged = true;
            }
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set
            {
                localRotationValue = value;
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set
            {
                localScaleValue = value;
                hasChanged = true;
            }
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        /// <summary>
        /// Parent and local scale are multiplied per axis and rotation is ignored. Unity derives
        /// lossyScale from the full world matrix, so results differ under rotated, non-uniformly
        /// scaled parents.
        /// </summary>
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        /// <summary>
        /// Scales by the composed lossyScale, then applies the world rotation, so rotated,
        /// non-uniformly scaled ancestors add no skew. Unity maps the point through the full
        /// localToWorld matrix.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(Divide(p.x, scale.x), Divide(p.y, scale.y), Divide(p.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = parent;
            parentValue?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parentValue == null ? Vector3.one : parentValue.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (parentValue != null && gameObject.sceneData != parentValue.gameObject.sceneData && parentValue.gameObject.sceneData != null)
            {
                gameObject.MoveToScene(parentValue.gameObject.scene, false);
            }
            if (!gameObject.IsLive)
            {
                return;
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive)
            {
                gameObject.WakeHierarchy();
            }
            else if (!isActive && wasActive)
            {
                foreach (GameObject go in gameObject.HierarchyObjects().ToList())
                {
                    foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
                    {
                        b.Deactivated();
                    }
                }
            }
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list. Unity throws a
        /// UnityException with a "Transform child out of bounds" message.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                current = current?.children.FirstOrDefault(c => c.name == part);
            }
            return current;
        }

        /// <summary>
        /// A root transform always reports 0 here. Unity gives root objects their position among
        /// the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, whereas Unity reorders it among the scene's
            // root objects.
            if (parentValue == null)
            {
                return;
            }
            List<Transform> siblings = parentValue.children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal virtual void CopyPlacement(Transform original)
        {
            localPositionValue = original.localPositionValue;
            localRotationValue = original.localRotationValue;
            localScaleValue = original.localScaleValue;
        }

        internal virtual void TakeOver(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentValue = old.parentValue;
            if (parentValue != null)
            {
                parentValue.children[parentValue.children.IndexOf(old)] = this;
            }
            children.AddRange(old.children);
            foreach (Transform child in children)
            {
                child.parentValue = this;
            }
        }
    }

    public enum Space
    {
        World,
        Self
    }

    public partial class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private RectTransform ParentRect => parent as RectTransform;

        private Vector2 ParentSize => ParentRect != null ? ParentRect.rect.size : Vector2.zero;

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => KeepChildrenAnchored(() => KeepAnchored(() => anchorMinValue = value));
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => KeepChildrenAnchored(() => KeepAnchored(() => anchorMaxValue = value));
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => KeepChildrenAnchored(() =>
            {
                Vector2 size = rect.size;
                Vector2 shift = Vector2.Scale(value - pivotValue, size);
                pivotValue = value;
                anchoredPosition += shift;
            });
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => SetSizeDelta(value);
        }

        private void SetSizeDelta(Vector2 value)
        {
            Vector2 old = sizeDeltaValue;
            KeepChildrenAnchored(() => sizeDeltaValue = value);
            if (old != value)
            {
                DimensionsChanged();
            }
        }

        private void KeepChildrenAnchored(Action change)
        {
            var kept = children.OfType<RectTransform>().Select(c => (rect: c, anchored: c.anchoredPosition)).ToList();
            change();
            foreach (var (rect, anchored) in kept)
            {
                rect.anchoredPosition = anchored;
            }
        }

        /// <summary>
        /// Only sizeDelta changes send OnRectTransformDimensionsChange, and only to this object's
        /// own MonoBehaviours. Unity sends it whenever the rect's size changes, including through
        /// anchor or parent-size changes.
        /// </summary>
        private void DimensionsChanged()
        {
            foreach (MonoBehaviour mb in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                mb.Message("OnRectTransformDimensionsChange");
            }
        }

        private Vector2 AnchorReference()
        {
            RectTransform p = ParentRect;
            if (p == null)
            {
                return Vector2.zero;
            }
            Rect parentRect = p.rect;
            Vector2 anchor = new Vector2(Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x), Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
            return parentRect.min + Vector2.Scale(anchor, parentRect.size);
        }

        private void KeepAnchored(Action change)
        {
            Vector2 anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set
            {
                Vector2 p = AnchorReference() + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(anchorMaxValue - anchorMinValue, ParentSize) + sizeDeltaValue;
                return new Rect(-Vector2.Scale(pivotValue, size), size);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                Vector2 delta = value - offsetMin;
                Vector2 pos = anchoredPosition;
                sizeDelta = sizeDeltaValue - delta;
                anchoredPosition = pos + Vector2.Scale(delta, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                Vector2 delta = value - offsetMax;
                Vector2 pos = anchoredPosition;
                sizeDelta = sizeDeltaValue + delta;
                anchoredPosition = pos + Vector2.Scale(delta, pivotValue);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = sizeDeltaValue;
            delta[i] = size - ParentSize[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDelta = delta;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        internal override void CopyPlacement(Transform original)
        {
            base.CopyPlacement(original);
            if (original is RectTransform rect)
            {
                anchorMinValue = rect.anchorMinValue;
                anchorMaxValue = rect.anchorMaxValue;
                pivotValue = rect.pivotValue;
                sizeDeltaValue = rect.sizeDeltaValue;
            }
        }
    }

    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Takes the camera point at the near clip plane and inverse-transforms it without
            // projecting onto the rectangle's plane, and always returns true. Unity casts a ray
            // onto that plane and returns false when the ray misses.
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4];
            var bounds = new Bounds();
            bool first = true;
            foreach (RectTransform rect in child.GetComponentsInChildren<RectTransform>(true))
            {
                rect.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 local = root.InverseTransformPoint(corner);
                    if (first)
                    {
                        bounds = new Bounds(local, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        bounds.Encapsulate(local);
                    }
                }
            }
            return bounds;
        }
    }
}
