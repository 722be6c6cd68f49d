using UnityEngine;

/// <summary>
/// Extension methods on RectTransform.
/// </summary>
public static class RectTransformExtensions
{
    /// <summary>
    /// True when a corner of the rect is on the screen. A null camera means screen-space
    /// coordinates (an overlay canvas).
    /// </summary>
    public static bool IsPartlyVisible(this RectTransform rectTransform, Camera camera)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        foreach (Vector3 corner in corners)
        {
            Vector3 point = camera ? camera.WorldToScreenPoint(corner) : corner;

            if (point.x >= 0 && point.x <= Screen.width && point.y >= 0 && point.y <= Screen.height)
                return true;
        }

        return false;
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
    }
}
