// Stand-in for the Unity engine: Canvas and RectTransformUtility (world units are screen pixels, no rotation or scale).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}
