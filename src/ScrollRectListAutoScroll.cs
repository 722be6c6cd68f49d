using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scrolls a list so that the selected entry stays in view.
/// </summary>
public class ScrollRectListAutoScroll : MonoBehaviour
{
    [SerializeField] private ScrollRect scrollRect;

    private List<GameObject> children = new List<GameObject>();
    private GameObject lastSelected;

    /// <summary>
    /// Takes the list's current entries.
    /// </summary>
    public void GetChildren()
    {
        children.Clear();
        lastSelected = null;

        for (int i = 0; i < scrollRect.content.childCount; i++)
            children.Add(scrollRect.content.GetChild(i).gameObject);
    }

    private void Update()
    {
        if (!EventSystem.current)
            return;

        GameObject selected = EventSystem.current.currentSelectedGameObject;

        if (!selected || selected == lastSelected)
            return;

        lastSelected = selected;

        // Only the shown entries count: the first one is the top (1), the last the bottom (0).
        List<GameObject> shown = new List<GameObject>();

        foreach (GameObject child in children)
        {
            if (child && child.activeInHierarchy)
                shown.Add(child);
        }

        int index = shown.IndexOf(selected);

        if (index < 0)
            return;

        scrollRect.verticalNormalizedPosition = shown.Count > 1 ? 1f - (float)index / (shown.Count - 1) : 1f;
    }
}
