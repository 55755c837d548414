// Stand-in for Unity's UnityEngine.EventSystems: EventSystem with its touch input module, pointer event data, raycast results and the pointer-handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    /// <summary>The input module: the first touch, through the scene's raycasters (topmost hit), becomes
    /// OnPointerDown, OnDrag, OnPointerUp, OnDrop, OnEndDrag and a Button's onClick, as Unity's module delivers them.</summary>
    public class EventSystem : UIBehaviour
    {
        const float dragThreshold = 10f;
        PointerEventData m_Pointer;
        Component m_Press, m_Drag;
        Button m_Button;
        GameObject m_Over;
        Vector2 m_PressPosition;
        bool m_Dragging;

        void Update()
        {
            // Only the first touch is read, and the mouse is not read at all, unlike Unity's
            // standalone input module, which also turns mouse buttons into pointer events.
            if (Input.touchCount > 0)
            {
                Vector2 position = Input.touches[0].position;
                m_Over = Raycast(position);
                if (m_Pointer == null)
                {
                    m_Pointer = new PointerEventData(this) { position = position };
                    m_PressPosition = position;
                    m_Dragging = false;
                    m_Press = Handler<IPointerDownHandler>(m_Over) as Component;
                    m_Drag = Handler<IDragHandler>(m_Over) as Component;
                    m_Button = Handler<Button>(m_Over);
                    m_Pointer.pointerDrag = m_Drag != null ? m_Drag.gameObject : null;
                    if (m_Press != null) ((IPointerDownHandler)m_Press).OnPointerDown(m_Pointer);
                }
                else if (position != m_Pointer.position)
                {
                    m_Pointer.position = position;
                    m_Dragging |= m_Drag != null && (position - m_PressPosition).sqrMagnitude >= dragThreshold * dragThreshold;
                    if (m_Dragging) ((IDragHandler)m_Drag).OnDrag(m_Pointer);
                }
            }
            else if (m_Pointer != null)
            {
                PointerEventData pointer = m_Pointer;
                m_Pointer = null;
                if (m_Press != null) m_Press.GetComponent<IPointerUpHandler>()?.OnPointerUp(pointer);
                Button button = Handler<Button>(m_Over);
                // A click reaches only a Button's onClick here; Unity also sends OnPointerClick to
                // any IPointerClickHandler, and OnBeginDrag before the first OnDrag.
                if (m_Button != null && button == m_Button && button.interactable) button.onClick.Invoke();
                if (m_Dragging && pointer.pointerDrag != null) Handler<IDropHandler>(m_Over)?.OnDrop(pointer);
                if (m_Dragging && pointer.pointerDrag != null) m_Drag.GetComponent<IEndDragHandler>()?.OnEndDrag(pointer);
            }
        }

        // The topmost graphic under the point, of the first raycaster that hits one.
        static GameObject Raycast(Vector2 position)
        {
            var results = new List<RaycastResult>();
            // The first raycaster in enable order that hits anything decides the result; Unity
            // instead merges every raycaster's hits and sorts them.
            foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray())
                if (r != null && results.Count == 0) ((GraphicRaycaster)r).Raycast(new PointerEventData(null) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        // The nearest handler from the object up its parents.
        static T Handler<T>(GameObject go) where T : class => go != null ? go.GetComponentInParent<T>() : null;
    }

    /// <summary>Raycasters register while enabled, as Unity's RaycasterManager keeps them.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
        void OnEnable() => s_Raycasters.Add(this);
        void OnDisable() => s_Raycasters.Remove(this);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }
}
