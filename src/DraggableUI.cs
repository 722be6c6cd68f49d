/*
 * Makes a UI element follow the pointer while it is dragged. Each drag event moves the
 * RectTransform's world position to the pointer's screen position with z set to zero. These two
 * coincide on an overlay canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;


[RequireComponent(typeof(RectTransform))]
public class DraggableUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    private Vector2 prevPos;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        prevPos = rectTransform.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector3 newPos = eventData.position;
        newPos.z = 0;
        rectTransform.position = newPos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {    }
}
