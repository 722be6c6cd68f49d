/*
 * Keeps the song library for the menu: a scan walks each subfolder of MainMenu.songsFolder, reads
 * the name and artist from its data.txt, creates one SongButton per folder in folder order, then
 * asks each button to load in turn, waiting for Loaded or Error before moving to the next. Full
 * loads go through LoadSongFromPath, which reads every data.txt field, the cover, the MP3 tracks
 * and the lyrics, then hands either a Song or an error text to its callback. Covers are shared per
 * album through a static cache, and GetSongCover lets one cover read run at a time through
 * isLoadingCover. The shared canIterateSongs and errorMessage fields carry the failure of the last
 * step. Selection, search, visibility checks and the file-browser helpers all work on the
 * index-aligned availableSongs and generatedButtons lists.
 */
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;
/// <summary>
/// Built to run as a single instance: Awake stores it in current, and the static LoadSongFromPath
/// runs its coroutine on that instance.
/// </summary>
public class Jukebox : MonoBehaviour
{
    /// <summary>
    /// Set while a GetSongCover coroutine is reading a cover, and later requests wait for it to
    /// clear. Because it is static, it is shared by every Jukebox.
    /// </summary>
    public static bool isLoadingCover { get; private set; }

    /// <summary>
    /// False from the start of a rescan until a button exists for every folder, or until the folder
    /// turns out to be empty. It is set before the per-button loading begins, so it does not mean
    /// the songs have finished loading.
    /// </summary>
    public static bool isReady { get; private set; }
    /// <summary>
    /// One entry per song folder, in the order Directory.GetDirectories returned them, and at the
    /// same index as in generatedButtons. An entry whose data.txt could not be read stays in the
    /// list with only mainPath set.
    /// </summary>
    public List<Song> availableSongs; // DATABASE

    /// <summary>
    /// Keyed by album name, so every song from the same album shares one texture. A read that
    /// finishes after another read of the same album has cached it replaces the entry.
    /// </summary>
    private static Dictionary<string, Texture2D> cachedCovers = new Dictionary<string, Texture2D>();
    public static Jukebox current { get; private set; }


    /// <summary>
    /// Releases what the loaded songs hold: each button's cover, each song's clips and cover
    /// texture, then the buttons and both lists. The loop walks generatedButtons by index and reads
    /// availableSongs at the same index, so the two lists must be the same length. GC.Collect runs
    /// a managed collection after the references are dropped.
    /// </summary>
    [ContextMenu("Free Memory")]
    public void FreeMemory()
    {
        // Destroy all the loaded covers, songs, clips, images and objects to free memory.
        for (int i = 0; i < generatedButtons.Count; i++)
        {
            generatedButtons[i].DisposeCover(false);

            if (availableSongs[i].song)
                Destroy(availableSongs[i].song);

            if (availableSongs[i].instrumentalTrack)
                Destroy(availableSongs[i].instrumentalTrack);

            if (availableSongs[i].cover)
                Destroy(availableSongs[i].cover);
        }

        // The buttons go with their songs, so no button is left to index the empty list.
        foreach (SongButton songButton in generatedButtons)
            Destroy(songButton.gameObject);
        generatedButtons.Clear();

        availableSongs.Clear();
        availableSongs = new List<Song>();

        cachedCovers.Clear();
        cachedCovers = new Dictionary<string, Texture2D>();

        GC.Collect();
    }

    /// <summary>
    /// Seeds Unity's random generator with the current millisecond so random picks vary between
    /// runs. It then registers this instance as current and starts the first scan of the songs
    /// folder.
    /// </summary>
    void Awake()
    {
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);

        current = this;

        RefreshAvailableSongs();
    }

    /// <summary>
    /// Collects the ISongColorBinder implementations at the end of the first frame. Until then
    /// colorBinders is the empty list from its initializer, so a selection made earlier tints
    /// nothing.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        colorBinders = UniversalFunctions.FindInterface<ISongColorBinder>(true);
    }

    /// <summary>
    /// -1 means nothing has been selected yet. GetCurrentSelectedSong and
    /// ForceReloadCurrentSelectedSong index with this value directly, so they need a selection
    /// first.
    /// </summary>
    public int currentSelectedSong = -1;
    /// <summary>
    /// The UI update runs as a coroutine, so this component must be active when it is called.
    /// </summary>
    public void SetCurrentSelectedSong(int index)
    {
        StartCoroutine(_setCurrentSelectedSong(index));
    }

    [Foldout("Corrupt Song UI", true, false, true)]
    [SerializeField] GameObject corruptSongWarnHolder;
    [SerializeField] TextMeshProUGUI corruptSongNameDisplay;
    [SerializeField] TextMeshProUGUI corruptSongErrorMessageDisplay;
    [SerializeField] Button openCorruptSongBTN;

    /// <summary>
    /// Folder of the song last passed to _getSongFromPath. The open and delete buttons of the
    /// corrupt-song panel act on this path.
    /// </summary>
    string corruptSongPath;

    [Foldout("Buttons UI", true, false, true)]
    [SerializeField] SongButton songButtonTemplate;
    [SerializeField] Transform songsListDisplay;
    /// <summary>
    /// Folder name of that same song. The corrupt-song panel shows it, and SkipCorruptSong records
    /// it.
    /// </summary>
    string currentSongInLoadFolderName;
    /// <summary>
    /// Detail text written by each failing step. The load callbacks receive their own fixed
    /// messages instead of this text.
    /// </summary>
    string errorMessage;

    [Foldout("Song Info UI", true, false, true)]
    [SerializeField] GameObject songInfoHolder;
    [SerializeField] GameObject errorInfoHolder;

    [Space]
    [SerializeField] RawImage coverDisplay;
    [SerializeField] TextMeshProUGUI songNameDisplay;
    [SerializeField] TextMeshProUGUI bpmDisplay;
    [SerializeField] TextMeshProUGUI lengthDisplay;
    [SerializeField] TextMeshProUGUI genreDisplay;
    [SerializeField] TextMeshProUGUI artistDisplay;
    [SerializeField] TextMeshProUGUI albumDisplay;
    [SerializeField] TextMeshProUGUI releaseDateDisplay;
    [Space]
    [SerializeField] GameObject[] difficultyStars;
    [Space]
    [SerializeField] TextMeshProUGUI songErrorDisplay;


    [Foldout("Other", true, false, true)]
    [SerializeField] Button playInstrumentalBTN;
    [SerializeField] Button editInstrumentalLyricsBTN;
    [SerializeField] Button saveInstrumentalBTN;
    [Space]
    [SerializeField] Zalvoria_InputField searchBar;
    [SerializeField] ScrollRectListAutoScroll autoScroller;
    [SerializeField] TextMeshProUGUI songsCountDisplay;

    /// <summary>
    /// Cleared by a failing read step and checked right after that step inside _getSongFromPath.
    /// The corrupt-song panel buttons set it back to true.
    /// </summary>
    bool canIterateSongs;

    /// <summary>
    /// Pool of song indices that ResetRandomSongs refills with 0 to Count-1.
    /// </summary>
    List<int> availableRandomSongs = new List<int>();

    /// <summary>
    /// Indices that the current or last visibility pass found on screen. IsAlbumVisible compares
    /// albums against this list.
    /// </summary>
    List<int> visibleSongs = new List<int>();
    List<SongButton> generatedButtons = new List<SongButton>();
    List<ISongColorBinder> colorBinders = new List<ISongColorBinder>();
    int skippedSongs;

    /// <summary>
    /// Non-null while a full scan is running. It is cleared at the end of a scan that found
    /// folders, while a scan of an empty folder leaves it set. RefreshSongByIndex refuses to run
    /// while it is set.
    /// </summary>
    Coroutine songLoadCoroutine;

    // UI SONG VISIBILITY CHECK
    Coroutine songVisibilityCoroutine;


    /// <summary>
    /// Fills the info panel from currentFullyLoadedSong, not from availableSongs[index]; the index
    /// is only stored, so a full load must have finished before this runs. Exceptions from each
    /// color binder are swallowed, so one failing binder does not stop the others. The preview
    /// plays only from the second selection on, because the first call only sets
    /// MainMenu.firstButtonHasAlreadyBeenSelected.
    /// </summary>
    IEnumerator _setCurrentSelectedSong(int index)
    {
        songInfoHolder.SetActive(true);
        errorInfoHolder.SetActive(false);

        currentSelectedSong = index;
        Song _song = currentFullyLoadedSong;

        coverDisplay.texture = _song.cover;
        songNameDisplay.text = _song.songName;
        bpmDisplay.text = "BPM: " + _song.bpm;
        lengthDisplay.text = "Duración: " + _song.length;
        genreDisplay.text = "Género: " + _song.genre;
        artistDisplay.text = _song.GetArtists();
        albumDisplay.text = _song.albumName;
        releaseDateDisplay.text = _song.releaseDate;

        foreach (var colorBinder in colorBinders)
        {
            try
            {
                colorBinder.SetColor(_song.averageColor);
            }
            catch { /* Ignored */ }
        }

        foreach (GameObject star in difficultyStars)
            star.SetActive(false);

        for (int i = 0; i < _song.difficulty; i++)
            difficultyStars[i].SetActive(true);

        try
        {
            // The AudioClip converts to bool through Unity's object test, so the three buttons are
            // enabled only when an instrumental clip exists.
            playInstrumentalBTN.interactable = _song.instrumentalTrack;
            editInstrumentalLyricsBTN.interactable = _song.instrumentalTrack;
            saveInstrumentalBTN.interactable = _song.instrumentalTrack;
        }
        catch { /* Ignored */ }

        if (MainMenu.firstButtonHasAlreadyBeenSelected)
            AudioSourceManager.instrumental.PlaySong(_song, true);

        MainMenu.firstButtonHasAlreadyBeenSelected = true;

        yield return null;
    }

    /// <summary>
    /// Swaps the info panel for the error panel and pauses the preview, while still recording the
    /// index as selected.
    /// </summary>
    public void SetErrorSong(int songIndex, string errorMessage)
    {
        currentSelectedSong = songIndex;

        songInfoHolder.SetActive(false);
        errorInfoHolder.SetActive(true);

        songErrorDisplay.text = errorMessage;
        AudioSourceManager.instrumental.AudioSource().Pause();
    }


    public Song GetCurrentSelectedSong()
    {
        return availableSongs[currentSelectedSong];
    }

    public int GetCurrentSelectedSongIndex()
    {
        return currentSelectedSong;
    }

    public Song GetSongByIndex(int index)
    {
        return availableSongs[index];
    }

    /// <summary>
    /// Range with int bounds excludes the upper bound, so the index lies between 0 and Count-1. An
    /// empty list makes the indexer throw.
    /// </summary>
    public Song GetRandomSong()
    {
        return availableSongs[UnityEngine.Random.Range(0, availableSongs.Count)];
    }

    /// <summary>
    /// Exact, case-sensitive match on songName. The first match in list order wins, and the result
    /// is null when nothing matches.
    /// </summary>
    public Song GetSongByName(string songName)
    {
        foreach (Song obj in availableSongs)
        {
            if (obj.songName == songName)
                return obj;
        }
        return null;
    }

    /// <summary>
    /// Matches when the given text contains a song's voiceCommandName, so a longer phrase that
    /// holds the name still finds it. The first song in list order wins, -1 means no match, and a
    /// song with an empty voiceCommandName matches any text.
    /// </summary>
    public int GetSongIndexByName(string songName)
    {
        for (int i = 0; i < availableSongs.Count; i++)
        {
            if (songName.Contains(availableSongs[i].voiceCommandName))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Returns 0 to Count-1, and 0 when the list is empty.
    /// </summary>
    public int GetRandomSongIndex()
    {
        return UnityEngine.Random.Range(0, availableSongs.Count);
    }

    public void ForceReloadSongByIndex(int songIndex)
    {
        generatedButtons[songIndex].ForceLoadSong();
    }

    public void ForceReloadCurrentSelectedSong()
    {
        generatedButtons[currentSelectedSong].ForceLoadSong();
    }

    /// <summary>
    /// Selects each active button that shows this index; if several match, the last one stays
    /// selected.
    /// </summary>
    public void EventSystemSelectSongButton(int index)
    {
        foreach (SongButton songButton in generatedButtons)
        {
            if (songButton.CurrentSong == index && songButton.gameObject.activeInHierarchy)
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(songButton.gameObject);
        }
    }

    /// <summary>
    /// Picks the first active button in list order, which skips buttons that a search has hidden.
    /// </summary>
    public void EventSystemSelectFirstSongButton()
    {
        foreach (SongButton songButton in generatedButtons)
        {
            if (songButton.gameObject.activeInHierarchy)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(songButton.gameObject);
                break;
            }
        }
    }

    /// <summary>
    /// Stops a scan that is still running before starting a new one, so two scans never fill the
    /// lists at the same time.
    /// </summary>
    public void RefreshAvailableSongs()
    {
        if (songLoadCoroutine != null)
        {
            StopCoroutine(songLoadCoroutine);
        }

        songLoadCoroutine = StartCoroutine(_loadSongsOneByOne());
    }

    /// <summary>
    /// Reloads one song through its existing button, without rebuilding the button.
    /// </summary>
    public void RefreshSongByIndex(int songID)
    {
        if (songLoadCoroutine != null)
        {
            Debug.LogWarning("There is already a 'Song Load' coroutine in course. Aborting...");
            return;
        }

        generatedButtons[songID].ForceLoadSong();
    }

    /// <summary>
    /// With bruteForce the button and its Song are rebuilt from disk, and the check for a running
    /// scan is skipped.
    /// </summary>
    public void RefreshSongByIndex(int songID, bool bruteForce)
    {
        if (!bruteForce)
        {
            RefreshSongByIndex(songID);
            return;
        }

        StartCoroutine(_refreshSongInt(songID));
    }

    /// <summary>
    /// After a one-second real-time wait, this destroys the button and song at songID and rereads
    /// the folder list. It takes the folder now at that position as the same song. The new Song and
    /// button are inserted back at songID, so both lists stay aligned. A failed data.txt read sets
    /// canIterateSongs and errorMessage, but the button is still created and asked to load.
    /// </summary>
    IEnumerator _refreshSongInt(int songID)
    {
        yield return new WaitForSecondsRealtime(1f);

        Destroy(generatedButtons[songID].gameObject);
        generatedButtons.RemoveAt(songID);

        availableSongs.RemoveAt(songID);

        String[] dirs = Directory.GetDirectories(MainMenu.songsFolder);

        Song tmpSong = new Song();
        tmpSong.mainPath = dirs[songID];

        availableSongs.Insert(songID, tmpSong);

        try
        {
            string[] fileContent = File.ReadAllLines(tmpSong.mainPath + "/data.txt");

            tmpSong.songName = fileContent[0];
            tmpSong.albumName = fileContent[1];
            tmpSong.releaseDate = fileContent[2];
            tmpSong.artistName = fileContent[3];
            // A BPM line that is not an integer throws, and the outer catch handles it like a
            // missing file.
            tmpSong.bpm = Int32.Parse((fileContent[4]));
            tmpSong.length = fileContent[5];
            tmpSong.genre = fileContent[6];
            tmpSong.voiceCommandName = fileContent[7];
            try { tmpSong.difficulty = int.Parse(fileContent[8]); }
            catch { tmpSong.difficulty = -1; }

            for (int i = (tmpSong.difficulty == -1 ? 8 : 9); i < fileContent.Length; i++)
            {
                tmpSong.guestArtists.Add(fileContent[i]);
            }
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No es posible leer el archivo '" + "data.txt" + "'";
        }


        SongButton tmpSB = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
        // Instantiate appends the button at the end of the display, so this moves it back to its
        // old position.
        tmpSB.transform.SetSiblingIndex(songID);
        tmpSB.SetData(songID);
        generatedButtons.Insert(songID, tmpSB);

        tmpSB.LoadSong();
    }

    public void SelectSearchBar()
    {
        EventSystem.current.SetSelectedGameObject(searchBar.gameObject);
        searchBar.ActivateInputField();
    }

    /// <summary>
    /// An empty query shows every button. Otherwise a button stays active when the query appears in
    /// its song's name or in its artist, with both sides upper-cased; for example, "rock" matches
    /// the artist "Rockers".
    /// </summary>
    public void SearchSong(string terms)
    {
        if (terms == string.Empty)
        {
            foreach (SongButton songButton in generatedButtons)
            {
                songButton.gameObject.SetActive(true);
            }

            return;
        }


        foreach (SongButton songButton in generatedButtons)
        {
            songButton.gameObject.SetActive(GetSongByIndex(songButton.CurrentSong).songName.ToUpper().Contains(terms.ToUpper()) || GetSongByIndex(songButton.CurrentSong).artistName.ToUpper().Contains(terms.ToUpper()));
        }
    }

    /// <summary>
    /// Rereads one song's lyrics: lyrics.json, or an empty holder when the file is absent. Vocals
    /// use "vocals lyrics.json" when present, otherwise the same object as lyrics when lyrics.json
    /// exists, otherwise an empty holder. Read or JSON errors are not caught here, unlike in the
    /// full load.
    /// </summary>
    public void ReloadLyrics(int index)
    {
        // SONG LYRICS (For Vocals as well)
        if (File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
            availableSongs[index].lyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(availableSongs[index].mainPath + "/lyrics.json"));
        else
            availableSongs[index].lyrics = new LyricsHolder();

        if (File.Exists(availableSongs[index].mainPath + "/vocals lyrics.json"))
            availableSongs[index].vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(availableSongs[index].mainPath + "/vocals lyrics.json"));
        else if (File.Exists(availableSongs[index].mainPath + "/lyrics.json"))
            availableSongs[index].vocalsLyrics = availableSongs[index].lyrics;
        else
            availableSongs[index].vocalsLyrics = new LyricsHolder();
    }

    /// <summary>
    /// True when the previous button is Loaded and the next one is Idle, which puts this index at
    /// the edge where sequential loading stopped. Both neighbours are indexed, so index must be at
    /// least 1 and below Count-1.
    /// </summary>
    public bool IsResumeLoadCandidate(int index)
    {
        if (generatedButtons[index - 1].CurrentState == SongState.Loaded && generatedButtons[index + 1].CurrentState == SongState.Idle)
            return true;

        return false;
    }

    /// <summary>
    /// Refills the pool with every current index, from 0 to Count-1.
    /// </summary>
    public void ResetRandomSongs()
    {
        availableRandomSongs.Clear();

        for (int i = 0; i < availableSongs.Count; i++)
        {
            availableRandomSongs.Add(i);
        }
    }

    #region BUTTONS

    /// <summary>
    /// The button that opens the folder is shown only when allowFolderOpen is true.
    /// </summary>
    void OpenErrorMessageAtSongRefresh(string errorMessage, bool allowFolderOpen = true)
    {
        corruptSongWarnHolder.SetActive(true);
        corruptSongNameDisplay.text = currentSongInLoadFolderName;
        corruptSongErrorMessageDisplay.text = errorMessage;
        openCorruptSongBTN.gameObject.SetActive(allowFolderOpen);
    }

    List<string> songsToSkipFromLoad = new List<string>();
    /// <summary>
    /// Records the folder name, lets the load continue, and hides the panel.
    /// </summary>
    public void SkipCorruptSong()
    {
        songsToSkipFromLoad.Add(currentSongInLoadFolderName);

        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }

    /// <summary>
    /// Lets the load continue and hides the panel without recording anything.
    /// </summary>
    public void ReloadCorruptSong()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
    }

    /// <summary>
    /// Passes the plain folder path straight to Application.OpenURL.
    /// </summary>
    public void OpenCorruptSongFolder()
    {
        Application.OpenURL(corruptSongPath);
    }

    /// <summary>
    /// Deletes the folder and everything under it from disk. The lists keep its entry until the
    /// next scan.
    /// </summary>
    public void DeleteCorruptSongFolder()
    {
        canIterateSongs = true;
        corruptSongWarnHolder.SetActive(false);
        Directory.Delete(corruptSongPath, true);
        ToastNotification.Show("Canción ELIMINADA", ToastNotification.NotificationType.Message);
    }

    #endregion

    #region SONG ACQUISITION_

    /// <summary>
    /// Loads an MP3 through UnityWebRequestMultimedia and passes the clip to callback. On a request
    /// error it sets canIterateSongs and errorMessage and returns without calling callback, so the
    /// caller's clip field stays as it was. The streamAudio and compressed flags are set after the
    /// request completes and before the clip is read.
    /// </summary>
    IEnumerator GetAudioFileAsync(string path, string clipName, Action<AudioClip> callback)
    {
        UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.MPEG);
        yield return request.SendWebRequest();

        if (request.error != null && request.error != String.Empty)
        {
            canIterateSongs = false;
            errorMessage = "No se pudo leer el archivo '" + clipName + "'";
            yield break;
        }

        ((DownloadHandlerAudioClip)request.downloadHandler).streamAudio = true;
        ((DownloadHandlerAudioClip)request.downloadHandler).compressed = false;

        callback(((DownloadHandlerAudioClip)request.downloadHandler).audioClip);
    }

    /// <summary>
    /// Waits one frame, and then until MainMenu.songsFolder is set if it is still empty. It then
    /// clears the old buttons and songs and rebuilds them. The Song holding mainPath is added
    /// before data.txt is read, so indices stay aligned even for an unreadable folder. That folder
    /// gets an error button that is never given an index through SetData.
    /// </summary>
    IEnumerator _loadSongsOneByOne()
    {
        yield return new WaitForEndOfFrame();

        if (string.IsNullOrEmpty(MainMenu.songsFolder))
            yield return new WaitUntil(() => !string.IsNullOrEmpty(MainMenu.songsFolder));

        isReady = false;

        canIterateSongs = true;

        foreach (SongButton obj in generatedButtons)
        {
            Destroy(obj.gameObject);
        }

        availableSongs.Clear();

        generatedButtons.Clear();

        string[] dirs = System.IO.Directory.GetDirectories(MainMenu.songsFolder);
        if (dirs.Length == 0)
        {
            isReady = true;
            songsCountDisplay.text = "0 canciones";
        }
        else
        {
            for (int i = 0; i < dirs.Length; i++)
            {
                Song tmpSong = new Song();
                tmpSong.mainPath = dirs[i];
                availableSongs.Add(tmpSong);

                try
                {
                    string[] fileContent = System.IO.File.ReadAllLines(tmpSong.mainPath + "/data.txt");

                    tmpSong.songName = fileContent[0];
                    // Only name and artist are read here, the two fields SearchSong compares; the
                    // other fields are filled by a full load.
                    tmpSong.artistName = fileContent[3];
                }
                catch
                {
                    SongButton tmpSB_ERROR = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
                    tmpSB_ERROR.MarkAsError("No se pudo leer la información básica (.TXT) de la canción. Error en formato, archivo corrupto o inexistente.");
                    generatedButtons.Add(tmpSB_ERROR);
                    continue;
                }

                SongButton tmpSB = Instantiate(songButtonTemplate, songsListDisplay).GetComponent<SongButton>();
                tmpSB.SetData(i);
                tmpSB.SetSongState(SongState.Idle);

                generatedButtons.Add(tmpSB);
            }

            yield return new WaitForEndOfFrame();

            isReady = true;

            // N0 adds group separators, so 1234 shows as "1,234" under an English culture, and a
            // count of 1 takes the singular word.
            songsCountDisplay.text = availableSongs.Count.ToString("N0") + (availableSongs.Count == 1 ? " canción" : " canciones");

            ResetRandomSongs();

            foreach (SongButton sb in generatedButtons)
            {
                sb.LoadSong();
                // A button that never reaches Loaded or Error stalls the rest of the scan.
                yield return new WaitUntil(() => sb.CurrentState == SongState.Loaded || sb.CurrentState == SongState.Error);
            }

            if (autoScroller)
            {
                autoScroller.GetChildren();
            }

            songLoadCoroutine = null;
        }

    }

    /// <summary>
    /// Runs on current, so Awake must have run first. With fullLoad false the load stops after
    /// data.txt. The callback receives either the Song with an empty error text, or null with an
    /// error text.
    /// </summary>
    public static void LoadSongFromPath(string path, Action<Song, string> callback, bool fullLoad)
    {
        current.StartCoroutine(current._getSongFromPath(path, callback, fullLoad));
    }

    /// <summary>
    /// Song from the most recent successful full load. _setCurrentSelectedSong displays it, and the
    /// visibility pass treats its album specially.
    /// </summary>
    public static Song currentFullyLoadedSong;
    IEnumerator _getSongFromPath(string path, Action<Song, string> callback, bool fullLoad)
    {
        Song tmpSong = new Song();
        tmpSong.mainPath = path;

        // Set before any read, so the panel's open and delete buttons target this folder whichever
        // later step fails.
        corruptSongPath = path;
        currentSongInLoadFolderName = new DirectoryInfo(path).Name;

        canIterateSongs = true;

        try
        {
            string[] fileContent = System.IO.File.ReadAllLines(path + "/data.txt");
            tmpSong.songName = fileContent[0];
            tmpSong.albumName = fileContent[1];
            tmpSong.releaseDate = fileContent[2];
            tmpSong.artistName = fileContent[3];
            tmpSong.bpm = Int32.Parse(fileContent[4]);
            tmpSong.length = fileContent[5];
            tmpSong.genre = fileContent[6];
            tmpSong.voiceCommandName = fileContent[7];
            try { tmpSong.difficulty = int.Parse(fileContent[8]); }
            catch { tmpSong.difficulty = -1; }

            for (int i = (tmpSong.difficulty == -1 ? 8 : 9); i < fileContent.Length; i++)
            {
                tmpSong.guestArtists.Add(fileContent[i]);
            }
        }
        catch
        {
            canIterateSongs = false;
            errorMessage = "No es posible leer el archivo '" + "data.txt" + "'";
        }

        if (!canIterateSongs)
        {
            callback(null, "No se pudo leer la información básica (.TXT) de la canción. Error en formato, archivo corrupto o inexistente.");
            yield break;
        }

        // The cached texture for the album is used first; otherwise cover.jpg is read through WWW
        // and the new texture is cached under the album name. A frame-end wait comes before each
        // average-color computation.
        if (fullLoad)
        {
            // Texture2D converts to bool through Unity's existence test, so a destroyed cached
            // texture counts as missing.
            if (GetCachedCover(tmpSong.albumName))
            {
                tmpSong.cover = GetCachedCover(tmpSong.albumName);
                yield return new WaitForEndOfFrame();
                tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1f);
            }
            else if (File.Exists(path + "/cover.jpg"))
            {
                WWW www = new WWW("file://" + path + "/cover.jpg");
                yield return www;

                if (www.error == null || www.error == String.Empty)
                {
                    tmpSong.cover = www.texture;
                    yield return new WaitForEndOfFrame();
                    tmpSong.averageColor = MainMenu.current.AverageColorFromTexture(tmpSong.cover, 1f);
                    cachedCovers[tmpSong.albumName] = tmpSong.cover;
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "No se pudo leer el archivo '" + "cover.jpg" + "'";
                }
            }
            else
            {
                canIterateSongs = false;
                errorMessage = "Falta el archivo '" + "cover.jpg" + "'";
            }

            if (!canIterateSongs)
            {
                callback(null, "No se pudo abrir la portada (.PNG) de la canción. Archivo corrupto o inexistente.");
                yield break;
            }

            // The tracks are loaded one after another. When song.mp3 is absent, the song clip
            // reuses the instrumental clip, or stays null if that is also absent, and the check
            // that follows rejects a song with neither.
            if (File.Exists(path + "/instrumental.mp3"))
                yield return StartCoroutine(GetAudioFileAsync(path + "/instrumental.mp3", "instrumental.mp3", (AudioClip aud) => { tmpSong.instrumentalTrack = aud; }));

            if (File.Exists(path + "/song.mp3"))
                yield return StartCoroutine(GetAudioFileAsync(path + "/song.mp3", "song.mp3", (AudioClip aud) => { tmpSong.song = aud; }));
            else
                tmpSong.song = tmpSong.instrumentalTrack;

            if (tmpSong.instrumentalTrack == null && tmpSong.song == null)
            {
                canIterateSongs = false;
                errorMessage = "La canción no cuenta con archivos de audio.";
            }

            if (!canIterateSongs)
            {
                callback(null, "No se pudo abrir el audio (.MP3) de la canción. Archivo corrupto o inexistente.");
                yield break;
            }

            // SONG LYRICS (For Vocals as well)
            try
            {
                // When lyrics.json is absent, lyrics keeps the Song's default value, and the
                // vocals holder set here is replaced by the next block. Any read or JSON error
                // falls into the catch.
                if (File.Exists(path + "/lyrics.json"))
                    tmpSong.lyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(path + "/lyrics.json"));
                else
                    tmpSong.vocalsLyrics = new LyricsHolder();

                if (File.Exists(path + "/vocals lyrics.json"))
                    tmpSong.vocalsLyrics = JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(path + "/vocals lyrics.json"));
                else if (File.Exists(path + "/lyrics.json"))
                    tmpSong.vocalsLyrics = tmpSong.lyrics;
                else
                    tmpSong.vocalsLyrics = new LyricsHolder();
            }
            catch
            {
                canIterateSongs = false;
                errorMessage = "No se pudieron leer las letras de la canción.";
            }

            if (!canIterateSongs)
            {
                callback(null, "No se pudo leer la letra (.JSON) de la canción. Error en formato JSON, archivo corrupto o inexistente.");
                yield break;
            }

            // Set only after every full-load step has succeeded, and before the callback runs.
            currentFullyLoadedSong = tmpSong;
        }

        callback(tmpSong, string.Empty);
        yield return null;
    }

    public void ForceSetSelectedSongCover(Texture cover)
    {
        coverDisplay.texture = cover;
    }

    /// <summary>
    /// Each call cancels the pending check and schedules a new one for a second later, so a burst
    /// of calls produces one check, one second after the last call.
    /// </summary>
    public void RequestCheckVisibility()
    {
        CancelInvoke(nameof(PerformSongVisibilityCheck));
        Invoke(nameof(PerformSongVisibilityCheck), 1f);
    }

    /// <summary>
    /// Restarts the pass, so only one visibility pass runs at a time.
    /// </summary>
    public void PerformSongVisibilityCheck()
    {
        if (songVisibilityCoroutine != null)
            StopCoroutine(songVisibilityCoroutine);

        songVisibilityCoroutine = StartCoroutine(_doVisibilityCheck());
    }

    /// <summary>
    /// Walks every button in order. A visible button gets SetVisibilityChanges, and the pass waits
    /// until it leaves Loading and then one more frame, so visible buttons are handled one at a
    /// time. A hidden button after the first visible one is updated only when IsAlbumVisible is
    /// false for it. A hidden button before any visible one is updated unless it shares the album
    /// of currentFullyLoadedSong.
    /// </summary>
    IEnumerator _doVisibilityCheck()
    {
        bool foundOneVisible = false;
        visibleSongs.Clear();
        visibleSongs = new List<int>();

        for (int i = 0; i < generatedButtons.Count; i++)
        {
            generatedButtons[i].CheckIfVisible();

            if (generatedButtons[i].isVisible)
            {
                generatedButtons[i].SetVisibilityChanges();
                foundOneVisible = true;
                visibleSongs.Add(i);
                yield return new WaitUntil(() => generatedButtons[i].CurrentState != SongState.Loading);
                yield return null;
            }
            else if (foundOneVisible)
            {
                if (!IsAlbumVisible(i))
                    generatedButtons[i].SetVisibilityChanges();
            }
            else if (currentFullyLoadedSong == null || currentFullyLoadedSong.albumName != availableSongs[i].albumName)
                generatedButtons[i].SetVisibilityChanges();
        }

        songVisibilityCoroutine = null;
    }

    /// <summary>
    /// True when a song already in visibleSongs shares this song's album, or when
    /// currentFullyLoadedSong has that album. The second test sits inside the loop, so with
    /// visibleSongs empty the result is false even for the loaded album.
    /// </summary>
    public bool IsAlbumVisible(int songIndex)
    {
        foreach (int index in visibleSongs)
        {
            if (availableSongs[index].albumName == availableSongs[songIndex].albumName || (currentFullyLoadedSong != null && currentFullyLoadedSong.albumName == availableSongs[songIndex].albumName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The local coroutine waits for isLoadingCover to clear, plus one frame, then holds the flag
    /// while it takes the cached album texture or reads cover.jpg and caches it. When the file is
    /// missing or unreadable, it sets canIterateSongs and errorMessage and passes callback the
    /// song's current cover, which may be null. The callback runs before the flag is released.
    /// </summary>
    public void GetSongCover(int songIndex, Action<Texture2D> callback)
    {
        StartCoroutine(_loadSongCover());

        IEnumerator _loadSongCover()
        {
            yield return new WaitUntil(() => !isLoadingCover);
            yield return null;

            isLoadingCover = true;

            if (GetCachedCover(availableSongs[songIndex].albumName))
            {
                availableSongs[songIndex].cover = GetCachedCover(availableSongs[songIndex].albumName);
                yield return new WaitForEndOfFrame();
                availableSongs[songIndex].averageColor = MainMenu.current.AverageColorFromTexture(availableSongs[songIndex].cover, 1f);
            }
            else if (File.Exists(availableSongs[songIndex].mainPath + "/cover.jpg"))
            {
                WWW www = new WWW("file://" + availableSongs[songIndex].mainPath + "/cover.jpg");
                yield return www;

                if (www.error == null || www.error == String.Empty)
                {
                    availableSongs[songIndex].cover = www.texture;
                    yield return new WaitForEndOfFrame();

                    availableSongs[songIndex].averageColor = MainMenu.current.AverageColorFromTexture(availableSongs[songIndex].cover, 1f);
                    cachedCovers[availableSongs[songIndex].albumName] = availableSongs[songIndex].cover;
                }
                else
                {
                    canIterateSongs = false;
                    errorMessage = "No se pudo leer el archivo '" + "cover.jpg" + "'";
                }

                www = null;
            }
            else
            {
                canIterateSongs = false;
                errorMessage = "Falta el archivo '" + "cover.jpg" + "'";
            }

            callback(availableSongs[songIndex].cover);

            isLoadingCover = false;
        }
    }

    /// <summary>
    /// Acts only when the song's album has a cached texture: it destroys the song's cover, drops
    /// its reference and removes the album entry. Other songs that took the same texture now refer
    /// to a destroyed object. When the call does not come from a SongButton, the matching button's
    /// DisposeCover is called as well.
    /// </summary>
    public void DisposeSongCover(int songIndex, bool calledFromSongButton)
    {
        if (GetCachedCover(availableSongs[songIndex].albumName))
        {
            Destroy(availableSongs[songIndex].cover);
            availableSongs[songIndex].cover = null;
            cachedCovers.Remove(availableSongs[songIndex].albumName);

            if (!calledFromSongButton)
                generatedButtons[songIndex].DisposeCover(false);
        }
    }

    /// <summary>
    /// Returns null when the album has no entry, and a null albumName makes ContainsKey throw.
    /// </summary>
    Texture2D GetCachedCover(string albumName)
    {
        if (cachedCovers.ContainsKey(albumName))
            return cachedCovers[albumName];

        return null;
    }

    #endregion
    #region OPEN IN FILE BROWSER

    /// <summary>
    /// Builds arguments for the macOS open command: a folder is opened as is, and any other path
    /// gets -R so its enclosing folder is shown with the item selected. For example, the folder
    /// /Music/A becomes "/Music/A" in quotes, while /Music/A/cover.jpg becomes -R
    /// "/Music/A/cover.jpg". A Win32Exception from Process.Start is caught.
    /// </summary>
    static void OpenInMacFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;

        // try mac
        string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

        if (System.IO.Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        if (!macPath.StartsWith("\"")) // mac linux at least doesn't like when there are no quotes around the path (e.g. the /root/ in /"root"/), this also means that you can't open a folder with quotes in it's name, but you should really not be doing that anyway
        {
            macPath = "\"" + macPath;
        }

        if (!macPath.EndsWith("\""))
        {
            macPath = macPath + "\"";
        }

        string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

        try
        {
            System.Diagnostics.Process.Start("open", arguments);
        }
        catch (Win32Exception e)
        {
            // tried to open mac finder in windows
            e.HelpLink = "";
        }
    }

    /// <summary>
    /// Converts slashes to backslashes and passes /root, for a folder or /select, for any other
    /// path, so C:/Songs/A as a folder becomes /root,C:\Songs\A. A Win32Exception from
    /// Process.Start is caught.
    /// </summary>
    static void OpenInWinFileBrowser(string path)
    {
        bool openInsidesOfFolder = false;

        // try windows
        string winPath = path.Replace("/", "\\"); // windows explorer doesn't like forward slashes

        if (System.IO.Directory.Exists(winPath)) // if path requested is a folder, automatically open insides of that folder
        {
            openInsidesOfFolder = true;
        }

        try
        {
            System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
        }
        catch (Win32Exception e)
        {
            // tried to open win explorer in mac
            e.HelpLink = "";
        }
    }

    /// <summary>
    /// Tries both launchers in turn. On each platform, the launcher the system lacks throws a
    /// Win32Exception, which its helper catches.
    /// </summary>
    public static void OpenInFileBrowser(string path)
    {
        OpenInWinFileBrowser(path);
        OpenInMacFileBrowser(path);
    }
}
#endregion
