/*
 * Animates a RectTransform's height between a closed height and an open height, so a UI panel can
 * expand and collapse. Awake sets the starting height with no animation. OpenUI, CloseUI and
 * ToggleUI stop any running animation, record the new state and start a coroutine that eases the
 * height toward its target. The open height is either a fixed inspector value or the layout
 * system's minimum or preferred height. The onOpen and onClose events fire as soon as an animation
 * starts, not when it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


[RequireComponent(typeof(RectTransform))]
public class CollapsableUI : MonoBehaviour
{
    [SerializeField] private bool openOnAwake = false;


    /// <summary>
    /// Kept above zero because it sets how fast the coroutine's t reaches 1. At 1, an animation
    /// takes about one second of scaled time.
    /// </summary>
    [SerializeField][Min(float.Epsilon)] private float lerpSpeed = 1f;
    [Foldout("Height", true, false, true)]
    [SerializeField] private float heightWhileClosed = 0;

    [Space]
    [SerializeField] private bool customMaximumHeight = false;

    private enum HeightSource
    {
        MinimumSize,
        PreferredSize
    }
    [SerializeField][ConditionalHide(nameof(customMaximumHeight), hideInverse: true, onlyHideInPlayMode: true)]private HeightSource maximumHeightSource = HeightSource.PreferredSize;

    [SerializeField][ConditionalHide(nameof(customMaximumHeight), true)] private float maximumHeight = 0;


    [Foldout("Events", true, false, true)]
    [SerializeField] private UnityEvent onOpen;
    [SerializeField] private UnityEvent onClose;

    /// <summary>
    /// Read only in Awake and when an animation starts. Layout changes during an animation
    /// therefore don't move that animation's target.
    /// </summary>
    private float targetOpenHeight
    {
        get
        {
            if(customMaximumHeight)
            {
                return maximumHeight;
            }
            else
            {
                // Get the height of the UI in the open state.
                switch (maximumHeightSource)
                {
                    case HeightSource.MinimumSize:
                        return LayoutUtility.GetMinHeight(rectTransform);
                    case HeightSource.PreferredSize:
                        return LayoutUtility.GetPreferredHeight(rectTransform);
                    default:
                        return 0;
                }
            }
        }
    }

    private Coroutine animationCoroutine;
    private RectTransform rectTransform;
    /// <summary>
    /// Set as soon as a request is made, apart from the height, so ToggleUI reverses the last
    /// request even while an animation is still running.
    /// </summary>
    private bool isOpen;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Set the initial size of the UI on awake.
        if (openOnAwake)
        {
            rectTransform.SetHeight(targetOpenHeight);
            isOpen = true;
        }
        else
        {
            rectTransform.SetHeight(heightWhileClosed);
        }
    }

    public void OpenUI()
    {
        //Cancel current size lerp/close/open
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }

        isOpen = true;
        animationCoroutine = StartCoroutine(_lerpSize(true));
        
        onOpen?.Invoke();
    }

    public void CloseUI()
    {
        //Cancel current size lerp/close/open
        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }

        isOpen = false;
        animationCoroutine = StartCoroutine(_lerpSize(false));
        
        onClose?.Invoke();
    }

    public void ToggleUI()
    {
        if (isOpen)
        {
            CloseUI();
        }
        else
        {
            OpenUI();
        }
    }

    private IEnumerator _lerpSize(bool expand)
    {
        float t = 0f;
        float lerpTo = expand ? targetOpenHeight : heightWhileClosed;
        while (t < 1f)
        {
            // t advances with scaled Time.deltaTime, so the animation stalls while the time scale
            // is zero.
            t += Time.deltaTime * lerpSpeed;
            // Each frame lerps from the current height rather than the start height, so movement
            // eases out. Mathf.Lerp clamps t, so the height lands exactly on lerpTo once t reaches
            // 1. Example: height 0, target 100, t 0.1 gives 10, then t 0.2 gives 28.
            rectTransform.SetHeight(Mathf.Lerp(rectTransform.sizeDelta.y, lerpTo, t));

            yield return null;
        }

        // Cleared so that a later OpenUI or CloseUI does not try to stop a coroutine that has
        // already finished.
        animationCoroutine = null;
        yield return null;
    }
}
