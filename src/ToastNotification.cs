/*
 * Lets any script show a message with one static call. Show logs each message with its type to the
 * console. If an instance has run Awake, the last one to do so shows the text and starts a
 * coroutine that clears it after duration seconds. The type only reaches the log line.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a short message on screen for a few seconds; a newer message replaces the one showing.
/// </summary>
public class ToastNotification : MonoBehaviour
{
    public enum NotificationType
    {
        Message,
        Warning,
        Error
    }

    [SerializeField] private TextMeshProUGUI messageDisplay;
    [SerializeField] private float duration = 3f;

    private static ToastNotification instance;
    private Coroutine hideCoroutine;

    private void Awake()
    {
        instance = this;
    }

    public static void Show(string message, NotificationType type)
    {
        Debug.Log("[Toast " + type + "] " + message);

        if (!instance)
            return;

        instance.Display(message);
    }

    private void Display(string message)
    {
        // Stopping the earlier timer keeps it from clearing the newer message before its own
        // duration has run.
        if (hideCoroutine != null)
            StopCoroutine(hideCoroutine);

        messageDisplay.text = message;
        hideCoroutine = StartCoroutine(_hide());
    }

    private IEnumerator _hide()
    {
        yield return new WaitForSeconds(duration);
        messageDisplay.text = string.Empty;
        hideCoroutine = null;
    }
}
