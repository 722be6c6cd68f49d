/*
 * Shows one lyric as a draggable marker on the song timeline and holds that lyric's start time.
 * SetData places the marker horizontally from its time. Pressing, dragging and releasing it go
 * through PostEditor.current. A press pauses playback, a drag moves the shared progress slider and
 * copies the handle's x and value into the marker, and a release resumes playback and rebuilds the
 * lyric timings. Hovering shows the lyric text and highlights the icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LyricMarker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] private Camera mainCamera;
    [SerializeField] private TextMeshProUGUI lyricsDisplay;
    [SerializeField] private float time;

    [Header("STYLE")]
    [SerializeField] private Image icon;
    [SerializeField] private Color normalIconColor = Color.white;
    [SerializeField] private Color highlightIconColor = Color.white;

    [Space]
    [SerializeField] private Color normalLyricColor = Color.white;
    [SerializeField] private Color emptyLyricColor = Color.white;

    private RectTransform rectTransform;
    private string currentLyric;
    private int lyricIndex;

    private bool cursorInside;


    public void SetData(Camera camera, float showTime, string lyric, float songLength, float leftBorder, float rightBorder)
    {
        // The RectTransform is cached only here, so RectTransform() returns null until SetData has
        // run.
        rectTransform = GetComponent<RectTransform>();
        mainCamera = camera;
        time = showTime;

        currentLyric = lyric;

        // An empty lyric shows the placeholder "Vacío" in emptyLyricColor, but currentLyric keeps
        // the empty string, so GetLyric and any save still return "".
        lyricsDisplay.text = lyric == string.Empty ? "Vacío" : lyric;
        lyricsDisplay.color = lyric == string.Empty ? emptyLyricColor : normalLyricColor;

        // The x is a fraction of the way between the two border x values. For example, with
        // borders at -400 and 400, showTime 30 and songLength 120, t is 0.25 and x is -200. Lerp
        // clamps t to 0..1, so a time past the song's length sits on the right border.
        rectTransform.localPosition = new Vector3(Mathf.Lerp(leftBorder, rightBorder, showTime / songLength), rectTransform.localPosition.y, rectTransform.localPosition.z);
    }

    public RectTransform RectTransform()
    {
        return rectTransform;
    }

    public void OnPointerDown(PointerEventData data)
    {
        PostEditor.current.SetMusicPlay(false);
    }

    public void OnPointerUp(PointerEventData data)
    {
        PostEditor.current.SetMusicPlay(true);
        PostEditor.current.RecalculateMarkerTimes();
    }

    public void OnPointerEnter(PointerEventData data)
    {
        cursorInside = true;

        lyricsDisplay.gameObject.SetActive(true);
        icon.color = highlightIconColor;
    }

    public void OnPointerExit(PointerEventData data)
    {
        cursorInside = false;

        lyricsDisplay.gameObject.SetActive(false);
        icon.color = normalIconColor;
    }

    public void OnDrag(PointerEventData data)
    {
        PostEditor.current.DragSlider(data, mainCamera);
        // This is a world position taken from the slider handle, so the marker lines up with the
        // handle on screen whatever the slider's zoom scale.
        transform.position = new Vector3(PostEditor.current.GetSliderPosition().x, transform.position.y, transform.position.z);
        // The new time is only stored here. PostEditor reads it through GetTime when the pointer
        // is released and when lyrics are saved.
        time = PostEditor.current.GetSliderValue();
    }

    public string GetLyric()
    {
        return currentLyric;
    }

    public float GetTime()
    {
        return time;
    }
}
