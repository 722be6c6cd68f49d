/*
 * A list entry for one song in Jukebox.current.availableSongs, identified by its index
 * currentSong. Its state moves from Idle to Loading and then to Loaded or Error. _loadSong finds
 * the song's folder, loads it through Jukebox.LoadSongFromPath and swaps the loaded Song into the
 * list. Meanwhile _timeout marks the entry Error if it is still Loading after 10 seconds. Outside
 * code calls CheckIfVisible and then SetVisibilityChanges to fetch the cover while the entry is on
 * screen and to dispose of it when it is not.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Coffee.UISoftMask;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SongButton : MonoBehaviour, ISelectHandler
{
    [SerializeField] private RawImage coverDisplay;
    [SerializeField] private SoftMask softMask;

    [Space]
    [SerializeField] private GameObject loadingIcon;
    [SerializeField] private GameObject warningIcon;

    [Space]
    [SerializeField] private TextMeshProUGUI songNameDisplay;
    [SerializeField] private TextMeshProUGUI artistNameDisplay;

    [Space]
    [SerializeField] private TextMeshProUGUI songNameDisplayFill;
    [SerializeField] private TextMeshProUGUI artistNameDisplayFill;

    [Foldout("Debug", true, readOnly = true)]
    [SerializeField] private SongState state;
    [SerializeField] private int currentSong;
    [SerializeField] private string errorMessage;

    public SongState CurrentState { get => state; private set => state = value; }
    public int CurrentSong { get => currentSong; private set => currentSong = value; }
    public string ErrorMessage { get => errorMessage; private set => errorMessage = value; }
    public bool isVisible { get; private set; }

    public static bool preventPlayOnSelect = true;

    private void OnEnable()
    {
        // An entry at index 0, which is also the default before SetData, is reset to Idle and
        // loaded each time it is enabled.
        if (CurrentSong == 0)
        {
            CurrentState = SongState.Idle;
            LoadSong();
        }
        // A load started above is not started again by the checks below.
        else if (state == SongState.Idle && Jukebox.current.IsResumeLoadCandidate(currentSong))
        {
            LoadSong();
        }
        else if (state == SongState.Loading)
        {
            // Disabling the entry stopped its load and left it in Loading, so the load starts over.
            ForceLoadSong();
        }
    }

    public bool CheckIfVisible()
    {
        // The result is cached in isVisible, which SetVisibilityChanges reads, so this must be
        // called first.
        isVisible = coverDisplay.rectTransform.IsPartlyVisible(MainMenu.mainCamera);
        return isVisible;
    }

    public void SetVisibilityChanges()
    {
        if (isVisible)
        {
            // Only a Loaded entry with no texture requests its cover. MarkAsLoading(true) shows
            // the spinner without changing the state, and the callback restores the Loaded look.
            if (coverDisplay.texture == null && state == SongState.Loaded)
            {
                MarkAsLoading(false);

                Jukebox.current.GetSongCover(currentSong, cover =>
                {
                    coverDisplay.texture = cover;
                    MarkAsLoaded();
                });

            }
        }
        else
        {
            // An entry off screen drops its cover and asks Jukebox to dispose of it.
            DisposeCover(true);
        }
    }

    public void SetData(int songIndex)
    {
        CurrentSong = songIndex;

        Song songData = Jukebox.current.GetSongByIndex(CurrentSong);

        coverDisplay.texture = songData.cover;
        songNameDisplay.text = songData.songName;
        songNameDisplayFill.text = songData.songName;
        artistNameDisplay.text = songData.GetArtists();
        artistNameDisplayFill.text = songData.GetArtists();
    }

    public void RefreshData()
    {
        SetData(CurrentSong);
    }

    public void OnSelect(BaseEventData data)
    {
        if (CurrentState == SongState.Error)
        {
            Jukebox.current.SetErrorSong(CurrentSong, errorMessage);
            return;
        }

        // When this entry is not the fully loaded song, it is fully loaded with loadOnlyForJukebox
        // true, which selects it in the load callback. When it already is, it is selected at once.
        if (Jukebox.currentFullyLoadedSong.mainPath != Jukebox.current.GetSongByIndex(currentSong).mainPath)
        {
            StartCoroutine(_loadSong(true, true));
            return;
        }

        Jukebox.current.SetCurrentSelectedSong(CurrentSong);
    }

    public void LoadSong()
    {
        if (CurrentState == SongState.Idle)
        {
            StartCoroutine(_loadSong(false, false));
        }
    }

    public void ForceLoadSong()
    {
        StartCoroutine(_loadSong(false, false));
    }

    private IEnumerator _loadSong(bool fullLoad, bool loadOnlyForJukebox = false)
    {
        if (!loadOnlyForJukebox)
        {
            MarkAsLoading();
        }

        // Waiting one frame lets the spinner appear before the list is read.
        yield return null;
        Song song = Jukebox.current.availableSongs[CurrentSong];
        // The path has the form "<songsFolder>/<artist> - <song>", with both names passed through
        // MainMenu.RemoveInvalidChars.
        string folderPath = MainMenu.songsFolder + $"/{MainMenu.RemoveInvalidChars(song.artistName)} - {MainMenu.RemoveInvalidChars(song.songName)}";

        if (Directory.Exists(folderPath))
        {
            // The timeout runs only while the state is Loading. A Jukebox-only load does not set
            // Loading, so the watch usually ends at once.
            StartCoroutine(_timeout());

            Jukebox.LoadSongFromPath(folderPath, (songData, error) =>
            {
                if (songData == null)
                {
                    MarkAsError(error);
                    return;
                }

                // Removing and inserting at the same index replaces the entry without shifting the
                // other entries' indices.
                Jukebox.current.availableSongs.RemoveAt(CurrentSong);
                Jukebox.current.availableSongs.Insert(CurrentSong, songData);

                if (!loadOnlyForJukebox)
                {
                    MarkAsLoaded();
                    MarkAsLoading(true);
                    RefreshData();
                }
                else
                {
                    Jukebox.current.SetCurrentSelectedSong(CurrentSong);
                }
            }, fullLoad);
        }
        else
        {
            MarkAsError("El nombre de la carpeta contenedora no coincide con el nombre de la canción, contiene caracteres inválidos o el sistema denegó el acceso.");
            yield break;
        }

        yield return null;
    }

    private IEnumerator _timeout()
    {
        float timeout = 0;

        while (state == SongState.Loading)
        {
            timeout += Time.deltaTime;

            // Time is counted from the frame deltas. Once 10 seconds pass, MarkAsError sets Error,
            // and the loop stops at its next check.
            if (timeout >= 10)
            {
                MarkAsError("No pudo cargarse la canción. Tiempo de espera excedido.");
            }
            yield return null;
        }
    }

    public void SetSongState(SongState newState)
    {
        CurrentState = newState;
    }

    private void MarkAsLoading(bool visualizationOnly = false)
    {
        if (!visualizationOnly)
        {
            CurrentState = SongState.Loading;
        }

        warningIcon.SetActive(false);
        loadingIcon.SetActive(true);
        coverDisplay.gameObject.SetActive(false);
    }

    private void MarkAsLoaded()
    {
        CurrentState = SongState.Loaded;

        warningIcon.SetActive(false);
        loadingIcon.SetActive(false);
        coverDisplay.gameObject.SetActive(true);
    }

    public void MarkAsError(string error)
    {
        errorMessage = error;

        // Only the warning icon changes. The spinner and the cover keep whatever visibility they
        // had.
        warningIcon.SetActive(true);
        CurrentState = SongState.Error;
    }

    public void SetCoverTexture(Texture newCover)
    {
        coverDisplay.texture = newCover;
    }

    public void DisposeCover(bool callDisposeInJukebox)
    {
        // The test is Unity's null check, so a destroyed display or an entry with no texture does
        // nothing.
        if (!coverDisplay || coverDisplay.texture == null)
        {
            return;
        }

        StartCoroutine(_disposeCover());

        IEnumerator _disposeCover()
        {
            coverDisplay.texture = null;
            // The soft mask is switched off for one frame while the texture is cleared, then
            // switched back on.
            softMask.enabled = false;

            if (callDisposeInJukebox)
            {
                Jukebox.current.DisposeSongCover(currentSong, true);
            }

            yield return null;
            softMask.enabled = true;
            // The state stays Loaded with a null texture, which lets SetVisibilityChanges fetch
            // the cover again once the entry is visible.
            MarkAsLoading(true);
        }
    }
}
