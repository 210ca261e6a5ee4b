// Stand-in for the Unity engine: the event system. It ray casts the pointer against the graphics of
// every canvas that has a GraphicRaycaster, and its input module sends enter, down and click to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Engine.Find<EventSystem>(false).FirstOrDefault(system => system.enabled);

        // 命中的 Graphic：sortingOrder 高的在前，同一画布里层级靠后的在前
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            List<(Graphic graphic, int order, int index)> hits = new List<(Graphic, int, int)>();
            Vector2[] corners = new Vector2[4];
            int index = 0;
            foreach (GameObject go in Engine.Hierarchy())
            {
                index++;
                if (!go.activeInHierarchy) continue;
                foreach (Graphic graphic in go.components.OfType<Graphic>())
                {
                    if (!graphic.live || !graphic.raycastTarget || !Receives(graphic)) continue;
                    RectTransform rect = graphic.rectTransform;
                    if (rect.ScreenCorners(corners) && RectTransform.Contains(corners, eventData.position))
                    {
                        hits.Add((graphic, rect.RootCanvas().sortingOrder, index));
                    }
                }
            }
            foreach (var hit in hits.OrderByDescending(h => h.order).ThenByDescending(h => h.index))
            {
                raycastResults.Add(new RaycastResult { gameObject = hit.graphic.gameObject });
            }
        }

        private static bool Receives(Graphic graphic)
        {
            Canvas canvas = graphic.rectTransform.RootCanvas();
            if (canvas == null || !(canvas.GetComponent<GraphicRaycaster>() is GraphicRaycaster raycaster) || !raycaster.live) return false;
            for (Transform t = graphic.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.blocksRaycasts) return false;
            }
            return true;
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        public bool IsPointerOverGameObject(int pointerId)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0;
        }
    }

    // 每帧在所有 Update 之前：悬停变化时 OnPointerEnter，按下时 OnPointerDown，在同一物体上松开时 OnPointerClick
    public class StandaloneInputModule : MonoBehaviour
    {
        private GameObject hovered;
        private GameObject pressed;

        internal void Process()
        {
            EventSystem system = GetComponent<EventSystem>();
            PointerEventData data = new PointerEventData(system) { position = Input.mousePosition };
            List<RaycastResult> results = new List<RaycastResult>();
            system.RaycastAll(data, results);
            GameObject top = results.Count > 0 ? results[0].gameObject : null;

            if (top != hovered)
            {
                hovered = top;
                // Enter goes only to the nearest handler above the hit object, and no exit, up or
                // drag events are sent. Unity sends enter and exit along the hovered hierarchy and
                // also sends up, drag and other events.
                if (top != null) Execute<IPointerEnterHandler>(top, handler => handler.OnPointerEnter(data));
            }
            if (Input.GetMouseButtonDown(0))
            {
                pressed = top;
                if (top != null) Execute<IPointerDownHandler>(top, handler => handler.OnPointerDown(data));
            }
            if (Input.mouseUp)
            {
                // A click needs the same topmost hit object at down and at up. Unity compares the
                // click-handling objects above those hits, so moving between two children of one
                // button still clicks it.
                if (top != null && top == pressed) Execute<IPointerClickHandler>(top, handler => handler.OnPointerClick(data));
                pressed = null;
            }
        }

        // 从命中的物体往上找第一个有处理者的物体，调用它上面所有启用的处理者
        private static void Execute<T>(GameObject target, Action<T> call)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                T[] handlers = t.gameObject.components.Where(c => !(c is Behaviour b) || b.live).OfType<T>().ToArray();
                if (handlers.Length == 0) continue;
                foreach (T handler in handlers) call(handler);
                return;
            }
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        /// <summary>
        /// Only enter, down and click are handled, so entries for PointerExit or PointerUp never
        /// fire here. Unity's EventTrigger handles those and other pointer events too.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(eventData);
            }
        }
    }
}
