// Stand-in for the Unity engine: the transform hierarchy and RectTransform layout, as Unity computes them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue;

        public virtual Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent != null ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent != null ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent != null ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        /// <summary>
        /// Private here, unlike Unity, where lossyScale is a public read-only property of every
        /// Transform.
        /// </summary>
        private Vector3 lossyScale => parent != null ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent != null ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parent != null ? parent.InverseTransformPoint(point) : point;
            Vector3 unscaled = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(unscaled.x / localScale.x, unscaled.y / localScale.y, unscaled.z / localScale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);

            if (worldPositionStays)
            {
                Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                rotation = worldRotation;
                position = worldPosition;
            }
            Engine.Sync(gameObject);
        }

        public void SetAsLastSibling()
        {
            // A transform with no parent keeps its place in this stub, unlike Unity, which also
            // moves a root object to the end of the scene's root order.
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == other) return true;
            }
            return false;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;
        private float localZ;

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += offset * (Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += offset * pivot;
            }
        }

        // 尺寸 = 父矩形 × (anchorMax − anchorMin) + sizeDelta；屏幕空间的根 Canvas 铺满屏幕
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform parentRect)
                {
                    size += parentRect.rect.size * (anchorMax - anchorMin);
                }
                else if (GetComponent<Canvas>() is Canvas canvas && canvas.renderMode != RenderMode.WorldSpace)
                {
                    size = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference() + anchoredPosition;
                return new Vector3(p.x, p.y, localZ);
            }
            set
            {
                anchoredPosition = (Vector2)value - AnchorReference();
                localZ = value.z;
            }
        }

        // 锚点在父矩形里的参考点（按 pivot 在 anchorMin 与 anchorMax 之间插值）
        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform parentRect)) return Vector2.zero;
            Rect area = parentRect.rect;
            Vector2 anchor = anchorMin + (anchorMax - anchorMin) * pivot;
            return new Vector2(area.x + area.width * anchor.x, area.y + area.height * anchor.y);
        }

        internal Canvas RootCanvas()
        {
            Canvas found = null;
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() is Canvas canvas) found = canvas;
            }
            return found;
        }

        // 矩形四角在屏幕上的像素坐标：屏幕空间按缩放系数换算，世界空间用相机投影
        internal bool ScreenCorners(Vector2[] corners)
        {
            Canvas canvas = RootCanvas();
            if (canvas == null) return false;
            Rect r = rect;
            Vector2[] local = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
            Camera cam = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            for (int i = 0; i < 4; i++)
            {
                Vector3 world = TransformPoint(local[i]);
                if (canvas.renderMode == RenderMode.WorldSpace)
                {
                    if (cam == null) return false;
                    Vector3 screen = cam.WorldToScreenPoint(world);
                    if (screen.z <= 0f) return false;
                    corners[i] = screen;
                }
                else
                {
                    Vector2 onCanvas = canvas.transform.InverseTransformPoint(world);
                    corners[i] = new Vector2(Screen.width / 2f, Screen.height / 2f) + onCanvas * canvas.scaleFactor;
                }
            }
            return true;
        }

        internal static bool Contains(Vector2[] quad, Vector2 point)
        {
            bool hasPositive = false;
            bool hasNegative = false;
            for (int i = 0; i < quad.Length; i++)
            {
                Vector2 a = quad[i];
                Vector2 b = quad[(i + 1) % quad.Length];
                float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
                hasPositive |= cross > 0f;
                hasNegative |= cross < 0f;
            }
            return !(hasPositive && hasNegative);
        }
    }

    public static class RectTransformUtility
    {
        // 没有相机时从屏幕点沿 +Z 发射射线，与矩形所在平面不相交则返回 false
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(screenPoint, Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.forward;
            float facing = Dot(ray.direction, normal);
            if (Math.Abs(facing) < 1e-6f) return false;
            float distance = Dot(rect.position - ray.origin, normal) / facing;
            if (distance < 0f) return false;
            localPoint = rect.InverseTransformPoint(ray.origin + ray.direction * distance);
            return true;
        }

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    }
}
