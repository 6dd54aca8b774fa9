/*
 * Re-raises the event system's pointer down, up and enter callbacks for this object as C# events.
 * An enter while the primary mouse button is held also raises DragEnter.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

public class PointerZone : MonoBehaviour,
    IPointerDownHandler,
    IPointerUpHandler,
    IPointerEnterHandler
{
    /// <summary>
    /// Each event starts with an empty handler, so raising it needs no null check.
    /// </summary>
    public event Action<PointerEventData> PointerDown = delegate
            {};
    public event Action<PointerEventData> PointerUp = delegate
            {};
    public event Action<PointerEventData> PointerEnter = delegate
            {};
    public event Action<PointerEventData> DragEnter = delegate
            {};

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        PointerDown(eventData);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        PointerUp(eventData);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        PointerEnter(eventData);
        if (Input.GetMouseButton(0))
        {
            DragEnter(eventData);
        }
    }
}
