/*
 * Edits the start times of the current song's lyrics by dragging markers along the progress
 * slider. OpenPostEditor takes the selected song from Jukebox, spawns one LyricMarker per lyric
 * and starts playback. While play is true, Update mirrors the instrumental AudioSource time into
 * the slider and the current-lyric label, and the scroll wheel zooms the slider. Markers call back
 * through the static current: SetMusicPlay pauses or resumes around a drag, DragSlider and the
 * GetSlider methods let them follow the handle, and RecalculateMarkerTimes rebuilds the in-memory
 * lyrics. SaveLyrics builds the same lyric list and writes it through LyricsSync.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PostEditor : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;
    [SerializeField] private LyricsSync lyricsSync;
    [SerializeField] private TextMeshProUGUI songTitleDisplay;
    [SerializeField] private TextMeshProUGUI songModeDisplay;
    [SerializeField] private TextMeshProUGUI currentLyricDisplay;

    [Space]
    [SerializeField] private Animator postEditorMenu;
    [SerializeField] private Animator songsListingMenu;

    [Space]
    [SerializeField] private RectTransform scrollViewGrid;
    [SerializeField] private Zalvoria_Slider musicProgressSlider;
    [SerializeField] private LyricMarker markerTemplate;
    [SerializeField] private Transform markersHolder;

    [Space]
    [SerializeField] private Transform leftBorder;
    [SerializeField] private Transform rightBorder;

    [Space]
    [SerializeField] private float maxZoom;

    private float passedTime;
    private bool editingVocals;
    private bool play = true;
    private bool resumeMusicOnRelease;

    private Song currentSong;
    private LyricsHolder currentLyrics;
    private List<LyricMarker> generatedMarkers = new List<LyricMarker>();
    public static PostEditor current;

    private void Awake()
    {
        // Markers reach the editor through this static field, which holds whichever instance ran
        // Awake last.
        current = this;
    }

    private void Update()
    {
        if (play)
        {
            passedTime = AudioSourceManager.instrumental.AudioSource().time;
            musicProgressSlider.value = AudioSourceManager.instrumental.AudioSource().time;

            // The loop does not stop at the first match, so where ranges overlap the later lyric
            // in the list wins. When nothing matches, the label keeps its previous text.
            foreach (Lyric lyric in currentLyrics.lyrics)
            {
                if (passedTime >= lyric.showAt && passedTime <= lyric.hideAt)
                {
                    currentLyricDisplay.text = lyric.lyric;
                }
            }
        }

        float zoomValue = Input.GetAxis("Mouse ScrollWheel");

        // When there is no scroll, or the scroll pushes past a bound, the method returns here with
        // the scale unchanged.
        if
        (
            zoomValue == 0
            ||
            (zoomValue > 0 && musicProgressSlider.transform.localScale.x >= maxZoom)
            ||
            (zoomValue < 0 && musicProgressSlider.transform.localScale.x <= 1)
        )
        {
            return;
        }

        musicProgressSlider.transform.localScale += new Vector3(zoomValue, zoomValue, 0);
        // The clamp catches overshoot. For example, with maxZoom 4, a scale of 3.95 and a scroll
        // of +0.1, the scale becomes 4.05 and is clamped to 4.
        musicProgressSlider.transform.localScale = new Vector3(Mathf.Clamp(musicProgressSlider.transform.localScale.x, 1, maxZoom), Mathf.Clamp(musicProgressSlider.transform.localScale.y, 1, maxZoom), 1);

        // Marking the grid for rebuild lets the scroll view's content resize to the scaled slider.
        LayoutRebuilder.MarkLayoutForRebuild(scrollViewGrid);
    }

    public void OpenPostEditor(bool vocals)
    {
        editingVocals = vocals;
        currentSong = Jukebox.current.GetCurrentSelectedSong();
        songTitleDisplay.text = currentSong.songName;
        songModeDisplay.text = vocals ? "Vocales" : "Instrumental";

        GenerateMarkers(currentSong, vocals);
        currentLyrics = vocals ? currentSong.vocalsLyrics : currentSong.lyrics;

        AudioSourceManager.instrumental.PlaySong(currentSong, vocals);
        // The slider's range uses the same length that GenerateMarkers passed to the markers, so
        // slider values and marker positions share one scale.
        musicProgressSlider.maxValue = vocals ? currentSong.song.length : currentSong.instrumentalTrack.length;
        gameObject.SetActive(true);

        passedTime = AudioSourceManager.instrumental.AudioSource().time;
        // This turns syncing back on after _closeEditor switched it off.
        play = true;
    }

    public void ClosePostEditor()
    {
        StartCoroutine(_closeEditor());
    }

    private IEnumerator _closeEditor()
    {
        // Syncing stops first so Update no longer drives the slider while the menus animate. The
        // markers are destroyed only after both 0.3-second transitions.
        play = false;

        postEditorMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.3f);
        songsListingMenu.SetTrigger("FromRight");
        yield return new WaitForSeconds(0.3f);
        CleanMarkers();
        yield return new WaitForEndOfFrame();
        postEditorMenu.gameObject.SetActive(false);
    }

    public void SaveLyricsForUIButton()
    {
        SaveLyrics(editingVocals);
    }

    public void SaveLyrics(bool vocals)
    {
        LyricsHolder newLyrics = new LyricsHolder();
        newLyrics.lyrics.Clear();

        // Each lyric ends where the next marker in the list starts, and the last one ends 3
        // seconds after its start. For example, markers at 10, 14 and 20 give (10,14), (14,20) and
        // (20,23).
        for (int i = 0; i < generatedMarkers.Count; i++)
        {
            newLyrics.lyrics.Add(
                                    new Lyric
                                    (
                                        generatedMarkers[i].GetLyric(),
                                        generatedMarkers[i].GetTime(),
                                        i == generatedMarkers.Count - 1 ? generatedMarkers[i].GetTime() + 3 : generatedMarkers[i + 1].GetTime()
                                    )
                                );
        }

        lyricsSync.LoadLyricsHolder(newLyrics);
        // The vocals and instrumental versions are written to different files under the song's
        // mainPath.
        lyricsSync.SaveLyricsToFile(currentSong.mainPath + (vocals ? "/vocals lyrics.json" : "/lyrics.json"));
        ToastNotification.Show("Letra " + (vocals ? "Vocal" : "Instrumental") + " GUARDADA", ToastNotification.NotificationType.Message);
    }

    private void GenerateMarkers(Song song, bool vocals)
    {
        foreach (Lyric lyricData in vocals ? song.vocalsLyrics.lyrics : song.lyrics.lyrics)
        {
            LyricMarker newMarker = Instantiate(markerTemplate, markersHolder);
            // Markers are placed in local x between the two border transforms, using the length of
            // the track being edited.
            newMarker.SetData(mainCamera, lyricData.showAt, lyricData.lyric, vocals ? song.song.length : song.instrumentalTrack.length, leftBorder.localPosition.x, rightBorder.localPosition.x);
            generatedMarkers.Add(newMarker);
        }
    }

    private void CleanMarkers()
    {
        foreach (LyricMarker marker in generatedMarkers)
        {
            Destroy(marker.gameObject);
        }

        // Destroy completes later in the frame, so the list is cleared now to drop the references
        // straight away.
        generatedMarkers.Clear();
    }

    public void RecalculateMarkerTimes()
    {
        LyricsHolder newData = new LyricsHolder();

        for (int i = 0; i < generatedMarkers.Count; i++)
        {
            newData.lyrics.Add(
                                    new Lyric
                                    (
                                        generatedMarkers[i].GetLyric(),
                                        generatedMarkers[i].GetTime(),
                                        i == generatedMarkers.Count - 1 ? generatedMarkers[i].GetTime() + 3 : generatedMarkers[i + 1].GetTime()
                                    )
                                );
        }

        // Only the in-memory lyrics that Update reads change here. Nothing is written to disk
        // until SaveLyrics runs.
        currentLyrics = newData;
    }

    public float GetSliderValue()
    {
        return musicProgressSlider.value;
    }

    public void SetSliderValue(float value)
    {
        musicProgressSlider.value = value;
    }

    public Vector3 GetSliderPosition()
    {
        return musicProgressSlider.handleRect.position;
    }

    public void DragSlider(PointerEventData data, Camera camera)
    {
        musicProgressSlider.UpdateDrag(data, camera);
    }

    public void SetMusicPlay(bool shouldPlayAuto)
    {
        // On press, this records whether audio was playing and stops it. On release, it plays
        // again only if audio had been playing at the press.
        play = shouldPlayAuto;

        if (!shouldPlayAuto)
        {
            resumeMusicOnRelease = AudioSourceManager.instrumental.AudioSource().isPlaying;
            AudioSourceManager.instrumental.AudioSource().Stop();
        }

        // The seek happens on both press and release, truncated to whole seconds. For example, a
        // slider value of 42.8 seeks to 42.
        AudioSourceManager.instrumental.AudioSource().time = (int)musicProgressSlider.value;

        if (shouldPlayAuto && resumeMusicOnRelease)
        {
            AudioSourceManager.instrumental.AudioSource().Play();
        }
    }
}
