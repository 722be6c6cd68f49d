/*
 * Runs the main menu of a karaoke app that keeps one folder per song under a songs folder. On the
 * first run it asks for that folder, and on each run it plays a random song as menu music. From
 * there it drives four screens. Karaoke playback shows lyrics either by their stored times or
 * advanced by key presses, then goes back to the song list or to a screen for saving lyric times.
 * Song metadata is created or edited as a data file plus copied audio and cover files. Background
 * customization is saved as a JSON theme plus a background file or URL, and a lyrics editor keeps
 * its input fields in step with the LyricsSync component. Jukebox supplies the selected song, and
 * most methods read it. The fields editingPath and currentBackgroundPath carry state between the
 * open, edit and save calls, and once StartGame has run every quit goes through the fade-out in
 * _quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using static SongButton;
using SimpleFileBrowser;
using Application = UnityEngine.Application;
using SFile = System.IO.File;
using Directory = System.IO.Directory;
using static PostEditor;
using UnityEngine.Networking;
using YoutubeExplode.Converter;

public class MainMenu : MonoBehaviour {

    #region Variables - Inspector
    /// <summary>
    /// Tinted with the cover's average colour when karaoke starts and switched back to random
    /// colours when the song list returns.
    /// </summary>
    [SerializeField] private BackgroundColor backgroundColor;
    [Space]
    [SerializeField] private Animator songsListingMenu;
    [SerializeField] private Animator postEditorMenu;
    [SerializeField] private TextMeshProUGUI versionDisplay;
    [Space]
    public Canvas mainCanvas;

    [Foldout ("Tabs", true, false, true)]
    [SerializeField] private TabSection[] sections;
    /// <summary>
    /// Name of the open tab. It must be a key of tabs for the select and navigate methods to work,
    /// and OnDisable resets it to the first section's name.
    /// </summary>
    [SerializeField] private string currentSection;
    [Space]
    [SerializeField] private UnityEvent onTabSubmit;
    [SerializeField] private UnityEvent onEnableTabs;

    [Foldout ("Song Metadata UI", true, false, true)]
    [SerializeField] private Animator metadataMenu;
    [Space]
    [SerializeField] private RawImage coverInput;
    /// <summary>
    /// Star i is lit when the difficulty is greater than i, so a difficulty of 3 lights stars 0, 1
    /// and 2, and the array length sets the highest difficulty that can be shown.
    /// </summary>
    [SerializeField] private GameObject[] difficultyStars;
    [Space]
    [SerializeField] private Zalvoria_InputField songNameInput;
    [SerializeField] private Zalvoria_InputField artistInput;
    [SerializeField] private Zalvoria_InputField BPMInput;
    [SerializeField] private Zalvoria_InputField lengthInput;
    [SerializeField] private Zalvoria_InputField genreInput;
    [SerializeField] private Zalvoria_InputField albumInput;
    [SerializeField] private Zalvoria_InputField releaseInput;
    [SerializeField] private Zalvoria_InputField voiceCommandInput;
    [Space]
    [SerializeField] private GuestArtistField guestArtistTemplate;
    [SerializeField] private LayoutGroup guestArtistsLayout;
    [SerializeField] private Button addGuestArtistButton;

    [Foldout ("Background Customization UI", true, false, true)]
    [SerializeField] private GameObject customizationWindow;
    [SerializeField] private RawImage backgroundDisplay;
    [SerializeField] private Image overlayDisplay;
    [SerializeField] private Image gradientDisplay;
    [Space]
    [SerializeField] private TMP_Dropdown overlayDropdown;
    [Space]
    [SerializeField] private Zalvoria_Slider backgroundOpacitySlider;
    [SerializeField] private Zalvoria_Slider overlayOpacitySlider;
    [SerializeField] private Zalvoria_Slider gradientOpacitySlider;
    [SerializeField] private Zalvoria_InputField backgroundColorInput;
    [SerializeField] private Zalvoria_InputField overlayColorInput;
    [SerializeField] private Zalvoria_InputField lyricsColorInput;
    [SerializeField] private Zalvoria_InputField metadataColorInput;
    [Space]
    [SerializeField] private Zalvoria_InputField backgroundURLInput;
    [Space]
    [SerializeField] private VideoPlayer backgroundVideoPlayer;
    /// <summary>
    /// Target texture of the background video player. The background display holds either this
    /// texture (a video is playing) or a Texture2D loaded from an image, and the code compares
    /// against it to tell the two apart.
    /// </summary>
    [SerializeField] private RenderTexture backgroundRenderTexture;
    [Space]
    [SerializeField] private Color backgroundDefaultColor;
    [SerializeField] private Color lyricsDefaultColor;
    [Space]
    [SerializeField] private Sprite[] availableOverlays;

    [Foldout ("Lyrics Editor UI", true, false, true)]
    [SerializeField] private Animator lyricsEditorMenu;
    [SerializeField] private LyricsSync lyricsSyncManager;
    [Space]
    [SerializeField] private LyricsInputField lyricFieldTemplate;
    [SerializeField] private LayoutGroup lyricFieldDisplayList;
    [SerializeField] private ContentSizeFitter lyricsListSizeFitter;
    [Space]
    [SerializeField] private TextMeshProUGUI lyricsSongNameDisplay;
    [SerializeField] private TextMeshProUGUI lyricsModeDisplay;
    [Space]
    [SerializeField] private Button copyInstrumentalButton;
    [SerializeField] private Button copyVocalsButton;

    [Foldout ("Lyrics Save Decision UI", true, false, true)]
    [SerializeField] private Animator lyricsTimesMenu;
    [Space]
    [SerializeField] private RawImage decisionCoverDisplay;
    [SerializeField] private TextMeshProUGUI decisionSongNameDisplay;
    [SerializeField] private TextMeshProUGUI decisionArtistNameDisplay;
    [SerializeField] private TextMeshProUGUI decisionLyricsModeDisplay;

    [Foldout ("Karaoke UI", true, false, true)]
    [SerializeField] private Animator karaokeMenu;
    [Space]
    public bool manualControl;
    [SerializeField] private RawImage coverDisplay;
    [SerializeField] private TextMeshProUGUI songNameDisplay;
    [SerializeField] private TextMeshProUGUI artistNameDisplay;
    [SerializeField] private Image progressBar;
    [Space]
    [SerializeField] private Animator lyricsAnimator;
    [Space]
    [SerializeField] private TextMeshProUGUI currentLyricsDisplay;
    [SerializeField] private TextMeshProUGUI nextLyricsDisplay;
    [Space]
    [SerializeField] private TextMeshProUGUI currentLyricsGhostDisplay;
    [SerializeField] private TextMeshProUGUI nextLyricsGhostDisplay;
    [SerializeField] private TextMeshProUGUI nextNextLyricsGhostDisplay;
    [Space]
    [SerializeField] private UnityEvent onStart;
    #endregion

    #region Variables - Hidden
    /// <summary>
    /// Root folder that holds one subfolder per song, named "Artist - Song". Start loads it from
    /// JSONPlayerPrefs before anything reads it.
    /// </summary>
    public static string songsFolder;
    /// <summary>
    /// Source files chosen in the metadata menu. They stay empty until a file panel returns a path,
    /// and CloseMetadataMenu clears them again.
    /// </summary>
    private string currentCoverPath;
    private string currentInstrumentalPath;
    private string currentSongAudioPath;
    private string currentBackgroundPath;
    /// <summary>
    /// Song folder being edited. When empty, saveMeta creates a new song; the metadata menu and the
    /// lyrics editor each set it to the folder of the selected song.
    /// </summary>
    private string editingPath;
    private int editingDifficulty;
    // The guest list the metadata menu edits: the selected song's own list when editing, a new
    // one when creating a song.
    private List<string> editingGuests = new List<string>();
    /// <summary>
    /// Index of the lyric being shown; -1 means none has been shown yet. NextLyrics moves it
    /// forward by exactly one.
    /// </summary>
    private int currentLyric = -1;
    /// <summary>
    /// Seconds since the current karaoke run began. Update adds to it only while singing is true
    /// and resets it to 0 otherwise.
    /// </summary>
    private float passedTime;
    /// <summary>
    /// Seconds since the last manual lyric advance, used to ignore presses that come closer
    /// together than 0.2 s.
    /// </summary>
    private float actionDelay;
    /// <summary>
    /// Set by _quit before it calls Application.Quit, so that the wantsToQuit handler and
    /// OnApplicationQuit let the quit through instead of starting the fade-out again.
    /// </summary>
    private bool allowQuit;
    private bool postEdition;
    private bool usingVocalsTrack;
    private bool editingVocalsLyrics;
    private bool gameAlreadyStarted;
    private bool singing;
    /// <summary>
    /// True while the save decision screen is up. It makes SaveSmartLyrics pick the file by the
    /// track that was sung rather than by the editor mode.
    /// </summary>
    private bool saveDecisionScreen;
    /// <summary>
    /// Index into Jukebox.current.availableSongs of the menu song chosen in Start. StartGame
    /// selects its button.
    /// </summary>
    private int chosenRandomSong;
    private LyricsHolder currentSongLyrics;
    private Vector3 lastMousePos;
    /// <summary>
    /// Lookup from sectionName to its TabSection, filled once in Awake.
    /// </summary>
    private Dictionary<string, TabSection> tabs = new Dictionary<string, TabSection>();
    private List<GuestArtistField> generatedGuestField = new List<GuestArtistField>();
    /// <summary>
    /// Lyric input fields in list order. Each field's lyricIndex equals its position here, and
    /// MoveLyric and DeleteLyric renumber them to keep that true.
    /// </summary>
    private List<LyricsInputField> generatedLyricFields = new List<LyricsInputField>();

    /// <summary>
    /// Last input device used. Update sets it every frame from key presses and mouse movement.
    /// </summary>
    public static InputSource inputSource;

    /// <summary>
    /// Set in Awake to the last MainMenu that woke, so other scripts can reach this instance.
    /// </summary>
    public static MainMenu current;

    public static bool firstButtonHasAlreadyBeenSelected;

    public static Camera mainCamera;
    #endregion

    #region Engine Methods
    /// <summary>
    /// Registers the instance and the tabs and marks the first section as the current tab. Tab
    /// names must be unique, because Dictionary.Add throws on a repeated key.
    /// </summary>
    private void Awake () {
        current = this;
        SongButton.preventPlayOnSelect = true;

        if (versionDisplay) {
            versionDisplay.text = "v" + Application.version;
        }

        mainCamera = Camera.main;

        foreach (TabSection tab in sections) {
            tabs.Add(tab.sectionName, tab);
        }

        // The first tab button, if any, starts highlighted; OnDisable restores the same state.
        sections[0].tabButton?.animator.SetBool("CurrentTab", true);
    }

    /// <summary>
    /// Runs as a coroutine. It waits a frame, loads or asks for the songs folder, waits until the
    /// in-app file browser is closed and Jukebox has finished loading, then starts a random song as
    /// menu music.
    /// </summary>
    private IEnumerator Start () {
        // Kept empty until the stored value has been read one frame later.
        songsFolder = string.Empty;

        yield return new WaitForEndOfFrame();

        // An empty stored value, as on the first run, leads to the folder prompt loop below.
        songsFolder = JSONPlayerPrefs.GetString("SongsFolder", "");

        while (string.IsNullOrEmpty(songsFolder)) {
            // OpenFolderPanel returns one path per chosen folder, and none when the user cancels;
            // the prompt then opens again on the next frame. The result is saved right away so the
            // prompt only appears while the stored value is empty.
            string[] chosenFolders = StandaloneFileBrowser.OpenFolderPanel("Selecciona un lugar para guardar y cargar canciones", string.Empty, false);
            songsFolder = chosenFolders.Length > 0 ? chosenFolders [0] : string.Empty;
            JSONPlayerPrefs.SetString("SongsFolder", songsFolder);
            JSONPlayerPrefs.Save();
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        // Both waits must pass before availableSongs is read, since Jukebox fills it while it
        // loads.
        yield return new WaitUntil(() => FileBrowser.IsOpen == false);
        yield return new WaitUntil(() => Jukebox.isReady == true);
        // An empty songs folder has no song to play.
        if (Jukebox.current.availableSongs.Count == 0) yield break;

        chosenRandomSong = Jukebox.current.GetRandomSongIndex();

        // The song is loaded from its folder path. On success the list entry is replaced by the
        // loaded song so that later lookups by this index get the same object.
        Jukebox.LoadSongFromPath(Jukebox.current.availableSongs[chosenRandomSong].mainPath, (song, error) => {
            // A song that fails to load gets no menu music; its button shows the error.
            if (!string.IsNullOrEmpty(error)) return;
            AudioSourceManager.instrumental.PlaySong(song);
            Jukebox.current.availableSongs[chosenRandomSong] = song;
            return;
        }, true);
    }

    /// <summary>
    /// Tracks the input device, starts the game on its first Space or Return, and while a song is
    /// being sung advances the timer, progress bar and lyrics and handles ending or leaving the
    /// run.
    /// </summary>
    private void Update () {
        if (Input.anyKeyDown) {
            inputSource = InputSource.Keyboard;
        }

        // Checked after the key test, so a key press and a mouse move in the same frame leave the
        // source set to Mouse.
        if (Input.mousePosition != lastMousePos) {
            lastMousePos = Input.mousePosition;
            inputSource = InputSource.Mouse;
        }

        // Only the first Space or Return starts the game; StartGame also ignores repeated calls.
        if (!gameAlreadyStarted) {
            if (Input.GetKeyDown (KeyCode.Space) || Input.GetKeyDown (KeyCode.Return)) {
                StartGame();
            }
        }

        // Outside a run the timer and bar stay at zero, and nothing below this point runs.
        if (!singing) { 
            passedTime = 0;
            progressBar.fillAmount = 0;
            return; 
        }

        passedTime += Time.deltaTime;
        // Progress is elapsed time over the length of the clip on the instrumental source. For
        // example, 90 s into a 180 s clip gives a fill of 0.5.
        progressBar.fillAmount = passedTime / AudioSourceManager.instrumental.AudioSource().clip.length;

        // Image.fillAmount is held within 0 to 1, so it reads exactly 1 once passedTime reaches
        // the clip length. The run then ends on the save screen in manual mode and on the song
        // list otherwise.
        if (progressBar.fillAmount == 1 && singing) {
            singing = false;
            AudioSourceManager.instrumental.AudioSource().Stop();

            if (manualControl) {
                StartCoroutine(_saveLyricsTimesMenu());
            } else {
                StartCoroutine(_returnToSongsList());
            }
        }
        
        // Left arrow, Escape or Backspace leave a run early, taking the same route as reaching the
        // end.
        if (Input.GetKeyDown (KeyCode.LeftArrow) || Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Backspace)) {
            if (manualControl) {
                StartCoroutine(_saveLyricsTimesMenu());
            } else {
                StartCoroutine(_returnToSongsList());
            }
        }

        // In timed mode each lyric whose window holds passedTime and is not the current one calls
        // NextLyrics, which moves currentLyric one step per match per frame. Manual input below is
        // skipped.
        if (!manualControl) {
            for (int i = 0; i < currentSongLyrics.lyrics.Count; i++) {
                if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt && currentLyric != i) {
                    NextLyrics();
                }
            }

            return;
        }
        
        // A press counts only if more than 0.2 s have passed since the last counted press. For
        // example, presses 0.1 s apart advance once.
        actionDelay += Time.deltaTime;

        if (Input.GetKeyDown (KeyCode.Space) || Input.GetKeyDown (KeyCode.Mouse0)) {
            if (actionDelay > 0.2f) {
                NextLyrics(); //Para avanzar a la siguiente letra
                actionDelay = 0;
            }
        }
    }

    /// <summary>
    /// If the app is quitting before allowQuit is set, the fade-out coroutine is started here as
    /// well.
    /// </summary>
    private void OnApplicationQuit () {
        if (!allowQuit) {
        QuitApp();
        }
    }
    #endregion

    #region Game Management
    /// <summary>
    /// Runs once. It fires onStart, routes all later close requests through QuitApp, and selects
    /// the button of the song that Start chose as menu music.
    /// </summary>
    public void StartGame () {
        if (gameAlreadyStarted) return;
        
        gameAlreadyStarted = true;

        onStart.Invoke();

        // From here on, closing the window is refused until _quit sets allowQuit, and the refused
        // close starts the fade-out coroutine. Every quit therefore goes through it.
        Application.wantsToQuit += () => {
            if (allowQuit) return true;
            QuitApp();
            return false;
        };
        Jukebox.current.EventSystemSelectSongButton(chosenRandomSong);
    }

    public void StartKaraoke (bool withVocals) {
        StartCoroutine(_startKaraoke(withVocals));
    }

    /// <summary>
    /// When set, StartKaraoke opens the PostEditor screen instead of playing the song.
    /// </summary>
    public void SetPostEditorMode (bool postEdit) {
        postEdition = postEdit;
    }

    public void SetPreviewMode (bool preview) {
        manualControl = !preview;
    }

    /// <summary>
    /// Toggles between pause and resume on the instrumental source; the volume is left as it is.
    /// </summary>
    public void MuteUnmute () {
        if (AudioSourceManager.instrumental.AudioSource().isPlaying) {
            AudioSourceManager.instrumental.AudioSource().Pause();
        } else {
            AudioSourceManager.instrumental.AudioSource().UnPause();
        }
    }

    public void OpenSongContainerFolder () {
        Jukebox.OpenInFileBrowser(Jukebox.current.GetCurrentSelectedSong().mainPath);
    }

    public void QuitApp () {
        StartCoroutine(_quit());
    }

    /// <summary>
    /// Only counts up and fires the animator's Next trigger. The on-screen text is filled by
    /// SetLyricsOnScreen, which reads currentLyric.
    /// </summary>
    public void NextLyrics () {
        currentLyric++;
        lyricsAnimator.SetTrigger("Next");
    }

    /// <summary>
    /// Fills the current, next and ghost lyric texts. With listenToManualControl false, timed
    /// lookup is used even in manual mode. Any exception, such as reading index -1 before the first
    /// advance, is caught and leaves the texts as they were.
    /// </summary>
    public void SetLyricsOnScreen (bool listenToManualControl = true) {
        try {
            if (!manualControl || !listenToManualControl) {
                for (int i = 0; i < currentSongLyrics.lyrics.Count; i++) {
                    if (passedTime > currentSongLyrics.lyrics[i].showAt && passedTime < currentSongLyrics.lyrics[i].hideAt) {
                        // Text in parentheses is shown dimmed with TextMeshPro alpha tags. For
                        // example, "Hola (eco)" becomes "Hola <alpha=#99>(eco)<alpha=#FF>". When
                        // time windows overlap, the last matching lyric in the list is what stays
                        // on screen.
                        currentLyricsDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                        
                        if (i + 1 < currentSongLyrics.lyrics.Count)
                            nextLyricsDisplay.text = currentSongLyrics.lyrics[i+1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                        else
                            nextLyricsDisplay.text = string.Empty;

                        currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[i].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

                        if (i + 1 < currentSongLyrics.lyrics.Count)
                            nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i+1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                        else
                            nextLyricsGhostDisplay.text = string.Empty;

                        if (i + 2 < currentSongLyrics.lyrics.Count)
                            nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[i+2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                        else
                            nextNextLyricsGhostDisplay.text = string.Empty;
                    }
                }
            } else {
                // In manual mode the texts follow currentLyric: the next display shows
                // currentLyric+1 and the second ghost line shows currentLyric+2. A display is
                // emptied when its index runs past the end of the list.
                currentLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                
                if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
                    nextLyricsDisplay.text = currentSongLyrics.lyrics[currentLyric+1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                else
                    nextLyricsDisplay.text = string.Empty;

                currentLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");

                if (currentLyric + 1 < currentSongLyrics.lyrics.Count)
                    nextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric+1].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                else
                    nextLyricsGhostDisplay.text = string.Empty;

                if (currentLyric + 2 < currentSongLyrics.lyrics.Count)
                    nextNextLyricsGhostDisplay.text = currentSongLyrics.lyrics[currentLyric+2].lyric.Replace("(", "<alpha=#99>(").Replace(")", ")<alpha=#FF>");
                else
                    nextNextLyricsGhostDisplay.text = string.Empty;
            }
        } catch {
        }
    }

    public void EmptyLyricsDisplays () {
        currentLyricsDisplay.text = string.Empty;
        nextLyricsDisplay.text = string.Empty;
        currentLyricsGhostDisplay.text = string.Empty;
        nextLyricsGhostDisplay.text = string.Empty;
        nextNextLyricsGhostDisplay.text = string.Empty;
    }

    public void ReturnToSongsList () {
        StartCoroutine(_returnToSongsList());
    }
    #endregion

    #region IMMERSIVE
    /// <summary>
    /// For editing, it loads the selected song into the form and records its folder. It does
    /// nothing when no song is selected (index -1). For a new song the path is empty and the guest
    /// list is fresh.
    /// </summary>
    public void OpenMetadataMenu (bool editing) {
        if (editing) {
            if (Jukebox.current.currentSelectedSong == -1) return;
            SetSongMetadataToUI();
            // The folder is rebuilt from the loaded artist and song name in the same way saveMeta
            // names folders. For example, artist "AC/DC" and song "Back in Black" give "ACDC -
            // Back in Black" under songsFolder.
            editingPath = songsFolder + "/" + RemoveInvalidChars(artistInput.text) + " - " + RemoveInvalidChars(songNameInput.text);
            // This is the selected song's own list object, so AddGuest, RemoveGuest and
            // SetGuestName change it directly.
            editingGuests = Jukebox.current.GetCurrentSelectedSong().guestArtists;
        } else {
            editingPath = string.Empty;
            editingGuests = new List<string>();
        }

        metadataMenu.gameObject.SetActive(true);
        metadataMenu.SetTrigger("FadeIn");
    }

    /// <summary>
    /// Clears the form and the chosen source paths, destroys the generated guest fields, and
    /// refreshes the selected song so that the list shows any saved changes.
    /// </summary>
    public void CloseMetadataMenu () {
        editingDifficulty = 0;
        currentCoverPath = string.Empty;
        currentInstrumentalPath = string.Empty;
        currentSongAudioPath = string.Empty;
        
        coverInput.texture = null;
        songNameInput.text = string.Empty;
        artistInput.text = string.Empty;
        BPMInput.text = string.Empty;
        lengthInput.text = string.Empty;
        genreInput.text = string.Empty;
        albumInput.text = string.Empty;
        releaseInput.text = string.Empty;
        voiceCommandInput.text = string.Empty;
        currentBackgroundPath = string.Empty;

        foreach (GameObject star in difficultyStars) {
            star.SetActive(false);
        }

        foreach (GuestArtistField guestField in generatedGuestField) {
            Destroy(guestField.gameObject);
        }
        generatedGuestField.Clear();

        metadataMenu.SetTrigger("FadeOut");

        Jukebox.current.RefreshSongByIndex(Jukebox.current.currentSelectedSong);
    }

    /// <summary>
    /// The chosen cover is shown at once, and saveMeta later copies it as cover.jpg. Cancelling the
    /// panel returns no path and leaves the previous choice in place.
    /// </summary>
    public void RequestCoverFile () {
        var extensions = new [] {
            new ExtensionFilter("Imágenes", "jpg", "jpeg", "jfif")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Selecciona la Portada del Álbum", string.Empty, extensions, false);

        if (paths.Length > 0) {
            currentCoverPath = paths [0];
            StartCoroutine(_loadNewMetadataCover(currentCoverPath));
            ToastNotification.Show("Carátula añadida", ToastNotification.NotificationType.Message);
        }
    }

    /// <summary>
    /// Records the chosen mp3; saveMeta copies it as instrumental.mp3.
    /// </summary>
    public void RequestInstrumentalAudio () {
        var extensions = new [] {
            new ExtensionFilter("Audio", "mp3")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Selecciona la Versión Instrumental", string.Empty, extensions, false);

        if (paths.Length > 0) {
            currentInstrumentalPath = paths [0];
            ToastNotification.Show("Instrumental añadida", ToastNotification.NotificationType.Message);
        }
    }

    /// <summary>
    /// Records the chosen mp3; saveMeta copies it as song.mp3. A new song cannot be saved without
    /// it.
    /// </summary>
    public void RequestSongAudio () {
        var extensions = new [] {
            new ExtensionFilter("Audio", "mp3")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Selecciona la Canción Original", string.Empty, extensions, false);

        if (paths.Length > 0) {
            currentSongAudioPath = paths [0];
            ToastNotification.Show("Canción original añadida", ToastNotification.NotificationType.Message);
        }
    }

    /// <summary>
    /// The new field's index is the guest count before the empty name is added, so it points at its
    /// own entry. The add button is moved to the end so it stays after every field.
    /// </summary>
    public void AddGuest () {
        GuestArtistField newGuestField = Instantiate(guestArtistTemplate, guestArtistsLayout.transform);
        newGuestField.index = editingGuests.Count;
        editingGuests.Add("");
        generatedGuestField.Add(newGuestField);
        addGuestArtistButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Removes the field and the name at the same position, then renumbers the remaining fields.
    /// For example, removing 1 of 3 makes the old field 2 become field 1.
    /// </summary>
    public void RemoveGuest (int guestIndex) {
        Destroy(generatedGuestField[guestIndex].gameObject);
        generatedGuestField.RemoveAt(guestIndex);
        editingGuests.RemoveAt(guestIndex);
        for (int i = 0; i < generatedGuestField.Count; i++) {
            generatedGuestField[i].index = i;
        }
    }

    public void SetGuestName (string guestName, int guestIndex) {
        editingGuests[guestIndex] = guestName;
    }

    /// <summary>
    /// Clears every star, then lights the first newDifficulty stars. A value above the star count
    /// stops with an index exception after lighting all stars.
    /// </summary>
    public void SetDifficulty (int newDifficulty) {
        editingDifficulty = newDifficulty;
        foreach (GameObject star in difficultyStars) {
            star.SetActive(false);
        }

        for (int i = 0; i < editingDifficulty; i++) {
            difficultyStars[i].SetActive(true);
        }
    }

    public void SaveMetadata () {
        StartCoroutine(saveMeta());
    }

    /// <summary>
    /// Writes the form to disk. For a new song it creates the folder, data file and copies and then
    /// reloads the scene. For an edit it may rename the folder, rewrites data.txt and replaces any
    /// newly chosen files.
    /// </summary>
    IEnumerator saveMeta () {
        // Every text field plus the cover and sung audio are required only for a new song; when
        // editing, missing values are written as they are.
        if (songNameInput.text == string.Empty || artistInput.text == string.Empty || BPMInput.text == string.Empty || lengthInput.text == string.Empty ||
            genreInput.text == string.Empty || albumInput.text == string.Empty || releaseInput.text == string.Empty || voiceCommandInput.text == string.Empty ||
            currentCoverPath == string.Empty || currentSongAudioPath == string.Empty || currentCoverPath == null || currentSongAudioPath == null) {
            if (editingPath == string.Empty) {
                ToastNotification.Show("Debes llenar toda la información.", ToastNotification.NotificationType.Warning);
                yield break;
            }
        }
        
        // New songs go to "Artist - Song" under songsFolder, with invalid filename characters
        // removed. A folder that already exists is not overwritten.
        if (editingPath == string.Empty) {
            string newPath = songsFolder + "/" + RemoveInvalidChars(artistInput.text) + " - " + RemoveInvalidChars(songNameInput.text);

            if (!Directory.Exists(newPath)) {
                Directory.CreateDirectory(newPath);
                // data.txt lines in order: song name, album, release, artist, BPM, length, genre,
                // voice command, difficulty, then one line per guest artist.
                SFile.WriteAllText(newPath + "/data.txt", songNameInput.text + "\n" + albumInput.text + "\n" + releaseInput.text + "\n" + artistInput.text + "\n" + BPMInput.text + "\n" + lengthInput.text + "\n" + genreInput.text + "\n" + voiceCommandInput.text + "\n" + editingDifficulty + "\n");
                // WriteAllText adds no trailing newline, so the difficulty line ends with its own
                // line break before the guest names are appended, one per line.
                SFile.AppendAllLines(newPath + "/data.txt", editingGuests);
                // Each source is copied only if one was chosen; instrumental.mp3 is optional for a
                // new song.
                if (currentCoverPath != null && currentCoverPath != string.Empty) SFile.Copy(currentCoverPath, newPath + "/cover.jpg");
                if (currentInstrumentalPath != null && currentInstrumentalPath != string.Empty) SFile.Copy(currentInstrumentalPath, newPath + "/instrumental.mp3");
                if (currentSongAudioPath != null && currentSongAudioPath != string.Empty) SFile.Copy(currentSongAudioPath, newPath + "/song.mp3");
            } else {
                ToastNotification.Show("Esa canción ya existe", ToastNotification.NotificationType.Error);
                CloseMetadataMenu();
                yield break;
            }

            // Reloading scene 0 rebuilds the song list with the new folder.
            SceneManager.LoadScene(0);
        } else {
            // The target folder is named from the possibly edited artist and song name. If it
            // differs from editingPath, the folder is moved there and the scene reloads; otherwise
            // the selected song is reloaded in place.
            string newPath = songsFolder + "/" + RemoveInvalidChars(artistInput.text) + " - " + RemoveInvalidChars(songNameInput.text);

            if (!Directory.Exists(newPath)) {
                Directory.Move(editingPath, newPath);
                SceneManager.LoadScene(0);
            } else {
                Jukebox.current.ForceReloadSongByIndex(Jukebox.current.currentSelectedSong);
            }

            // An empty entry is inserted at the front of the selected song's guest list. This data
            // text ends with the difficulty and no newline, so AppendAllLines writes the empty
            // entry as the line break that ends the difficulty line, and each guest follows on its
            // own line.
            List<string> currentGuests = Jukebox.current.GetCurrentSelectedSong().guestArtists;
            currentGuests.Insert(0, "");

            SFile.WriteAllText(newPath + "/data.txt", songNameInput.text + "\n" + albumInput.text + "\n" + releaseInput.text + "\n" + artistInput.text + "\n" + BPMInput.text + "\n" + lengthInput.text + "\n" + genreInput.text + "\n" + voiceCommandInput.text + "\n" + editingDifficulty);
            SFile.AppendAllLines(newPath + "/data.txt", currentGuests);
            if (currentCoverPath != null && currentCoverPath != string.Empty) {
                // File.Copy without the overwrite flag throws when the target exists, so the old
                // file is deleted first.
                if (SFile.Exists(newPath + "/cover.jpg")) SFile.Delete(newPath + "/cover.jpg");
                SFile.Copy(currentCoverPath, newPath + "/cover.jpg");
            }
            if (currentInstrumentalPath != null && currentInstrumentalPath != string.Empty) {
                if (SFile.Exists(newPath + "/instrumental.mp3")) SFile.Delete(newPath + "/instrumental.mp3");
                SFile.Copy(currentInstrumentalPath, newPath + "/instrumental.mp3");
            }
            if (currentSongAudioPath != null && currentSongAudioPath != string.Empty) {
                if (SFile.Exists(newPath + "/song.mp3")) SFile.Delete(newPath + "/song.mp3");
                SFile.Copy(currentSongAudioPath, newPath + "/song.mp3");
            }
        }
        
        CloseMetadataMenu();
    }

    /// <summary>
    /// Fills the form from Jukebox.currentFullyLoadedSong, including its stars and one guest field
    /// per guest. Guest text is set without notify so the change callbacks do not write back into
    /// the list while it is being read.
    /// </summary>
    public void SetSongMetadataToUI () {
        Song song = Jukebox.currentFullyLoadedSong;
        
        coverInput.texture = song.cover;
        songNameInput.text = song.songName;
        artistInput.text = song.artistName;
        BPMInput.text = song.bpm.ToString();
        lengthInput.text = song.length;
        genreInput.text = song.genre;
        albumInput.text = song.albumName;
        releaseInput.text = song.releaseDate;
        voiceCommandInput.text = song.voiceCommandName;
        editingDifficulty = song.difficulty;

        foreach (GameObject star in difficultyStars) {
            star.SetActive(false);
        }

        for (int i = 0; i < editingDifficulty; i++) {
            difficultyStars[i].SetActive(true);
        }

        for (int i = 0; i < song.guestArtists.Count; i++) {
            GuestArtistField newGuestField = Instantiate(guestArtistTemplate, guestArtistsLayout.transform);
            newGuestField.index = i;
            newGuestField.inputField.SetTextWithoutNotify(song.guestArtists[i]);
            generatedGuestField.Add(newGuestField);
        }

        addGuestArtistButton.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Slides the karaoke screen in as a live preview of the selected song's theme.
    /// ApplyCustomization then loads the saved theme, or the defaults when none is saved.
    /// </summary>
    public void OpenCustomizationMenu () {
        Song song = Jukebox.currentFullyLoadedSong;

        songsListingMenu.SetTrigger("ToLeft");
        karaokeMenu.SetTrigger("FromRight");

        customizationWindow.SetActive(true);

        coverDisplay.texture = song.cover;
        songNameDisplay.text = song.songName;
        artistNameDisplay.text = song.GetArtists();

        // Cleared here so that a background from an earlier song is not saved for this one;
        // ApplyCustomization sets it again when the song has a URL background.
        currentBackgroundPath = string.Empty;

        // Sample text with a part in parentheses, so the dimmed style can be seen while colours
        // are chosen.
        currentLyricsDisplay.text = $"Letra de Prueba <alpha=#99>(Claro que sí)<alpha=#FF>";
        nextLyricsDisplay.text = $"Letra de Prueba <alpha=#99>(Claro que sí)<alpha=#FF>";

        ApplyCustomization();
    }

    public void CloseCustomizationMenu () {
        currentBackgroundPath = string.Empty;

        songsListingMenu.SetTrigger("FromLeft");
        karaokeMenu.SetTrigger("ToRight");
        
        customizationWindow.SetActive(false);
    }

    /// <summary>
    /// Reads customization.cbg from the selected song's folder and applies it to the background,
    /// the overlay, the gradient, the lyric and metadata colours, and the editing controls. Without
    /// the file, the defaults are applied.
    /// </summary>
    public void ApplyCustomization () {
        string path = Jukebox.current.GetCurrentSelectedSong().mainPath;

        if (SFile.Exists(path + "/customization.cbg")) {
            CustomBackground currentBG = null;

            // A theme file that cannot be parsed leaves everything as it is.
            try {
                currentBG = JsonUtility.FromJson<CustomBackground>(SFile.ReadAllText(path + "/customization.cbg"));
            } catch {
                return;
            }

            // A texture loaded from an earlier background image is destroyed before it is
            // replaced; the shared RenderTexture is left alone.
            if (backgroundDisplay.texture != null && backgroundDisplay.texture != (Texture)backgroundRenderTexture) {
                Destroy(backgroundDisplay.texture);
            }

            // Background source order: a URL in background.txt, then background.mp4, then
            // background.jpg. With none of them the video stops and the display is left blank.
            if (SFile.Exists(path + "/background.txt")) {
                backgroundVideoPlayer.Stop();
                backgroundVideoPlayer.url = SFile.ReadAllText(path + "/background.txt");
                backgroundDisplay.texture = backgroundRenderTexture;
                backgroundVideoPlayer.Play();
            } else {
                if (SFile.Exists(path + "/background.mp4")) {
                    backgroundVideoPlayer.Stop();
                    backgroundVideoPlayer.url = path + "/background.mp4";
                    backgroundDisplay.texture = backgroundRenderTexture;
                    backgroundVideoPlayer.Play();
                } else if (SFile.Exists(path + "/background.jpg")) {
                    backgroundVideoPlayer.Stop();
                    // The image loads asynchronously, and the display shows it only when the
                    // callback runs.
                    LoadTextureFromPath(path + "/background.jpg", (Texture2D tex) => {
                        backgroundDisplay.texture = tex;
                    });
                } else {
                    backgroundVideoPlayer.Stop();
                    backgroundDisplay.texture = null;
                }
            }

            SetOverlayTexture(currentBG.overlayIndex);

            Color bgColor = Color.white;
            Color overlayColor = Color.white;
            Color lyricsColor = Color.white;
            Color metadataColor = Color.white;

            // The stored strings are HTML colour codes. Each parse result is only used for its
            // RGB; the alpha comes from the stored opacities or from each text's current alpha.
            ColorUtility.TryParseHtmlString(currentBG.backgroundTintColor, out bgColor);
            ColorUtility.TryParseHtmlString(currentBG.overlayTintColor, out overlayColor);
            ColorUtility.TryParseHtmlString(currentBG.lyricsColor, out lyricsColor);
            ColorUtility.TryParseHtmlString(currentBG.metadataColor, out metadataColor);

            // Background and overlay take their alpha from the saved opacity. For example, a tint
            // of "#FF0000" with opacity 0.4 gives red at 40%.
            backgroundDisplay.color = new Color(bgColor.r, bgColor.g, bgColor.b, currentBG.backgroundOpacity);
            overlayDisplay.color = new Color(overlayColor.r, overlayColor.g, overlayColor.b, currentBG.overlayOpacity);
            //Canciones
            currentLyricsDisplay.color = new Color(lyricsColor.r, lyricsColor.g, lyricsColor.b, currentLyricsDisplay.color.a);
            currentLyricsGhostDisplay.color = new Color(lyricsColor.r, lyricsColor.g, lyricsColor.b, currentLyricsGhostDisplay.color.a);
            nextLyricsDisplay.color = new Color(lyricsColor.r, lyricsColor.g, lyricsColor.b, nextLyricsDisplay.color.a);
            nextLyricsGhostDisplay.color = new Color(lyricsColor.r, lyricsColor.g, lyricsColor.b, nextLyricsGhostDisplay.color.a);
            nextNextLyricsGhostDisplay.color = new Color(lyricsColor.r, lyricsColor.g, lyricsColor.b, nextNextLyricsGhostDisplay.color.a);
            songNameDisplay.color = new Color(metadataColor.r, metadataColor.g, metadataColor.b, songNameDisplay.color.a);
            artistNameDisplay.color = new Color(metadataColor.r, metadataColor.g, metadataColor.b, artistNameDisplay.color.a);
            gradientDisplay.color = new Color(gradientDisplay.color.r, gradientDisplay.color.g, gradientDisplay.color.b, currentBG.gradientOpacity);
            //Pa Editar
            if (SFile.Exists(path + "/background.txt")) {
                // A URL background also becomes currentBackgroundPath, so saving the theme again
                // keeps the URL.
                backgroundURLInput.SetTextWithoutNotify(SFile.ReadAllText(path + "/background.txt"));
                currentBackgroundPath = backgroundURLInput.text;
            } else {
                backgroundURLInput.SetTextWithoutNotify(string.Empty);
            }
            // The controls are set without notify so that their change handlers do not apply each
            // value a second time.
            overlayDropdown.SetValueWithoutNotify(currentBG.overlayIndex);
            overlayDropdown.RefreshShownValue();
            backgroundOpacitySlider.SetValueWithoutNotify(currentBG.backgroundOpacity);
            overlayOpacitySlider.SetValueWithoutNotify(currentBG.overlayOpacity);
            gradientOpacitySlider.SetValueWithoutNotify(currentBG.gradientOpacity);
            backgroundColorInput.SetTextWithoutNotify(currentBG.backgroundTintColor);
            overlayColorInput.SetTextWithoutNotify(currentBG.overlayTintColor);
            lyricsColorInput.SetTextWithoutNotify(currentBG.lyricsColor);
            metadataColorInput.SetTextWithoutNotify(currentBG.metadataColor);
        } else {
            SetDefaultBackground();
        }
    }

    /// <summary>
    /// Resets both the controls and the visuals to the default theme: overlay 0, background opacity
    /// 1, overlay 0.1, gradient 0.5 and the default colours. The controls are set without notify,
    /// so the setters are called directly.
    /// </summary>
    public void SetDefaultBackground () {
        overlayDropdown.SetValueWithoutNotify(0);
        overlayDropdown.RefreshShownValue();
        backgroundOpacitySlider.SetValueWithoutNotify(1);
        overlayOpacitySlider.SetValueWithoutNotify(0.1f);
        gradientOpacitySlider.SetValueWithoutNotify(0.5f);

        DeleteBackgroundImage();

        SetOverlayTexture(0);
        SetBGOpacity(1);
        SetOverlayOpacity(0.1f);
        SetGradientOpacity(0.5f);
        // "DEFAULT_COLOR" makes each colour setter use its inspector default and write that
        // colour's hex code into its input.
        SetBGColor("DEFAULT_COLOR");
        SetOverlayColor("DEFAULT_COLOR");
        SetLyricsColor("DEFAULT_COLOR");
        SetMetadataColor("DEFAULT_COLOR");
    }

    /// <summary>
    /// Saves the theme into the selected song's folder. At most one background source is kept: a
    /// URL goes to background.txt, a local file is copied as background.mp4 or background.jpg, and
    /// an empty path removes all three. The control values are then written as customization.cbg.
    /// </summary>
    public void SaveCustomization () {
        string path = Jukebox.current.GetCurrentSelectedSong().mainPath;

        if (currentBackgroundPath != null && currentBackgroundPath != string.Empty) {
            // Anything starting with "http" counts as a URL; every other value is treated as a
            // local file path.
            if (currentBackgroundPath.StartsWith("http")) {
                if (SFile.Exists(path + "/background.mp4")) {
                    SFile.Delete(path + "/background.mp4");
                }

                if (SFile.Exists(path + "/background.jpg")) {
                    SFile.Delete(path + "/background.jpg");
                }

                if (SFile.Exists(path + "/background.txt")) {
                    SFile.Delete(path + "/background.txt");
                }

                SFile.WriteAllText(path + "/background.txt", currentBackgroundPath);
            } else {
                // A local file that has gone missing clears the background and returns before the
                // theme file is written.
                if (!SFile.Exists(currentBackgroundPath)) {
                    ToastNotification.Show("El archivo del fondo ya no existe", ToastNotification.NotificationType.Error);
                    DeleteBackgroundImage();
                    return;
                }

                if (SFile.Exists(path + "/background.mp4")) {
                    SFile.Delete(path + "/background.mp4");
                }

                if (SFile.Exists(path + "/background.jpg")) {
                    SFile.Delete(path + "/background.jpg");
                }

                if (SFile.Exists(path + "/background.txt")) {
                    SFile.Delete(path + "/background.txt");
                }

                // Only the ".mp4" ending decides the type, so a .jpeg or .jfif file is still saved
                // as background.jpg.
                if (currentBackgroundPath.EndsWith(".mp4")) {
                    SFile.Copy(currentBackgroundPath, path + "/background.mp4");
                } else {
                    SFile.Copy(currentBackgroundPath, path + "/background.jpg");
                }
            }
        } else {
            if (SFile.Exists(path + "/background.mp4")) {
                SFile.Delete(path + "/background.mp4");
            }

            if (SFile.Exists(path + "/background.jpg")) {
                SFile.Delete(path + "/background.jpg");
            }

            if (SFile.Exists(path + "/background.txt")) {
                SFile.Delete(path + "/background.txt");
            }
        }
        
        // The colour input texts are saved exactly as typed, and ApplyCustomization parses them
        // later.
        SFile.WriteAllText(path + "/customization.cbg", JsonUtility.ToJson(new CustomBackground(backgroundOpacitySlider.value, overlayOpacitySlider.value, gradientOpacitySlider.value, overlayDropdown.value, backgroundColorInput.text, overlayColorInput.text, lyricsColorInput.text, metadataColorInput.text)));

        ToastNotification.Show("Tema GUARDADO", ToastNotification.NotificationType.Message);
    }

    /// <summary>
    /// Lets the user pick a local image or mp4 as the background and previews it at once. The URL
    /// input is cleared because a local file replaces any URL.
    /// </summary>
    public void RequestBackgroundFile () {
        var extensions = new [] {
            new ExtensionFilter("Compatibles", "jpg", "jpeg", "jfif", "mp4")
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Selecciona el Fondo de Pantalla", string.Empty, extensions, false);

        if (paths.Length > 0) {
            backgroundURLInput.SetTextWithoutNotify(string.Empty);

            // The size is measured in decimal megabytes. For example, 100,000,000 bytes is 100.0
            // and is refused, while 99,900,000 bytes is exactly 99.9 and is accepted.
            if (new FileInfo(paths[0]).Length / 1000000d > 99.9) {
                ToastNotification.Show("Los archivos no pueden pesar más de 100MB", ToastNotification.NotificationType.Error);
                return;
            }

            currentBackgroundPath = paths [0];
            StartCoroutine(_loadNewBackground("file://" + currentBackgroundPath));
            ToastNotification.Show("Fondo añadido", ToastNotification.NotificationType.Message);
        }
    }

    /// <summary>
    /// An image texture is destroyed, while the shared video texture only has its player stopped.
    /// With no texture at all it returns early, and the path and URL input are then left unchanged.
    /// </summary>
    public void DeleteBackgroundImage () {
        if (backgroundDisplay.texture == null) {
            return;
        }

        if (backgroundDisplay.texture != (Texture)backgroundRenderTexture) {
            Destroy(backgroundDisplay.texture);
        } else {
            backgroundVideoPlayer.Stop();
        }

        backgroundDisplay.texture = null;
        currentBackgroundPath = string.Empty;
        backgroundURLInput.SetTextWithoutNotify(string.Empty);
    }

    /// <summary>
    /// Called with the URL text. An empty value clears the background only when the player's
    /// current URL is a web URL, so a local background stays. A value that is not an absolute URI
    /// is refused.
    /// </summary>
    public void SetBackgroundURL (string videoURL) {
        if (string.IsNullOrEmpty(videoURL)) {
            if (backgroundVideoPlayer.url.StartsWith("http"))
                DeleteBackgroundImage();
            
            return;
        }

        if (!Uri.IsWellFormedUriString(videoURL, UriKind.Absolute)) {
            ToastNotification.Show("URL no válida", ToastNotification.NotificationType.Error);
            DeleteBackgroundImage();
            return;
        }

        currentBackgroundPath = videoURL;

        // A trailing '#' is removed from Dropbox URLs before the video player uses them.
        if (videoURL.Contains("dropbox") && videoURL.EndsWith("#")) {
            currentBackgroundPath = currentBackgroundPath.Remove(currentBackgroundPath.Length - 1);
        }

        StartCoroutine(_loadNewBackground(currentBackgroundPath));
    }

    /// <summary>
    /// The value must be a valid index into availableOverlays.
    /// </summary>
    public void SetOverlayTexture (int value) {
        overlayDisplay.sprite = availableOverlays[value];
    }

    public void SetBGOpacity (float opacity) {
        backgroundDisplay.color = new Color(backgroundDisplay.color.r, backgroundDisplay.color.g, backgroundDisplay.color.b, opacity);
    }

    public void SetOverlayOpacity (float opacity) {
        overlayDisplay.color = new Color(overlayDisplay.color.r, overlayDisplay.color.g, overlayDisplay.color.b, opacity);
    }

    public void SetGradientOpacity (float opacity) {
        gradientDisplay.color = new Color(gradientDisplay.color.r, gradientDisplay.color.g, gradientDisplay.color.b, opacity);
    }

    /// <summary>
    /// Each colour setter accepts a hex code with or without '#'. For example, "FF0000" becomes
    /// "#FF0000" and is written back to the input. Empty or "DEFAULT_COLOR" restores the default,
    /// and an unparsable code shows an error and changes nothing.
    /// </summary>
    public void SetBGColor (string color) {
        if (color == "DEFAULT_COLOR" || string.IsNullOrEmpty(color)) {
            backgroundColorInput.text = "#" + ColorUtility.ToHtmlStringRGB(backgroundDefaultColor);
            backgroundDisplay.color = new Color(backgroundDefaultColor.r, backgroundDefaultColor.g, backgroundDefaultColor.b, backgroundDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#")) {
            color = "#" + color;
            backgroundColorInput.SetTextWithoutNotify(color);
        }

        Color newColor = new Color();
        if (!ColorUtility.TryParseHtmlString(color, out newColor)) {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }
        backgroundDisplay.color = new Color(newColor.r, newColor.g, newColor.b, backgroundDisplay.color.a);
    }

    public void SetOverlayColor (string color) {
        if (color == "DEFAULT_COLOR" || string.IsNullOrEmpty(color)) {
            // The overlay default uses the background's default colour.
            overlayColorInput.text = "#" + ColorUtility.ToHtmlStringRGB(backgroundDefaultColor);
            overlayDisplay.color = new Color(backgroundDefaultColor.r, backgroundDefaultColor.g, backgroundDefaultColor.b, overlayDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#")) {
            color = "#" + color;
            overlayColorInput.SetTextWithoutNotify(color);
        }

        Color newColor = new Color();
        if (!ColorUtility.TryParseHtmlString(color, out newColor)) {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }
        overlayDisplay.color = new Color(newColor.r, newColor.g, newColor.b, overlayDisplay.color.a);
    }

    public void SetLyricsColor (string color) {
        if (color == "DEFAULT_COLOR" || string.IsNullOrEmpty(color)) {
            lyricsColorInput.text = "#" + ColorUtility.ToHtmlStringRGB(lyricsDefaultColor);
            currentLyricsDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, currentLyricsDisplay.color.a);
            currentLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, currentLyricsGhostDisplay.color.a);
            nextLyricsDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextLyricsDisplay.color.a);
            nextLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextLyricsGhostDisplay.color.a);
            nextNextLyricsGhostDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, nextNextLyricsGhostDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#")) {
            color = "#" + color;
            lyricsColorInput.SetTextWithoutNotify(color);
        }

        Color newColor = new Color();
        if (!ColorUtility.TryParseHtmlString(color, out newColor)) {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }
        currentLyricsDisplay.color = new Color(newColor.r, newColor.g, newColor.b, currentLyricsDisplay.color.a);
        currentLyricsGhostDisplay.color = new Color(newColor.r, newColor.g, newColor.b, currentLyricsGhostDisplay.color.a);
        nextLyricsDisplay.color = new Color(newColor.r, newColor.g, newColor.b, nextLyricsDisplay.color.a);
        nextLyricsGhostDisplay.color = new Color(newColor.r, newColor.g, newColor.b, nextLyricsGhostDisplay.color.a);
        nextNextLyricsGhostDisplay.color = new Color(newColor.r, newColor.g, newColor.b, nextNextLyricsGhostDisplay.color.a);
    }

    public void SetMetadataColor (string color) {
        if (color == "DEFAULT_COLOR" || string.IsNullOrEmpty(color)) {
            // The metadata default uses the lyrics default colour.
            metadataColorInput.text = "#" + ColorUtility.ToHtmlStringRGB(lyricsDefaultColor);
            songNameDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, songNameDisplay.color.a);
            artistNameDisplay.color = new Color(lyricsDefaultColor.r, lyricsDefaultColor.g, lyricsDefaultColor.b, artistNameDisplay.color.a);
            return;
        }

        if (!color.StartsWith("#")) {
            color = "#" + color;
            metadataColorInput.SetTextWithoutNotify(color);
        }

        Color newColor = new Color();
        if (!ColorUtility.TryParseHtmlString(color, out newColor)) {
            ToastNotification.Show("Color Inválido. Asegúrate de usar códigos HTML/Hex", ToastNotification.NotificationType.Error);
            return;
        }
        songNameDisplay.color = new Color(newColor.r, newColor.g, newColor.b, songNameDisplay.color.a);
        artistNameDisplay.color = new Color(newColor.r, newColor.g, newColor.b, artistNameDisplay.color.a);
    }
    #endregion

    #region Lyrics Editor
    public void OpenLyricsEditor (bool vocals) {
        StartCoroutine(_openLyricsEditor(vocals));
    }

    public void CloseLyricsEditor () {
        StartCoroutine(_closeLyricsEditor());
    }

    /// <summary>
    /// Points the editor at the selected song's lyrics file for the chosen mode, rebuilds the
    /// fields and shows the matching copy button. After 0.5 s, which lets the song list slide out,
    /// the editor slides in.
    /// </summary>
    private IEnumerator _openLyricsEditor (bool vocals) {
        editingVocalsLyrics = vocals;

        Song song = Jukebox.currentFullyLoadedSong;

        editingPath = songsFolder + "/" + RemoveInvalidChars(song.artistName) + " - " + RemoveInvalidChars(song.songName);

        lyricsSongNameDisplay.text = song.songName;
        
        CleanLyricsEditor();
        LoadLyrics();

        // The instrumental copy button appears only when editing vocals and instrumental lyrics
        // exist. The vocals copy button appears only when editing instrumental lyrics and a
        // non-empty vocals lyrics file exists.
        copyInstrumentalButton.gameObject.SetActive(vocals && song.lyrics != null && song.lyrics.lyrics.Count > 0);
        copyVocalsButton.gameObject.SetActive(!vocals && song.vocalsLyrics.lyrics.Count > 0 && SFile.Exists(editingPath + "/vocals lyrics.json"));
        lyricsModeDisplay.text = editingVocalsLyrics ? "Vocal" : "Instrumental";

        songsListingMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.5f);
        lyricsEditorMenu.gameObject.SetActive(true);
        lyricsEditorMenu.SetTrigger("FromRight");
    }

    /// <summary>
    /// Clearing editingPath here stops later lyric calls from using this song's folder.
    /// </summary>
    private IEnumerator _closeLyricsEditor () {
        editingPath = string.Empty;

        lyricsEditorMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.5f);
        songsListingMenu.gameObject.SetActive(true);
        songsListingMenu.SetTrigger("FromRight");
    }
    
    public void MoveLyric (int from, int to) {
        StartCoroutine(_moveLyric (from, to));
    }

    /// <summary>
    /// Swaps the fields at from and to with an animation, then updates the data in LyricsSync, the
    /// list and the indexes. A target outside the list does nothing; from is assumed to be in
    /// range.
    /// </summary>
    private IEnumerator _moveLyric (int from, int to) {
        yield return new WaitForEndOfFrame();

        // A move past either end of the list leaves it as it is.
        if (to >= generatedLyricFields.Count || to < 0) { yield break; }

        // The layout group and size fitter are turned off so they do not snap the fields back
        // while the two positions are animated.
        lyricsListSizeFitter.enabled = false;
        lyricFieldDisplayList.enabled = false;

        // Both fields move at once. At speed 5 each move takes about 0.2 s, and the method waits
        // only for the second one.
        StartCoroutine(_lerpGO(generatedLyricFields[from].transform, generatedLyricFields[from].transform.position, generatedLyricFields[to].transform.position, 5));
        yield return StartCoroutine(_lerpGO(generatedLyricFields[to].transform, generatedLyricFields[to].transform.position, generatedLyricFields[from].transform.position, 5));

        // Moves the field one sibling step toward to; ForceInGameHierarchyOrder later sets the
        // exact order. For example, moving 2 to 3 gives sibling index 3.
        generatedLyricFields[from].transform.SetSiblingIndex(generatedLyricFields[from].transform.GetSiblingIndex() + ((to > from) ? 1 : -1));
        lyricsSyncManager.MoveLyrics(from, to);

        LyricsInputField tempInputField = generatedLyricFields[from];
        generatedLyricFields.RemoveAt(from);
        generatedLyricFields.Insert(to, tempInputField);

        for (int i = 0; i < generatedLyricFields.Count; i++) {
            generatedLyricFields[i].lyricIndex = i;
        }

        yield return new WaitForEndOfFrame();

        // After the swap the hierarchy order is made to match the list order, which
        // PrepareForLyricsSave depends on.
        ForceInGameHierarchyOrder();

        lyricFieldDisplayList.enabled = true;
        lyricsListSizeFitter.enabled = true;
    }

    /// <summary>
    /// t grows by deltaTime times speed, so speed 1 takes about one second. The last step can pass
    /// 1, but Vector3.Lerp clamps t, so the target ends exactly at finalPos.
    /// </summary>
    private IEnumerator _lerpGO (Transform target, Vector3 initialPos, Vector3 finalPos, float speed = 1) {
        float t = 0;
        while(t < 1){
            t += Time.deltaTime * speed;
            target.position = Vector3.Lerp(initialPos, finalPos, t);
            yield return null;
        }
    }

    /// <summary>
    /// The empty lyric is added to LyricsSync first, and the new field's index is the old field
    /// count, which keeps both lists in step.
    /// </summary>
    public void CreateLyric () {
        lyricsSyncManager.AddLyrics(string.Empty);

        LyricsInputField lyricsField = Instantiate(lyricFieldTemplate, lyricFieldDisplayList.transform);
        lyricsField.lyricIndex = generatedLyricFields.Count;

        generatedLyricFields.Add(lyricsField);
    }

    /// <summary>
    /// Removes the field and the lyric at the same index, then renumbers the remaining fields.
    /// </summary>
    public void DeleteLyric (int index) {
        Destroy(generatedLyricFields[index].gameObject);
        generatedLyricFields.RemoveAt(index);
        lyricsSyncManager.DeleteLyric(index);

        for (int i = 0; i < generatedLyricFields.Count; i++) {
            generatedLyricFields[i].lyricIndex = i;
        }
    }

    public void ChangeLyrics (string newLyric, int index) {
        lyricsSyncManager.SetLyrics(newLyric, index);
    }

    /// <summary>
    /// Overwrites one lyrics file of the song with the other: vocals into instrumental when
    /// copyFromVocals is true, the reverse otherwise. Jukebox's copy is then reloaded and the
    /// fields are rebuilt from the file for the current mode.
    /// </summary>
    public void CopyLyrics (bool copyFromVocals) {
        CleanLyricsEditor();

        if (copyFromVocals) {
            if (SFile.Exists(editingPath + "/lyrics.json")) {
                SFile.Delete(editingPath + "/lyrics.json");
            }
            SFile.Copy(editingPath + "/vocals lyrics.json", editingPath + "/lyrics.json");
        } else {
            if (SFile.Exists(editingPath + "/vocals lyrics.json")) {
                SFile.Delete(editingPath + "/vocals lyrics.json");
            }
            SFile.Copy(editingPath + "/lyrics.json", editingPath + "/vocals lyrics.json");
        }

        Jukebox.current.ReloadLyrics(Jukebox.current.currentSelectedSong);
        LoadLyrics();
    }

    /// <summary>
    /// Sets each field's sibling index to its list index, so the hierarchy shows the list order.
    /// </summary>
    public void ForceInGameHierarchyOrder () {
        for (int i = 0; i < generatedLyricFields.Count; i++) {
            generatedLyricFields[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Replaces the editor content with the clipboard text, one lyric per line. An empty clipboard
    /// still gives one empty lyric, and a trailing newline adds an empty last lyric.
    /// </summary>
    public void LyricsSmartPaste () {
        CleanLyricsEditor();
        
        string[] allLines = GUIUtility.systemCopyBuffer.Split('\n');
        LyricsHolder holder = new LyricsHolder();

        foreach (string line in allLines) {
            // The real '\r' of CRLF text is dropped, then a literal backslash followed by r or n.
            string linea = line.Replace("\r", "").Replace("\\r", "").Replace("\\n", "");
            holder.lyrics.Add(new Lyric(linea));
            LyricsInputField lyricsField = Instantiate(lyricFieldTemplate, lyricFieldDisplayList.transform);
            // The field shows the raw line, while LyricsSync gets the cleaned text. Saving later
            // reads the field text back through PrepareForLyricsSave.
            lyricsField.inputField.SetTextWithoutNotify(line);
            lyricsField.lyricIndex = generatedLyricFields.Count;
            generatedLyricFields.Add(lyricsField);
        }

        lyricsSyncManager.LoadLyricsHolder(holder);
    }

    /// <summary>
    /// On the save decision screen the file follows the track that was sung; in the editor it
    /// follows the mode the editor was opened in.
    /// </summary>
    public void SaveSmartLyrics () {
        if (saveDecisionScreen) {
            if (usingVocalsTrack) {
                SaveVocalsLyrics();
            } else {
                SaveInstrumentalLyrics();
            }
        } else {
            if (editingVocalsLyrics) {
                SaveVocalsLyrics();
            } else {
                SaveInstrumentalLyrics();
            }
        }
    }

    /// <summary>
    /// The target folder is built from the selected song's artist and name, so it matches the
    /// folder named by saveMeta.
    /// </summary>
    public void SaveInstrumentalLyrics () {
        PrepareForLyricsSave();

        lyricsSyncManager.SaveLyricsToFile(songsFolder + "/" + RemoveInvalidChars(Jukebox.current.GetCurrentSelectedSong().artistName) + " - " + RemoveInvalidChars(Jukebox.current.GetCurrentSelectedSong().songName) + "/lyrics.json");

        Jukebox.current.ReloadLyrics(Jukebox.current.currentSelectedSong);

        ToastNotification.Show("Letra Instrumental GUARDADA", ToastNotification.NotificationType.Message);
    }

    public void SaveVocalsLyrics () {
        PrepareForLyricsSave();

        lyricsSyncManager.SaveLyricsToFile(songsFolder + "/" + RemoveInvalidChars(Jukebox.current.GetCurrentSelectedSong().artistName) + " - " + RemoveInvalidChars(Jukebox.current.GetCurrentSelectedSong().songName) + "/vocals lyrics.json");

        Jukebox.current.ReloadLyrics(Jukebox.current.currentSelectedSong);

        ToastNotification.Show("Letra Vocal GUARDADA", ToastNotification.NotificationType.Message);
    }

    /// <summary>
    /// Copies each field's current text into LyricsSync by position before saving.
    /// </summary>
    private void PrepareForLyricsSave () {
        // Esto es para obtener los lyrics sin navegar la lista
        LyricsInputField[] allFields = lyricFieldDisplayList.transform.GetComponentsInChildren<LyricsInputField>(true);
        // The position comes from hierarchy order and includes inactive fields, so it matches the
        // lyric index only while the hierarchy follows generatedLyricFields. Any error on a field
        // is skipped.
        for (int i = 0; i < allFields.Length; i++) {
            try {
                lyricsSyncManager.SetLyrics(allFields[i].inputField.text, i);
            } catch {}
        }
    }

    /// <summary>
    /// Builds one field per lyric from the file for the current mode and loads the holder into
    /// LyricsSync. With no file, no fields are made and LyricsSync keeps what it had.
    /// </summary>
    public void LoadLyrics () {
        string path = editingPath + (editingVocalsLyrics ? "/vocals lyrics.json" : "/lyrics.json");

        if (SFile.Exists(path)) {
            LyricsHolder holder = JsonUtility.FromJson<LyricsHolder>(SFile.ReadAllText(path));
            lyricsSyncManager.LoadLyricsHolder(holder);
            foreach (Lyric lyric in holder.lyrics) {
                LyricsInputField lyricsField = Instantiate(lyricFieldTemplate, lyricFieldDisplayList.transform);
                lyricsField.inputField.text = lyric.lyric;
                lyricsField.lyricIndex = generatedLyricFields.Count;
                generatedLyricFields.Add(lyricsField);
            }
        }
    }

    /// <summary>
    /// Destroys the fields and gives LyricsSync an empty holder. Destroy takes effect at the end of
    /// the frame, but the list is cleared at once.
    /// </summary>
    public void CleanLyricsEditor () {
        foreach (LyricsInputField lyricsField in generatedLyricFields) {
            Destroy(lyricsField.gameObject);
        }
        lyricsSyncManager.LoadLyricsHolder(new LyricsHolder());
        generatedLyricFields.Clear();
    }
    #endregion

    #region Karaoke
    /// <summary>
    /// Returns the length of the sung track when vocals are used, and of the instrumental track
    /// otherwise.
    /// </summary>
    private float GetCurrentSongLength () {
        if (usingVocalsTrack) {
            return Jukebox.currentFullyLoadedSong.song.length;
        }

        return Jukebox.currentFullyLoadedSong.instrumentalTrack.length;
    }

    public float GetCurrentSongTime () {
        return passedTime;
    }

    public bool IsSinging () {
        return singing;
    }

    public int GeneratedLyricsFieldsCount () {
        return generatedLyricFields.Count;
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Splitting on every invalid filename character and joining the pieces drops those characters.
    /// For example, "AC/DC" becomes "ACDC".
    /// </summary>
    public static string RemoveInvalidChars(string text) {
        return string.Concat(text.Split(Path.GetInvalidFileNameChars()));
    }

    /// <summary>
    /// Returns the mean of each channel over all pixels. For example, one pixel (1,0,0) and one
    /// pixel (0,0,1) give (0.5,0,0.5). GetPixels needs a readable texture.
    /// </summary>
    public Color AverageColorFromTexture (Texture2D tex, float alpha = 1) {
        Color[] texColors = tex.GetPixels();
        int total = texColors.Length;
 
        float r = 0;
        float g = 0;
        float b = 0;
 
        for (int i = 0; i < total; i++) {
            r += texColors[i].r;
            g += texColors[i].g;
            b += texColors[i].b;
        }
        return new Color(r / total, g / total, b / total, alpha);
    }
    #endregion

    #region IEnumerators
    /// <summary>
    /// In post-edit mode it hands off to PostEditor. Otherwise it checks that the chosen track has
    /// lyrics, sets up the karaoke screen and theme, fades the menu music out, and plays the song.
    /// singing turns true only as playback starts.
    /// </summary>
    private IEnumerator _startKaraoke (bool vocals) {
        usingVocalsTrack = vocals;

        Song currentSong = Jukebox.currentFullyLoadedSong;

        if (postEdition) {
            songsListingMenu.SetTrigger("ToLeft");
            
            yield return new WaitForSeconds(0.3f);
			
            postEditorMenu.gameObject.SetActive(true);
			postEditorMenu.SetTrigger("FromRight");

            yield return new WaitForEndOfFrame();

            PostEditor.current.OpenPostEditor(vocals);
            yield break;
        }

        // Each check only blocks the track that was asked for. Missing vocal lyrics do not stop an
        // instrumental run, and missing instrumental lyrics do not stop a vocal run.
        if (currentSong.lyrics == null || currentSong.lyrics.lyrics.Count == 0) {
            if (!vocals) {
                ToastNotification.Show("No hay archivo de letras instrumentales.", ToastNotification.NotificationType.Error);
                yield break;
            }
        }
        if (currentSong.vocalsLyrics == null || currentSong.vocalsLyrics.lyrics.Count == 0) {
            if (vocals) {
                ToastNotification.Show("No hay archivo de letras vocales.", ToastNotification.NotificationType.Error);
                yield break;
            }
        }
        
        // Instrumental lyrics are the starting choice and are replaced by the vocal lyrics when
        // vocals are chosen and present.
        currentSongLyrics = currentSong.lyrics;

        if (vocals && currentSong.vocalsLyrics.lyrics.Count > 0) {
            currentSongLyrics = currentSong.vocalsLyrics;
        }

        lyricsSyncManager.ResetLyricSync();
        lyricsSyncManager.LoadLyricsHolder(currentSongLyrics);

        backgroundColor.SetFixedColor(AverageColorFromTexture(Jukebox.currentFullyLoadedSong.cover));
        currentLyricsDisplay.text = string.Empty;
        nextLyricsDisplay.text = string.Empty;

        coverDisplay.texture = currentSong.cover;
        songNameDisplay.text = currentSong.songName;
        artistNameDisplay.text = currentSong.GetArtists();

        decisionCoverDisplay.texture = currentSong.cover;
        decisionSongNameDisplay.text = currentSong.songName;
        decisionArtistNameDisplay.text = currentSong.GetArtists();
        decisionLyricsModeDisplay.text = usingVocalsTrack ? "Vocal" : "Instrumental";

        // With currentLyric at -1, the manual lookup throws and the error is caught inside
        // SetLyricsOnScreen, so the texts stay empty until the first advance.
        currentLyric = -1;
        SetLyricsOnScreen();
        ApplyCustomization();
        
        songsListingMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.3f);
        karaokeMenu.SetTrigger("FromRight");
        // At speed 1.5 the global volume reaches 0 in about 0.67 s. After that the menu clip is
        // removed and a further 1.5 s pause passes before the volume goes back to 1 and the chosen
        // song plays.
        yield return StartCoroutine(LerpAudioListener(1, 0, 1.5f));
        AudioSourceManager.instrumental.AudioSource().Stop();
        AudioSourceManager.instrumental.AudioSource().clip = null;
        yield return new WaitForSeconds(1.5f);
        AudioListener.volume = 1;
        AudioSourceManager.instrumental.PlaySong(currentSong, vocals);
        singing = true;
    }

    /// <summary>
    /// Ends a manual run. Playback stops and the save decision screen comes up, where
    /// SaveSmartLyrics saves to the file of the track that was sung.
    /// </summary>
    private IEnumerator _saveLyricsTimesMenu () {
        singing = false;

        saveDecisionScreen = true;

        AudioSourceManager.instrumental.AudioSource().Stop();
        AudioSourceManager.instrumental.AudioSource().clip = null;

        karaokeMenu.SetTrigger("ToLeft");
        yield return new WaitForSeconds(0.3f);
        lyricsTimesMenu.gameObject.SetActive(true);
        lyricsTimesMenu.SetTrigger("FromRight");

        EmptyLyricsDisplays();
    }

    /// <summary>
    /// Stops playback and returns to the song list with that song's button selected. In manual mode
    /// the screen shown at this point is the save decision screen, so that screen fades out instead
    /// of the karaoke screen.
    /// </summary>
    private IEnumerator _returnToSongsList () {
        singing = false;

        saveDecisionScreen = false;

        AudioSourceManager.instrumental.AudioSource().Stop();
        AudioSourceManager.instrumental.AudioSource().clip = null;

        backgroundColor.SetRandomColors();

        if (manualControl)
            lyricsTimesMenu.SetTrigger("FadeOut");
        else 
            karaokeMenu.SetTrigger("ToLeft");

        yield return new WaitForSeconds(0.3f);
        songsListingMenu.SetTrigger("FromRight");

        EmptyLyricsDisplays();

        Jukebox.current.EventSystemSelectSongButton(Jukebox.current.currentSelectedSong);
    }

    /// <summary>
    /// Loads the chosen cover through the legacy WWW loader and shows it in the metadata form; a
    /// missing file leaves the form unchanged.
    /// </summary>
    private IEnumerator _loadNewMetadataCover (string path) {
        if (SFile.Exists(path)) {
            WWW www = new WWW("file://" + path);
            yield return www;
            coverInput.texture = www.texture;
        }
    }

    private IEnumerator _loadNewBackground (string path) {
        if (path.StartsWith("file://")) {
            if (SFile.Exists(path.Replace("file://", string.Empty))) {
                if (path.EndsWith("mp4")) {
                    backgroundVideoPlayer.Stop();

                    if (backgroundDisplay.texture != null && backgroundDisplay.texture != (Texture)backgroundRenderTexture) {
                        Destroy(backgroundDisplay.texture);
                    }
                    backgroundDisplay.texture = null;

                    backgroundVideoPlayer.url = path;
                    backgroundVideoPlayer.isLooping = true;
                    backgroundDisplay.texture = backgroundRenderTexture;
                    backgroundVideoPlayer.Play();
                } else {
                    WWW www = new WWW(path);
                    yield return www;

                    backgroundDisplay.texture = www.texture;
                }
            }
        } else if (path.StartsWith("http")) {
            // The URL is given straight to the video player, which then reads it from the network.
            backgroundDisplay.texture = null;
            backgroundVideoPlayer.url = path;
            backgroundVideoPlayer.isLooping = true;
            backgroundDisplay.texture = backgroundRenderTexture;
            backgroundVideoPlayer.Play();
        }
    }

    /// <summary>
    /// Loads an image file on a coroutine and passes the texture to the callback when it is ready;
    /// the caller gets control back before the load finishes.
    /// </summary>
    public void LoadTextureFromPath (string path, Action<Texture2D> callback) {
        StartCoroutine(lv());
        IEnumerator lv () {
            WWW www = new WWW("file://" + path);
            yield return www;
            callback(www.texture);
        }
    }

    /// <summary>
    /// Moves the global listener volume from one value to another over about 1/speed seconds.
    /// </summary>
    private IEnumerator LerpAudioListener(float from, float to, float speed = 1){
        float t = 0;
        while(t < 1){
            t += Time.deltaTime * speed;
            AudioListener.volume = Mathf.Lerp(from, to, t); 
            yield return null;
        }
    }

    /// <summary>
    /// allowQuit is set first, so when Application.Quit runs, the wantsToQuit handler returns true
    /// and OnApplicationQuit does not start a second fade.
    /// </summary>
    private IEnumerator _quit () {
        allowQuit = true;

        songsListingMenu.SetTrigger("FadeOut");
        
        yield return StartCoroutine(LerpAudioListener(1, 0));

        // Real time is used, so the pause runs even if the time scale is 0.
        yield return new WaitForSecondsRealtime(0.5f);
        Application.Quit();
    }
    #endregion

    #region UI

    /// <summary>
    /// Focuses the open tab's button for keyboard or gamepad navigation.
    /// </summary>
    public void SelectCurrentTabButton()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }

        EventSystem.current.SetSelectedGameObject(tabs[currentSection].tabButton.gameObject);
    }

    public void SelectCurrentTabFirstSelection ()
    {
        if (EventSystem.current == null)
        {
            Debug.LogError("[SETTINGS] 'EventSystem.current' is null.");
            return;
        }

        EventSystem.current.SetSelectedGameObject(tabs[currentSection].firstSelectedButton);
    }

    public void EnterTab () {
        onTabSubmit?.Invoke();
    }

    public void EnableTabs () {
        onEnableTabs?.Invoke();
    }

    /// <summary>
    /// Clears the highlight on every tab button and hides every tab's content.
    /// </summary>
    public void CloseAllTabs (bool useAnimation) {
        foreach (TabSection tab in sections) {
            tab.tabButton.animator.SetBool("CurrentTab", false);
            tab.tabButton.animator.SetTrigger("Normal");

            if (useAnimation) {
                tab.holder.SetActive(false);
            } else {
                tab.holder.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switches to the named tab and can focus its first control. An unknown name logs an error,
    /// and asking for the open tab does nothing.
    /// </summary>
    public void OpenTab(string tabName, bool useFirstSelected)
    {
        // Processes pending Input System events before the switch.
        InputSystem.Update();

        if (!tabs.ContainsKey(tabName))
        {
            Debug.LogError("No tab section called " + tabName + " was found.");
            return;
        }

        if (tabName == currentSection) return;

        // Any exception while switching visuals is ignored, and currentSection is still updated
        // below.
        try {
            CloseAllTabs(true);

            tabs[tabName].holder.SetActive(true);
            tabs[tabName].tabButton.animator.SetBool("CurrentTab", true);
            tabs[tabName].tabButton.animator.SetTrigger("Selected");
        } catch {}
        
        if (useFirstSelected)
            EventSystem.current?.SetSelectedGameObject(tabs[tabName].firstSelectedButton);

        currentSection = tabName;
    }

    public void OpenTabForUI (string tabName) {
        OpenTab(tabName, false);
    }

    /// <summary>
    /// a.k.a Go to Previous Tab.
    /// </summary>
    public void NavigateLeft()
    {
        // A previousSection that is not a known tab name, as for a first tab with nothing before
        // it, leaves the tab as it is.
        if (!tabs.ContainsKey(tabs[currentSection].previousSection))
        {
            return;
        }

        OpenTab(tabs[currentSection].previousSection, true);
    }

    /// <summary>
    /// a.k.a Go to Next Tab.
    /// </summary>
    public void NavigateRight()
    {
        // Works like NavigateLeft but uses nextSection, so the last tab stays put when nothing
        // follows it.
        if (!tabs.ContainsKey(tabs[currentSection].nextSection))
        {
            return;
        }

        OpenTab(tabs[currentSection].nextSection, true);
    }

    /// <summary>
    /// Leaves the tabs reset to the first section, so the menu opens on it the next time it is
    /// enabled.
    /// </summary>
    private void OnDisable()
    {
        CloseAllTabs(false);

        currentSection = sections[0].sectionName;
        sections[0].holder.gameObject.SetActive(true);
        sections[0].tabButton.animator.SetBool("CurrentTab", true);
    }
    #endregion

    #region Known Folders
    /// <summary>
    /// Looks up Windows known-folder paths through Shell32, so these calls work only on Windows.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// Indexed by the int value of KnownFolder, so the entries must stay in the same order as
        /// that enum.
        /// </summary>
        private static string[] _knownFolderGuids = new string[]
        {
            "{56784854-C6CB-462B-8169-88E350ACB882}", // Contacts
            "{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}", // Desktop
            "{FDD39AD0-238F-46AF-ADB4-6C85480369C7}", // Documents
            "{374DE290-123F-4565-9164-39C4925E467B}", // Downloads
            "{1777F761-68AD-4D8A-87BD-30B759FA33DD}", // Favorites
            "{BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968}", // Links
            "{4BD8D571-6D19-48D3-BE97-422220080E43}", // Music
            "{33E28130-4E1E-4676-835A-98395C3BC3BB}", // Pictures
            "{4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4}", // SavedGames
            "{7D1D3A04-DEBB-4115-95CF-2F29DA2920DA}", // SavedSearches
            "{18989B1D-99B5-455B-841C-AB7C74E4DDFC}", // Videos
        };

        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out IntPtr ppszPath);

        public static string GetPath(KnownFolder knownFolder)
        {
            return GetPath(knownFolder, false);
        }

        public static string GetPath(KnownFolder knownFolder, bool defaultUser)
        {
            return GetPath(knownFolder, KnownFolderFlags.DontVerify, defaultUser);
        }

        /// <summary>
        /// Asks Shell32 for the folder path. A token of -1 asks for the default user's folder and 0
        /// for the current user's. Both public overloads pass DontVerify.
        /// </summary>
        private static string GetPath(KnownFolder knownFolder, KnownFolderFlags flags,
            bool defaultUser)
        {
            IntPtr outPath;
            int result = SHGetKnownFolderPath(
                new Guid(_knownFolderGuids[(int)knownFolder]),
                (uint)flags,
                new IntPtr(defaultUser ? -1 : 0),
                out outPath);
            // A negative HRESULT means failure and becomes an ExternalException carrying that
            // code.
            if (result >= 0)
            {
                string path = Marshal.PtrToStringUni(outPath);
                // The returned string was allocated by the shell and is freed here after it has
                // been copied into a managed string.
                Marshal.FreeCoTaskMem(outPath);
                return path;
            }
            else
            {
                throw new ExternalException("Unable to retrieve the known folder path. It may not "
                    + "be available on this system.", result);
            }
        }

        /// <summary>
        /// Bit flags passed as dwFlags; they can be combined.
        /// </summary>
        [Flags]
        private enum KnownFolderFlags : uint
        {
            SimpleIDList = 0x00000100,
            NotParentRelative = 0x00000200,
            DefaultPath = 0x00000400,
            Init = 0x00000800,
            NoAlias = 0x00001000,
            DontUnexpand = 0x00002000,
            DontVerify = 0x00004000,
            Create = 0x00008000,
            NoAppcontainerRedirection = 0x00010000,
            AliasOnly = 0x80000000
        }
    }

    /// <summary>
    /// The order of these members is the index into _knownFolderGuids.
    /// </summary>
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Favorites,
        Links,
        Music,
        Pictures,
        SavedGames,
        SavedSearches,
        Videos
    }
    #endregion
}
