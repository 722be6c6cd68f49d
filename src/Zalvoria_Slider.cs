using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The program's slider; it can be dragged from outside its handle (the lyric markers).
/// </summary>
public class Zalvoria_Slider : Slider
{
    /// <summary>
    /// Sets the value from the pointer's place along the slider's rect, from left (min) to right
    /// (max).
    /// </summary>
    public void UpdateDrag(PointerEventData data, Camera camera)
    {
        RectTransform rect = (RectTransform)transform;
        Vector2 local;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, data.position, camera, out local);

        float normalized = Mathf.Clamp01((local.x - rect.rect.xMin) / rect.rect.width);
        value = Mathf.Lerp(minValue, maxValue, normalized);
    }
}
