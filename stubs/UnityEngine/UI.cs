// Stand-in for the Unity engine: canvases, the uGUI components, UnityEvent and TextMeshPro's text.
// They hold what the game sets; nothing is drawn. GridLayoutGroup lays out its children each frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow,
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow,
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }

        /// <summary>
        /// Only ScaleWithScreenSize changes the factor, and then by screen width alone, as Unity
        /// does when matchWidthOrHeight is 0. ConstantPhysicalSize gives 1 here, unlike Unity,
        /// which scales by the screen's DPI.
        /// </summary>
        internal float scaleFactor =>
            GetComponent<UI.CanvasScaler>() is UI.CanvasScaler scaler && scaler.uiScaleMode == UI.CanvasScaler.ScaleMode.ScaleWithScreenSize
                ? Screen.width / scaler.referenceResolution.x
                : 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize,
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    public class GraphicRaycaster : MonoBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public Font font { get; set; }
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation,
        }

        public Transition transition { get; set; } = Transition.ColorTint;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        // 上层有不可交互的 CanvasGroup 时不响应
        public void OnPointerClick(PointerEventData eventData)
        {
            // Which mouse button was pressed is ignored here. Unity's Button reacts only to the
            // left button and also checks its own interactable flag.
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.interactable) return;
            }
            onClick.Invoke();
        }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }

    // 每帧把启用的 RectTransform 子物体从左到右、从上到下排进格子，整块按 childAlignment 对齐
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public TextAnchor childAlignment { get; set; }

        private void LateUpdate()
        {
            // Unity's GridLayoutGroup also applies padding, start corner, start axis and
            // constraint. This one always fills rows from the upper left with no padding.
            RectTransform[] cells = transform.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToArray();
            if (cells.Length == 0) return;
            Rect area = ((RectTransform)transform).rect;
            Vector2 step = cellSize + spacing;
            int columns = System.Math.Clamp((int)((area.width + spacing.x) / step.x + 0.001f), 1, cells.Length);
            int rows = (cells.Length + columns - 1) / columns;
            Vector2 block = new Vector2(columns * step.x - spacing.x, rows * step.y - spacing.y);
            float left = area.xMin + (area.width - block.x) * ((int)childAlignment % 3) / 2f;
            float top = area.yMax - (area.height - block.y) * ((int)childAlignment / 3) / 2f;

            for (int i = 0; i < cells.Length; i++)
            {
                RectTransform cell = cells[i];
                cell.anchorMin = new Vector2(0f, 1f);
                cell.anchorMax = new Vector2(0f, 1f);
                cell.sizeDelta = cellSize;
                cell.localPosition = new Vector3(
                    left + (i % columns) * step.x + cellSize.x * cell.pivot.x,
                    top - (i / columns) * step.y - cellSize.y * (1f - cell.pivot.y),
                    0f);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
