// Stand-in for the Unity UI package: LayoutGroup, ContentSizeFitter, LayoutElement, LayoutUtility, LayoutRebuilder, ScrollRect.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class LayoutGroup : MonoBehaviour
    {
    }

    public class ContentSizeFitter : MonoBehaviour
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minHeight;
        public float preferredHeight;
    }

    public static class LayoutUtility
    {
        public static float GetMinHeight(RectTransform rect)
        {
            LayoutElement e = rect.GetComponent<LayoutElement>();
            return e != null ? e.minHeight : 0;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            LayoutElement e = rect.GetComponent<LayoutElement>();
            return e != null ? e.preferredHeight : 0;
        }
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
        private float vertical = 1;

        public float verticalNormalizedPosition
        {
            get => vertical;
            set
            {
                float v = Mathf.Clamp01(value);
                if (v == vertical)
                {
                    return;
                }
                vertical = v;
                onValueChanged.Invoke(new Vector2(0, v));
            }
        }
    }
}
