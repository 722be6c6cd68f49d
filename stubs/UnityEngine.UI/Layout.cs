// Stand-in for the Unity UI package: LayoutGroup (a vertical group with its size fitter), ContentSizeFitter, LayoutElement, LayoutUtility, LayoutRebuilder, ScrollRect.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    // While enabled, stacks its active children top first by their height; its height is their total.
    public class LayoutGroup : MonoBehaviour
    {
        private void LateUpdate()
        {
            List<RectTransform> rows = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform row && row.gameObject.activeSelf)
                {
                    rows.Add(row);
                }
            }

            RectTransform own = (RectTransform)transform;
            float height = rows.Sum(row => row.sizeDelta.y), top = height / 2;
            own.sizeDelta = new Vector2(own.sizeDelta.x, height);
            foreach (RectTransform row in rows)
            {
                row.localPosition = new Vector3(row.localPosition.x, top - row.sizeDelta.y / 2, row.localPosition.z);
                top -= row.sizeDelta.y;
            }
        }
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

    // The viewport is the ScrollRect's own rect: at 1 the content's top is at its top, at 0 the
    // content's bottom at its bottom. onValueChanged is raised once for each change of the
    // content's height or position.
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
        private float vertical = 1;
        private Vector2 seen;

        public float verticalNormalizedPosition
        {
            get => vertical;
            set
            {
                vertical = Mathf.Clamp01(value);
                Place();
            }
        }

        private void Place()
        {
            float view = ((RectTransform)transform).sizeDelta.y, height = content.sizeDelta.y;
            float top = transform.position.y + view / 2 + (1 - vertical) * Mathf.Max(0, height - view);
            Vector3 p = content.position;
            content.position = new Vector3(p.x, top - height / 2, p.z);
        }

        private void LateUpdate()
        {
            Place();
            Vector2 now = new Vector2(content.sizeDelta.y, content.position.y);
            if (now != seen)
            {
                seen = now;
                onValueChanged.Invoke(new Vector2(0, vertical));
            }
        }
    }
}
