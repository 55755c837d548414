// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.Events, RectTransform, CanvasGroup): components hold state; GridLayoutGroup places its children; GraphicRaycaster finds graphics under a screen point.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>UI positions are screen pixels: a RectTransform's world position is its pivot on the screen;
    /// rect comes from sizeDelta, the anchors and the parent's rect.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
                Vector2 size = new Vector2(parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        internal Rect ScreenRect
        {
            get
            {
                Rect r = rect;
                Vector3 p = position, s = lossyScale;
                float x0 = p.x + r.x * s.x, x1 = p.x + r.xMax * s.x, y0 = p.y + r.y * s.y, y1 = p.y + r.yMax * s.y;
                return new Rect(Math.Min(x0, x1), Math.Min(y0, y1), Math.Abs(x1 - x0), Math.Abs(y1 - y0));
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A call wired in the editor (Resources data): a method on a component of the target object, with an optional argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string component;
        public string method;
        public object arg;

        internal void Invoke()
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            object receiver = component == "GameObject" ? go : (object)go.GetComponent(Engine.FindType(component) ?? typeof(void));
            if (receiver == null) return;
            foreach (MethodInfo m in receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != method || ps.Length != (arg == null ? 0 : 1)) continue;
                Engine.Call(receiver, m, arg == null ? null : Convert.ChangeType(arg, ps[0].ParameterType));
                return;
            }
        }
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        // Persistent calls first, then the runtime listeners as they were when the event was invoked.
        public void Invoke()
        {
            foreach (PersistentCall p in m_PersistentCalls.ToArray()) p.Invoke();
            foreach (UnityAction a in m_Calls.ToArray()) a();
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null && sprite.rect.width > 0) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        // The editor points targetGraphic at the object's own Image when the component is added.
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float m_Value;
        public float maxValue = 1f;
        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, 0f, maxValue);
        }
    }

    public class Outline : UIBehaviour { }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
    }

    /// <summary>Lays its active children out in cells of cellSize, left to right from its top left corner, row after row,
    /// at the end of each frame while enabled, as Unity lays a canvas out before drawing it.</summary>
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        internal static readonly List<GridLayoutGroup> s_Grids = new List<GridLayoutGroup>();

        void OnEnable() => s_Grids.Add(this);
        void OnDisable() => s_Grids.Remove(this);

        internal void Layout()
        {
            Rect r = ((RectTransform)transform).ScreenRect;
            int columns = Math.Max(1, (int)((r.width + spacing.x) / (cellSize.x + spacing.x)));
            int i = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                child.position = new Vector3(r.xMin + (i % columns) * (cellSize.x + spacing.x) + cellSize.x / 2, r.yMax - (i / columns) * (cellSize.y + spacing.y) - cellSize.y / 2, 0);
                i++;
            }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>The graphics under this raycaster whose screen rect holds the point, topmost (last drawn) first;
        /// graphics under a CanvasGroup with blocksRaycasts off are skipped.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var found = new List<Graphic>();
            foreach (Graphic g in GetComponentsInChildren<Graphic>())
            {
                if (!g.enabled || !g.raycastTarget || !(g.transform is RectTransform rt) || !rt.ScreenRect.Contains(eventData.position)) continue;
                if (Blocked(g.transform)) continue;
                found.Add(g);
            }
            for (int i = found.Count - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult { gameObject = found[i].gameObject });
        }
        static bool Blocked(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup cg in t.GetComponents<CanvasGroup>())
                    if (cg.enabled && !cg.blocksRaycasts) return true;
            return false;
        }
    }
}
