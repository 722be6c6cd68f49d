// One test per job of the program (shared/JOBS.md), run from the start as a user runs it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Karaoke;

/// <summary>
/// Each test builds its own Karaoke in a using block and drives the program with command strings,
/// answering a file dialog with the path placed right after the command that opens it; checks then
/// read fields by dotted paths through Get and Text.
/// </summary>
public class JobTests
{
    [Fact]
    public void Job01_Start()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        // The arguments after artist and title are album, lyrics, difficulty and guests, as Job03
        // and Job05 bear out; the guest Carla is what makes the button read "Beto ft. Carla".
        k.Song("Beto", "Dos", "Otro", null, "2", "Carla");

        // Prefs without a songs folder: the first dialog is cancelled and opens again.
        Directory.CreateDirectory(k.Root + "/data");
        File.WriteAllText(k.Root + "/data/prefs.json", "{}");
        // The empty answer cancels the first folder dialog, the songs folder answers the one that
        // opens again, and two seconds let both songs reach Loaded before the screen is printed.
        string shown = k.Run("", "wait 0.02", k.Songs, "wait 2", "show");
        Has(shown, "[Diálogo] Selecciona un lugar para guardar y cargar canciones", "Jukebox.songsCountDisplay: 2 canciones",
            "SongButton.songNameDisplay: Uno", "SongButton.artistNameDisplay: Beto ft. Carla", "MainMenu.versionDisplay: v" + Application.version);
        // The chosen folder is saved to prefs, which is what lets the second run start without a
        // dialog.
        Assert.Contains("\"SongsFolder\"", File.ReadAllText(k.Root + "/data/prefs.json"));
        Assert.All(Get<List<SongButton>>("Jukebox.generatedButtons"), b => Assert.Equal(SongState.Loaded, b.CurrentState));
        Assert.True(Audio.isPlaying);
        // With nothing selected, the menu plays the instrumental track of a fully loaded song.
        Assert.Same(Jukebox.currentFullyLoadedSong.instrumentalTrack, Audio.clip);

        // Run again, the program reads SongsFolder from prefs.json, so no dialog shows and the
        // same two songs load.
        shown = k.Run("wait 2", "show");
        Assert.DoesNotContain("[Diálogo]", shown);
        Assert.Equal(k.Songs, MainMenu.songsFolder);
        Assert.Contains("Jukebox.songsCountDisplay: 2 canciones", shown);
    }

    [Fact]
    public void Job02_StartGame()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        k.Song("Beto", "Dos");
        k.Song("Eva", "Tres");

        // Again while the random pick is the first song, which the first button would also give.
        for (int run = 0, chosen = 0; run < 20 && chosen == 0; run++)
        {
            // Each pass first checks that nothing is selected (-1) before Return; a pick of 0
            // keeps the loop going because the first button would give the same result, and any
            // other pick, say 2, ends it after that pass.
            k.Run("wait 2");
            Assert.Equal(-1, Get<int>("Jukebox.currentSelectedSong"));
            string shown = k.Do("key Return", "wait 0.5", "show");
            chosen = Get<int>("MainMenu.chosenRandomSong");
            Assert.Equal(chosen, Get<int>("Jukebox.currentSelectedSong"));
            // Return both selects the randomly chosen song and moves the UI selection onto that
            // song's button.
            Assert.Equal(chosen, EventSystem.current.currentSelectedGameObject.GetComponent<SongButton>().CurrentSong);
            Assert.Contains("Jukebox.songNameDisplay: " + Jukebox.current.availableSongs[chosen].songName, shown);
        }
    }

    [Fact]
    public void Job03_SelectSong()
    {
        using var k = new Karaoke();
        string uno = k.Song("Ana", "Uno"), dos = k.Song("Beto", "Dos", "Disco", null, "4", "Carla", "Dani"), rota = k.Song("Eva", "Rota");
        // The artist line says Eve while the folder is "Eva - Rota", so the name read from
        // data.txt no longer matches its folder; that mismatch is the error checked below.
        File.WriteAllText(rota + "/data.txt", "Rota\nA\n2020\nEve\n120\n3:00\nPop\nrota\n");

        // Picking Uno and then Dos checks that the later pick replaces the earlier one.
        string shown = k.Play(Pick(k.Index(uno)), Pick(k.Index(dos)), "show");
        Assert.Equal(k.Index(dos), Get<int>("Jukebox.currentSelectedSong"));
        // BPM 120, length 3:00, genre Pop and year 2020 are the values songs get when none are
        // given, as Job06's data.txt also shows; the cover is an 8 by 8 image.
        Has(shown, "Jukebox.songNameDisplay: Dos", "Jukebox.bpmDisplay: BPM: 120", "Jukebox.lengthDisplay: Duración: 3:00", "Jukebox.genreDisplay: Género: Pop",
            "Jukebox.artistDisplay: Beto ft. Carla, Dani", "Jukebox.albumDisplay: Disco", "Jukebox.releaseDateDisplay: 2020", "Jukebox.coverDisplay: [8x8]");
        Assert.Equal(4, Get<GameObject[]>("Jukebox.difficultyStars").Count(s => s.activeSelf));
        Assert.True(Get<bool>("Jukebox.playInstrumentalBTN.interactable"));
        // Near compares with a tolerance, so values such as 200/255 need not match to the last
        // bit.
        Near(new Color(200 / 255f, 100 / 255f, 50 / 255f), Get<Color>("BackgroundColor.background.color"));
        // A selected song plays its full song track, not the instrumental heard with nothing
        // selected.
        Assert.Same(Jukebox.currentFullyLoadedSong.song, Audio.clip);
        Assert.True(Audio.isPlaying);

        // A song whose folder and name disagree hides its details, shows the error and stops the
        // preview.
        shown = k.Do(Pick(k.Index(rota)), "show");
        Assert.False(Get<GameObject>("Jukebox.songInfoHolder").activeSelf);
        Assert.Contains("Jukebox.songErrorDisplay: El nombre de la carpeta contenedora no coincide con el nombre de la canción", shown);
        Assert.False(Audio.isPlaying);
    }

    [Fact]
    public void Job04_Search()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        k.Song("Beto", "Dos");
        k.Song("Ana", "Tres");

        // Substring(28) cuts the 28-character prefix "SongButton.songNameDisplay: "; sorting keeps
        // the checks free of the buttons' order.
        string[] Names(string shown) => shown.Split('\n').Where(l => l.StartsWith("SongButton.songNameDisplay: ")).Select(l => l.Substring(28)).Order().ToArray();
        // Search ignores case and matches artists as well as titles: "uNO" finds Uno only, "ANA"
        // finds both of Ana's songs, and an empty bar lists all three.
        Assert.Equal(["Uno"], Names(k.Run("wait 2", "type Jukebox.searchBar uNO", "show")));
        Assert.Equal(["Tres", "Uno"], Names(k.Do("type Jukebox.searchBar ANA", "show")));
        Assert.Equal(["Dos", "Tres", "Uno"], Names(k.Do("type Jukebox.searchBar", "show")));
    }

    [Fact]
    public void Job05_CreateSong()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno", "Album", null, "3", "Beto");

        // Each Request command opens a file dialog that the path after it answers; AddGuest makes
        // the guest field that is typed into next.
        string shown = k.Play("call MainMenu OpenMetadataMenu false", "type MainMenu.songNameInput Nueva", "type MainMenu.artistInput Zoe",
            "type MainMenu.BPMInput 95", "type MainMenu.lengthInput 4:10", "type MainMenu.genreInput Rock", "type MainMenu.albumInput Disco",
            "type MainMenu.releaseInput 2024", "type MainMenu.voiceCommandInput nueva", "call MainMenu SetDifficulty 4", "call MainMenu AddGuest",
            "type MainMenu.generatedGuestField[0].inputField Invitado", "call MainMenu RequestCoverFile", Cover, "call MainMenu RequestInstrumentalAudio", Mp3,
            "call MainMenu RequestSongAudio", Mp3, "call MainMenu SaveMetadata", "wait 2", "show");
        // A new song gets a folder named "artist - title" inside the songs folder.
        string made = k.Songs + "/Zoe - Nueva";
        // data.txt holds one value a line: title, album, year, artist, BPM, length, genre, voice
        // command, difficulty, then one line per guest.
        Assert.Equal("Nueva\nDisco\n2024\nZoe\n95\n4:10\nRock\nnueva\n4\nInvitado\n", File.ReadAllText(made + "/data.txt"));
        Assert.Equal(File.ReadAllBytes(Cover), File.ReadAllBytes(made + "/cover.jpg"));
        Assert.Equal(File.ReadAllBytes(Mp3), File.ReadAllBytes(made + "/instrumental.mp3"));
        Assert.Equal(File.ReadAllBytes(Mp3), File.ReadAllBytes(made + "/song.mp3"));
        // Two songs: the one made here and Uno, made before the run.
        Has(shown, "Jukebox.songsCountDisplay: 2 canciones", "SongButton.artistNameDisplay: Zoe ft. Invitado");
    }

    [Fact]
    public void Job06_EditSong()
    {
        using var k = new Karaoke();
        // Renaming Uno to Una moves the song to a new folder named "Ana - Una".
        string old = k.Song("Ana", "Uno", "Album", null, "3", "Beto"), cover = k.Root + "/nueva.jpg", song = k.Songs + "/Ana - Una";
        // The new cover is the old one plus 16 zero bytes, so the byte comparison below can tell
        // it from the cover already in the folder.
        File.WriteAllBytes(cover, File.ReadAllBytes(Cover).Concat(new byte[16]).ToArray());

        Has(k.Play("call MainMenu OpenMetadataMenu true", "show"), "MainMenu.songNameInput: Uno", "MainMenu.artistInput: Ana", "MainMenu.BPMInput: 120",
            "MainMenu.albumInput: Album", "MainMenu.voiceCommandInput: uno");
        Assert.Equal("Beto", Text("MainMenu.generatedGuestField[0].inputField"));
        Assert.Equal(3, Get<GameObject[]>("MainMenu.difficultyStars").Count(s => s.activeSelf));

        string shown = k.Do("type MainMenu.songNameInput Una", "type MainMenu.BPMInput 128", "call MainMenu SetDifficulty 5",
            "call MainMenu RequestCoverFile", cover, "call MainMenu SaveMetadata", "wait 2", "show");
        // The old folder is gone: the song moved rather than being copied.
        Assert.False(Directory.Exists(old));
        // Only title, BPM and difficulty were edited; every other line keeps what Uno had.
        Assert.Equal("Una\nAlbum\n2020\nAna\n128\n3:00\nPop\nuno\n5\nBeto\n", File.ReadAllText(song + "/data.txt"));
        Assert.Equal(File.ReadAllBytes(cover), File.ReadAllBytes(song + "/cover.jpg"));
        // Files not replaced in the edit, such as song.mp3, come along to the new folder.
        Assert.Equal(File.ReadAllBytes(Mp3), File.ReadAllBytes(song + "/song.mp3"));
        Assert.Contains("SongButton.songNameDisplay: Una", shown);
    }

    [Fact]
    public void Job07_CustomizeBackground()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno", "Album", Lines(("hola", 1, 2))), image = k.Root + "/fondo.jpg";
        File.Copy(Cover, image);

        // Two colours are typed without "#" and two with it; all four are saved with it.
        k.Play("call MainMenu OpenCustomizationMenu", "call MainMenu RequestBackgroundFile", image, "type MainMenu.backgroundColorInput FF0000",
            "type MainMenu.overlayColorInput #0000FF", "type MainMenu.lyricsColorInput 00FF00", "type MainMenu.metadataColorInput #FFFF00",
            "call MainMenu.overlayDropdown set_value 2", "call MainMenu.backgroundOpacitySlider set_value 0.5",
            "call MainMenu.overlayOpacitySlider set_value 0.25", "call MainMenu.gradientOpacitySlider set_value 0.75", "call MainMenu SaveCustomization");
        Assert.Equal(File.ReadAllBytes(Cover), File.ReadAllBytes(song + "/background.jpg"));
        CustomBackground saved = JsonUtility.FromJson<CustomBackground>(File.ReadAllText(song + "/customization.cbg"));
        Assert.Equal(("#FF0000", "#0000FF", "#00FF00", "#FFFF00"), (saved.backgroundTintColor, saved.overlayTintColor, saved.lyricsColor, saved.metadataColor));
        Assert.Equal((2, 0.5f, 0.25f, 0.75f), (saved.overlayIndex, saved.backgroundOpacity, saved.overlayOpacity, saved.gradientOpacity));

        k.Play("call MainMenu StartKaraoke false", "wait 1");
        // Width 8 is that of the cover image copied in as the background.
        Assert.Equal(8, Get<Texture>("MainMenu.backgroundDisplay.texture").width);
        // The background opacity of 0.5 ends up as the alpha of the red tint, and the overlay's
        // 0.25 as that of the blue one.
        Near(new Color(1, 0, 0, 0.5f), Get<Color>("MainMenu.backgroundDisplay.color"));
        Near(new Color(0, 0, 1, 0.25f), Get<Color>("MainMenu.overlayDisplay.color"));
        Near(0.75f, Get<Color>("MainMenu.gradientDisplay.color").a);
        Near(new Color(0, 1, 0, 1), Get<Color>("MainMenu.currentLyricsDisplay.color"));
        Near(new Color(1, 1, 0, 1), Get<Color>("MainMenu.songNameDisplay.color"));
        // Overlay index 2 from the dropdown picks the third of the available overlay sprites.
        Assert.Same(Get<Sprite[]>("MainMenu.availableOverlays")[2], Get<Sprite>("MainMenu.overlayDisplay.sprite"));

        k.Do("call MainMenu SetDefaultBackground");
        // SetDefaultBackground drops the image and returns to a black background, a black overlay
        // at 0.1 alpha, white lyrics and "#000000" in the colour field.
        Assert.Null(Get<Texture>("MainMenu.backgroundDisplay.texture"));
        Near(Color.black, Get<Color>("MainMenu.backgroundDisplay.color"));
        Near(new Color(0, 0, 0, 0.1f), Get<Color>("MainMenu.overlayDisplay.color"));
        Near(Color.white, Get<Color>("MainMenu.currentLyricsDisplay.color"));
        Assert.Equal("#000000", Text("MainMenu.backgroundColorInput"));
    }

    [Fact]
    public void Job08_LyricsEditor()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno", "Album", Lines(("uno", 0, 1), ("dos", 1, 2)));

        // The editor opens with uno and dos; a third field gets tres, deleting field 0 leaves dos,
        // tres, and moving field 1 up gives tres, dos. The waits let the fields settle between
        // steps.
        k.Play("call MainMenu OpenLyricsEditor false", "wait 1", "call MainMenu CreateLyric", "type MainMenu.generatedLyricFields[2].inputField tres",
            "call MainMenu.generatedLyricFields[0].deleteButton.onClick Invoke", "wait 0.1", "call MainMenu.generatedLyricFields[1].moveUpButton.onClick Invoke",
            "wait 0.5", "call MainMenu SaveSmartLyrics");
        List<Lyric> saved = Read(song + "/lyrics.json").lyrics;
        Assert.Equal(["tres", "dos"], saved.Select(l => l.lyric));
        // dos keeps the 1 to 2 second times it had before the edits.
        Assert.Equal((1f, 2f), (saved[1].showAt, saved[1].hideAt));

        // Opened with true, the editor works on the vocals lyrics: the clipboard text becomes two
        // lines, is saved to the vocals file, then copied over to lyrics.json.
        k.Do("call MainMenu CloseLyricsEditor", "wait 1", "call MainMenu OpenLyricsEditor true", "wait 1", "clipboard a\\nb (c)",
            "call MainMenu LyricsSmartPaste", "call MainMenu SaveSmartLyrics", "call MainMenu CopyLyrics true");
        Assert.Equal(["a", "b (c)"], Read(song + "/vocals lyrics.json").lyrics.Select(l => l.lyric));
        // CopyLyrics true makes lyrics.json an exact copy of the vocals file.
        Assert.Equal(File.ReadAllText(song + "/vocals lyrics.json"), File.ReadAllText(song + "/lyrics.json"));
    }

    [Fact]
    public void Job09_KaraokePreview()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno", "Album", Lines(("hola (sí)", 0.5f, 1.5f), ("dos", 1.5f, 2.5f), ("tres", 2.5f, 3.5f)));

        k.Play("call MainMenu StartKaraoke false");
        k.Sing();
        // At 0.3 s in, the first line, due at 0.5 s, isn't shown yet, though the title is.
        Assert.Contains("MainMenu.songNameDisplay: Uno", k.Do("wait 0.3", "show"));
        Assert.Equal("", Text("MainMenu.currentLyricsDisplay"));
        // About a second in, "hola" shows with its bracketed part faded by the alpha tags, and the
        // next two lines wait below it.
        Has(k.Do("wait 0.7", "show"), "MainMenu.currentLyricsDisplay: hola <alpha=#99>(sí)<alpha=#FF>", "MainMenu.nextLyricsDisplay: dos",
            "MainMenu.nextNextLyricsGhostDisplay: tres");
        // The bar fills in proportion to song time over clip length, within 0.001.
        Near(MainMenu.current.GetCurrentSongTime() / Audio.clip.length, Get<float>("MainMenu.progressBar.fillAmount"), 0.001f);
        // Another second on, at about 2 s, the second line (1.5 to 2.5 s) is current.
        Assert.Contains("MainMenu.currentLyricsDisplay: dos", k.Do("wait 1", "show"));

        // The first MuteUnmute stops the audio; the second brings it back.
        k.Do("call MainMenu MuteUnmute");
        Assert.False(Audio.isPlaying);
        k.Do("call MainMenu MuteUnmute", "wait 2.5");
        // Waiting 2.5 s more runs past the last line's end at 3.5 s: singing stops, the song list
        // comes back from the right and the lyric line is emptied.
        Assert.False(MainMenu.current.IsSinging());
        Assert.Equal("FromRight", Get<Animator>("MainMenu.songsListingMenu").LastTrigger);
        Assert.Equal("", Text("MainMenu.currentLyricsDisplay"));

        k.Do("call MainMenu StartKaraoke false");
        k.Sing();
        Assert.True(Audio.isPlaying);
        // LeftArrow during singing leaves the karaoke the same way, before the lyrics end.
        k.Do("wait 0.5", "key LeftArrow", "wait 0.5");
        Assert.False(MainMenu.current.IsSinging());
        Assert.Equal("FromRight", Get<Animator>("MainMenu.songsListingMenu").LastTrigger);
    }

    [Fact]
    public void Job10_KaraokeRecording()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno", "Album", Lines(("a", 0, 0), ("b", 0, 0), ("c", 0, 0)));

        // With preview mode off the run records times; Space at the menu selects the song that
        // StartKaraoke then sings.
        k.Run("wait 2", "call MainMenu SetPreviewMode false", "key Space", "wait 0.5", "call MainMenu StartKaraoke false");
        k.Sing();
        float[] at = new float[4];
        // Three Spaces and then Escape, 0.3 s apart; at[i] is the song time right after press i.
        for (int i = 0; i < 4; i++)
        {
            k.Do("wait 0.3", i < 3 ? "key Space" : "key Escape");
            at[i] = MainMenu.current.GetCurrentSongTime();
        }
        Assert.Equal("c", Text("MainMenu.currentLyricsDisplay"));
        // Escape ends the recording and opens the decision menu for the song, in instrumental
        // mode.
        Has(k.Do("wait 0.5", "show"), "MainMenu.decisionSongNameDisplay: Uno", "MainMenu.decisionLyricsModeDisplay: Instrumental");
        Assert.True(Get<Animator>("MainMenu.lyricsTimesMenu").gameObject.activeSelf);

        k.Do("call MainMenu SaveSmartLyrics");
        List<Lyric> saved = Read(song + "/lyrics.json").lyrics;
        for (int i = 0; i < 3; i++)
        {
            // Line i runs from press i to press i+1: with presses near 0.3, 0.6, 0.9 and 1.2 s, a
            // gets 0.3 to 0.6, b 0.6 to 0.9 and c 0.9 up to the Escape.
            Near(at[i], saved[i].showAt);
            Near(at[i + 1], saved[i].hideAt);
        }
    }

    [Fact]
    public void Job11_PostEditor()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno", "Album", Lines(("uno", 1, 2), ("dos", 2, 3)));
        k.Song("Beto", "Dos", "Album", Lines(("uno", 1, 2), ("dos", 2, 3)));

        // On the song picked at start, which Space selects.
        string shown = k.Play("call MainMenu SetPostEditorMode true", "call MainMenu StartKaraoke false", "wait 0.5", "show");
        // Which song starts is the random pick, so its title and folder are looked up through
        // chosenRandomSong.
        Song song = Jukebox.current.availableSongs[Get<int>("MainMenu.chosenRandomSong")];
        Assert.Contains("PostEditor.songTitleDisplay: " + song.songName, shown);
        List<LyricMarker> markers = Get<List<LyricMarker>>("PostEditor.generatedMarkers");
        float length = Audio.clip.length, dragged = 0.75f * length;
        Assert.Equal(2, markers.Count);
        // Markers sit on a 1000-unit track from -500 to 500, time t at 1000·t/length − 500; the
        // first marker is at t = 1 s.
        Near(1000 / length - 500, markers[0].transform.localPosition.x, 0.01f);
        // The track's world x is 960 more than its local x, half of the 1920-pixel screen:
        // 2000/length − 500 + 960 = 2000/length + 460 for the marker at 2 s.
        Near(2000 / length + 460, markers[1].transform.position.x, 0.01f);

        // Dragging to x 1210 puts the marker at local 250, which is (250 + 500) / 1000 = 0.75 of
        // the clip, the value called dragged.
        k.Do("drag PostEditor.generatedMarkers[1] 1210 540");
        // Right after the drag the current lyric is still uno; 0.3 s of playback later it is dos.
        Assert.Equal("uno", Text("PostEditor.currentLyricDisplay"));
        Assert.Contains("PostEditor.currentLyricDisplay: dos\n", k.Do("wait 0.3", "show"));
        k.Do("call PostEditor SaveLyricsForUIButton");
        List<Lyric> saved = Read(song.mainPath + "/lyrics.json").lyrics;
        Assert.Equal(["uno", "dos"], saved.Select(l => l.lyric));
        // Moving the second marker sets both uno's end and dos's start to dragged.
        Assert.Equal([1, dragged, dragged, dragged + 3], new[] { saved[0].showAt, saved[0].hideAt, saved[1].showAt, saved[1].hideAt });

        Transform slider = Get<Transform>("PostEditor.musicProgressSlider.transform");
        // The pairs fit a zoom that adds the wheel value to the scale and keeps it from 1 to 4: 1
        // + 0.5 = 1.5, then 6.5 capped to 4, 5 capped to 4, then −6 raised to 1.
        foreach ((string wheel, float scale) in new[] { ("0.5", 1.5f), ("5", 4f), ("1", 4f), ("-10", 1f) })
        {
            k.Do("scroll " + wheel);
            Assert.Equal(scale, slider.localScale.x);
        }
    }

    [Fact]
    public void Job12_Tabs()
    {
        using var k = new Karaoke();
        // OpenTab with the name Opciones opens the third section, index 2, and selects its first
        // button.
        k.Run("wait 0.1", "call MainMenu OpenTab Opciones true");
        TabSection[] tabs = Get<TabSection[]>("MainMenu.sections");
        bool[] Open() => tabs.Select(t => t.holder.activeSelf).ToArray();
        Assert.Equal([false, false, true], Open());
        Assert.True(tabs[2].tabButton.animator.GetBool("CurrentTab"));
        Assert.Same(tabs[2].firstSelectedButton, EventSystem.current.currentSelectedGameObject);

        // Opciones is the last tab, so NavigateRight stays on it.
        k.Do("call MainMenu NavigateRight");
        Assert.Equal("Opciones", Get<string>("MainMenu.currentSection"));
        // NavigateLeft opens the second tab; SelectCurrentTabButton then puts the UI selection on
        // its tab button.
        k.Do("call MainMenu NavigateLeft", "call MainMenu SelectCurrentTabButton");
        Assert.Equal([false, true, false], Open());
        Assert.Same(tabs[1].tabButton.gameObject, EventSystem.current.currentSelectedGameObject);
        k.Do("call MainMenu SelectCurrentTabFirstSelection");
        Assert.Same(tabs[1].firstSelectedButton, EventSystem.current.currentSelectedGameObject);

        k.Do("call MainMenu CloseAllTabs true");
        Assert.All(tabs, t => Assert.False(t.holder.activeSelf || t.tabButton.animator.GetBool("CurrentTab")));
        // Turning the menu off resets it to the first tab, Inicio, open and marked current.
        k.Do("call MainMenu.gameObject SetActive false");
        Assert.Equal("Inicio", Get<string>("MainMenu.currentSection"));
        Assert.Equal([true, false, false], Open());
        Assert.True(tabs[0].tabButton.animator.GetBool("CurrentTab"));
    }

    [Fact, System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public void Job13_OpenFolder()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno"), bin = k.Root + "/bin", path = Environment.GetEnvironmentVariable("PATH");
        string[] tools = { "explorer.exe", "open" };
        // Fake explorer.exe and open scripts go in a bin folder placed first on PATH; each writes
        // its arguments to "<tool>.txt" under the root.
        Directory.CreateDirectory(bin);
        foreach (string tool in tools)
        {
            File.WriteAllText(bin + "/" + tool, $"#!/bin/sh\nprintf '%s' \"$*\" > '{k.Root}/{tool}.txt'\n");
            // 0b111_101_101 is octal 755: read, write and run for the owner, read and run for the
            // others; without the run bits the scripts could not be started.
            File.SetUnixFileMode(bin + "/" + tool, (UnixFileMode)0b111_101_101);
        }
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            k.Play("call MainMenu OpenSongContainerFolder");
        }
        finally
        {
            // PATH is process-wide, so it is put back even when the script throws.
            Environment.SetEnvironmentVariable("PATH", path);
        }
        // The explorer runs on its own; wait for what it was asked.
        for (int i = 0; i < 100 && !tools.All(t => new FileInfo($"{k.Root}/{t}.txt") is { Exists: true, Length: > 0 }); i++)
        {
            // Up to 100 tries of 50 ms, about 5 s, until both scripts have written a non-empty
            // file.
            System.Threading.Thread.Sleep(50);
        }
        string asked = File.ReadAllText(k.Root + "/explorer.exe.txt");
        // The program asks for "/root," or "/select," followed by the song folder with backslashes
        // in place of slashes.
        Assert.Matches("^/(root|select),", asked);
        Assert.Equal(song.Replace('/', '\\'), asked.Substring(asked.IndexOf(',') + 1));
    }

    [Fact]
    public void Job14_Quit()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");

        // Nothing is printed for the call after quit: the program has stopped before reaching it.
        string printed = k.Play("quit", "call Jukebox GetRandomSongIndex");
        Assert.False(EngineHost.Running);
        // Quitting silences the listener and fires the song list's FadeOut trigger.
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("FadeOut", Get<Animator>("MainMenu.songsListingMenu").LastTrigger);
        Assert.DoesNotContain("GetRandomSongIndex", printed);
    }

    [Fact]
    public void Job15_Download()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        string folder = Directory.CreateDirectory(k.Root + "/descargas").FullName;

        // One video on the stand-in for YouTube's server: the song's audio and a video made from it.
        string videos = Directory.CreateDirectory(k.Root + "/videos").FullName;
        File.Copy(Mp3, videos + "/Canción de prueba.mp3");
        // Four seconds of a 64×64 plain video with the test MP3 as sound, cut to the shorter
        // input; the .mp4 beside an .mp3 of the same name is what the server counts as one video.
        Process.Start("ffmpeg", ["-v", "error", "-f", "lavfi", "-i", "color=s=64x64:d=4", "-i", Mp3, "-shortest", "-c:v", "mpeg4", videos + "/Canción de prueba.mp4"]).WaitForExit();
        using Process server = Process.Start(new ProcessStartInfo("dotnet", [AppContext.BaseDirectory + "YouTube.dll", videos, "0"]) { RedirectStandardOutput = true });
        // Port 0 lets the system choose; the server prints the port it got in its first line.
        try
        {
            // It prints "HTTPS_PROXY=… SSL_CERT_FILE=…", then the video's link.
            string[] settings = server.StandardOutput.ReadLine().Split(' ').Select(s => s.Substring(s.IndexOf('=') + 1)).ToArray();
            // The link line is "<link>  <name>", split on its two spaces.
            string link = server.StandardOutput.ReadLine().Split("  ")[0];
            // HttpClient traffic from now on goes through the server's proxy address.
            HttpClient.DefaultProxy = new WebProxy(settings[0]);
            setenv("SSL_CERT_FILE", settings[1], 1);

            // The download runs on other threads: real time passes between frames until the text shows.
            string Until(string text, params string[] lines)
            {
                // Runs the given steps, then, for at most 300 rounds of a 100 ms sleep plus a 0.1
                // s frame wait, adds more output until the text appears.
                string printed = k.Do(lines);
                for (int i = 0; i < 300 && !printed.Contains(text); i++)
                {
                    Thread.Sleep(100);
                    printed += k.Do("wait 0.1");
                }
                Assert.Contains(text, printed);
                return printed;
            }

            // Turning MP4 on turns MP3 off; ClearStartPage puts MP3 back on, MP4 off and empties
            // the URL.
            k.Run("wait 2", "call MP3Downloader ToggleDownloadsTray", "call MP3Downloader.MP4Toggle set_isOn true");
            Assert.True(Get<Animator>("MP3Downloader.downloadsTrayAnimator").GetBool("Show"));
            Assert.False(Get<bool>("MP3Downloader.MP3Toggle.isOn"));
            k.Do("type MP3Downloader.URLInputField algo", "call MP3Downloader ClearStartPage");
            Assert.Equal((true, false, ""), (Get<bool>("MP3Downloader.MP3Toggle.isOn"), Get<bool>("MP3Downloader.MP4Toggle.isOn"), Text("MP3Downloader.URLInputField")));

            // An unknown video fails without a file, and the tray leaves the downloading state.
            Has(Until("[Toast Error] No se pudo descargar el video.", "call MP3Downloader StartDownload", "type MP3Downloader.URLInputField https://example.com/v", "call MP3Downloader StartDownload",
                "type MP3Downloader.URLInputField https://youtu.be/aaaaaaaaaaa", "call MP3Downloader StartDownload", folder),
                "[Toast Error] No has ingresado ningún enlace.", "[Toast Error] Sólo se admiten enlaces de YouTube.", "[Diálogo] Elige dónde Guardar la Descarga", "404 (Not Found)");
            // The three starts fail in turn: no link, a link not on YouTube, and an 11-character
            // id the server doesn't know, which asks for a folder and then gets 404; the download
            // still counts as finished and leaves no file.
            Assert.True(Get<bool>("MP3Downloader.currentDownloadFinished"));
            // The folder answered in the dialog is saved to prefs as LatestDownloadFolder.
            Assert.Contains("\"LatestDownloadFolder\",\"value\":\"" + folder + "\"", File.ReadAllText(k.Root + "/data/prefs.json"));
            Assert.Empty(Directory.GetFiles(folder));

            // A new run reads that folder back from prefs.
            k.Run("wait 1");
            Assert.Equal(folder, Get<string>("MP3Downloader.latestSelectedDownloadFolder"));

            Until("[Toast Message] ¡La descarga terminó!", "call MP3Downloader.MP3Toggle set_isOn true", "type MP3Downloader.URLInputField " + link, "call MP3Downloader StartDownload", folder);
            // An MP3 download begins with an ID3 tag.
            Assert.StartsWith("ID3", File.ReadAllText(folder + "/Canción de prueba.mp3"));
            Until("[Toast Message] ¡La descarga terminó!", "call MP3Downloader.MP4Toggle set_isOn true", "type MP3Downloader.URLInputField " + link, "call MP3Downloader StartDownload", folder);
            // An MP4 has "ftyp" at bytes 4 to 7, after the first box's length.
            Assert.Equal("ftyp", File.ReadAllText(folder + "/Canción de prueba.mp4").Substring(4, 4));
        }
        finally
        {
            // The server loops forever, so it is killed even when a check fails.
            server.Kill();
        }
    }

    // OpenSSL reads SSL_CERT_FILE from the process's native environment.
    [DllImport("libc.so.6")]
    static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void Job16_SongListUpkeep()
    {
        using var k = new Karaoke();
        // Fourteen songs by Ana, each with its own album until two are edited below.
        for (int i = 0; i < 14; i++)
        {
            k.Song("Ana", "Tema " + i, "Album " + i);
        }
        // Rows are listed in this order; the first and the last share an album.
        string[] paths = Directory.GetDirectories(k.Songs);
        void Edit(int row, int line, string value)
        {
            string[] data = File.ReadAllLines(paths[row] + "/data.txt");
            data[line] = value;
            File.WriteAllLines(paths[row] + "/data.txt", data);
        }
        Edit(0, 1, "Compartido");
        Edit(13, 1, "Compartido");
        RawImage Cover(int i) => Get<RawImage>($"Jukebox.generatedButtons[{i}].coverDisplay");
        // The rows whose button shows a cover texture.
        IEnumerable<int> Covered() => Enumerable.Range(0, 14).Where(i => Cover(i).texture != null);

        // Rows of 150 on a screen of 1080: rows 0 to 7 reach into view.
        string printed = k.Run("call Jukebox RefreshSongByIndex 5", "wait 8");
        // Refreshing a song while the first load is still running is turned away with this
        // message.
        Assert.Contains("There is already a 'Song Load' coroutine in course. Aborting...", printed);
        // 1080 / 150 = 7.2, so rows 0 to 7 (row 7 from 1050 to 1200) reach into view and get
        // covers.
        Assert.Equal(Enumerable.Range(0, 8), Covered());

        // The last row scrolls the list to its bottom: the rows that left the top are freed, but for
        // the one of the selected song's album.
        k.Do(Pick(13), "wait 3");
        // The list is 14 × 150 = 2100 tall; at its bottom the view starts at 1020, inside row 6,
        // so rows 6 to 13 show, and row 0 keeps its cover because it shares row 13's album.
        Assert.Equal([0, .. Enumerable.Range(6, 8)], Covered());
        // A freed row also frees its song's cover.
        Assert.Null(Jukebox.current.availableSongs[1].cover);

        // Back to the top: the last row is hidden, but its album is in view.
        k.Do(Pick(0), "wait 3");
        Assert.Equal([.. Enumerable.Range(0, 8), 13], Covered());
        // Both rows show one texture object for the shared album.
        Assert.Same(Cover(0).texture, Cover(13).texture);

        k.Do("call Jukebox DisposeSongCover 0 false", "wait 0.1");
        Assert.Null(Cover(0).texture);
        // Disposing row 0's cover empties row 13 too, as they share the texture; this check goes
        // through the == operator rather than a reference test.
        Assert.True(Cover(13).texture == null);
        Assert.Null(Jukebox.current.availableSongs[0].cover);

        // Row 1's cover is read again for the list while its song's full load reads it: the song is still selected.
        k.Do("call Jukebox DisposeSongCover 1 false", "call Jukebox PerformSongVisibilityCheck", "wait 0.02", Pick(1), "wait 1");
        // Reading row 1's cover for the list while the full load reads it doesn't drop the
        // selection.
        Assert.Equal(1, Get<int>("Jukebox.currentSelectedSong"));

        Edit(1, 4, "99");
        k.Do("call Jukebox ForceReloadSongByIndex 1", "wait 0.5");
        // ForceReloadSongByIndex rereads data.txt, so the BPM written as 99 shows.
        Assert.Equal(99, Jukebox.current.availableSongs[1].bpm);
        SongButton old = Get<SongButton>("Jukebox.generatedButtons[1]");
        Edit(1, 6, "Jazz");
        k.Do("call Jukebox RefreshSongByIndex 1 true", "wait 1.5");
        SongButton rebuilt = Get<SongButton>("Jukebox.generatedButtons[1]");
        // Refresh with true makes a new button in the same place, index 1, and reloads the genre.
        Assert.NotSame(old, rebuilt);
        Assert.Equal((1, SongState.Loaded, "Jazz"), (rebuilt.transform.GetSiblingIndex(), rebuilt.CurrentState, Jukebox.current.availableSongs[1].genre));
        // A search hides the rebuilt row while it loads, then shows it again: the load starts over.
        k.Do("call Jukebox RefreshSongByIndex 2 true", "wait 0.96", "type Jukebox.searchBar Tema 1", "type Jukebox.searchBar", "wait 0.5");
        // The row hidden and shown again by the search still ends Loaded.
        Assert.Equal(SongState.Loaded, Get<SongState>("Jukebox.generatedButtons[2].CurrentState"));

        k.Do("call Jukebox RequestCheckVisibility", "wait 3");
        // The covers are kept so their release by FreeMemory can be checked afterwards.
        Texture[] covers = Covered().Select(i => Cover(i).texture).ToArray();
        Assert.Equal(Enumerable.Range(0, 8), Covered());
        k.Do("call Jukebox FreeMemory", "wait 0.1");
        Assert.Empty(Jukebox.current.availableSongs);
        // Checked with == so textures released by FreeMemory count as null.
        Assert.All(covers, t => Assert.True(t == null));
        Assert.Empty(Get<List<SongButton>>("Jukebox.generatedButtons"));
    }

    [Fact]
    public void Job17_SongLookups()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        int dos = k.Index(k.Song("Beto", "Dos"));

        // The voice command defaults to the lower-case title, as Job06 shows, so a sentence
        // containing "dos" finds Dos; "nada" matches nothing and gives -1.
        string printed = k.Run("wait 2", "call Jukebox GetSongByName Dos", "call Jukebox GetSongIndexByName \"pon dos por favor\"",
            "call Jukebox GetSongIndexByName nada", "call Jukebox GetRandomSong", "call Jukebox GetRandomSongIndex");
        Has(printed, "GetSongByName → Dos\n", $"GetSongIndexByName → {dos}\n", "GetSongIndexByName → -1\n");
        // The random picks are only checked to be one of the two songs.
        Assert.Matches("GetRandomSong → (Uno|Dos)\n", printed);
        Assert.Matches("GetRandomSongIndex → [01]\n", printed);
    }

    [Fact]
    public void Job18_CorruptSongActions()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        string broken = k.Song("Eva", "Rota");
        // "mucho" where the BPM belongs, and no lines after it, make this song corrupt.
        File.WriteAllText(broken + "/data.txt", "Rota\nA\n2020\nEva\nmucho\n");

        // The warning is turned on by hand before each action so that its hiding can be seen.
        k.Run("wait 2", $"call Jukebox ForceReloadSongByIndex {k.Index(broken)}", "wait 0.5", "call Jukebox.corruptSongWarnHolder SetActive true",
            "call Jukebox SkipCorruptSong");
        GameObject warning = Get<GameObject>("Jukebox.corruptSongWarnHolder");
        Assert.False(warning.activeSelf);
        // Skipping adds the folder's name to the list of songs to skip.
        Assert.Equal(["Eva - Rota"], Get<List<string>>("Jukebox.songsToSkipFromLoad"));
        k.Do("call Jukebox.corruptSongWarnHolder SetActive true", "call Jukebox ReloadCorruptSong");
        Assert.False(warning.activeSelf);
        // Opening the folder goes through Application.OpenURL with the folder path; deleting
        // removes the folder and says so.
        Has(k.Do("call Jukebox OpenCorruptSongFolder", "call Jukebox DeleteCorruptSongFolder"), "OpenURL: " + broken, "[Toast Message] Canción ELIMINADA");
        // Only Uno's folder is left.
        Assert.Equal([k.Songs + "/Ana - Uno"], Directory.GetDirectories(k.Songs));
    }

    [Fact]
    public void Job19_CollapsableUI()
    {
        using var k = new Karaoke();
        k.Run("wait 0.1");
        CollapsableUI panel = Get<CollapsableUI>("CollapsableUI");
        // The panel's height is its RectTransform's sizeDelta.y.
        float Height() => ((RectTransform)panel.transform).sizeDelta.y;
        // Writes a private field by reflection; it reads panel when called, so once panel is
        // reassigned it changes the new component.
        void Set(string field, object value) => typeof(CollapsableUI).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(panel, value);
        Assert.Equal(0, Height());

        k.Do("call CollapsableUI OpenUI", "wait 0.2");
        // Opening animates: 0.2 s in, the height is somewhere between closed and full.
        Assert.InRange(Height(), 1, 299);
        k.Do("wait 1");
        Assert.Equal(300, Height());
        k.Do("call CollapsableUI ToggleUI", "wait 1.1");
        Assert.Equal(0, Height());

        // The inspector's choices: the layout's minimum height, then a height of its own.
        Set("maximumHeightSource", 0);
        k.Do("call CollapsableUI ToggleUI", "wait 1.1");
        // Source 0 takes the layout's minimum height, 100 here.
        Assert.Equal(100, Height());
        Set("customMaximumHeight", true);
        Set("maximumHeight", 150f);
        k.Do("call CollapsableUI CloseUI", "wait 0.2", "call CollapsableUI OpenUI", "wait 1.1");
        // With a custom maximum, 150 wins over the layout.
        Assert.Equal(150, Height());

        // A panel that opens on awake closes on its first toggle.
        GameObject openPanel = new GameObject("Abierta", typeof(RectTransform));
        // The object stays inactive while the component is added and set up, so openOnAwake and
        // the height are in place when it is activated.
        openPanel.SetActive(false);
        panel = openPanel.AddComponent<CollapsableUI>();
        Set("openOnAwake", true);
        Set("customMaximumHeight", true);
        Set("maximumHeight", 150f);
        openPanel.SetActive(true);
        // It is open at full height right after activation, with no wait.
        Assert.Equal(150, Height());
        panel.ToggleUI();
        k.Do("wait 1.1");
        Assert.Equal(0, Height());
    }

    [Fact]
    public void Job20_DraggableUI()
    {
        using var k = new Karaoke();
        k.Run("drag DraggableUI 100 200");
        // Dragging to (100, 200) moves the object there, with z 0.
        Assert.Equal(new Vector3(100, 200, 0), Get<Transform>("DraggableUI.transform").position);
    }

    [Fact]
    public void Job21_GeometryHelpers()
    {
        Rect box = new Rect(0, 0, 10, 10), other = new Rect(5, -5, 20, 5);
        // Distances to box (0 to 10 in x and y): overlapping gives 0; a gap only in y gives 14 −
        // 10 = 4; only in x, 30 − 10 = 20; at a corner 3 and 4 apart, √(9 + 16) = 5, above and
        // below alike.
        foreach ((Rect near, float distance) in new[] { (new Rect(5, 5, 10, 10), 0f), (new Rect(2, 14, 3, 3), 4f), (new Rect(30, 2, 5, 5), 20f),
            (new Rect(13, 14, 1, 1), 5f), (new Rect(13, -5, 1, 1), 5f) })
        {
            Assert.Equal(distance, RectTools.Distance(near, box), 4);
            // Distance is checked both ways round, to 4 decimals.
            Assert.Equal(distance, RectTools.Distance(box, near), 4);
        }
        // The union spans x 0 to 25 and y −5 to 10, so width 25 and height 15, whichever rect
        // calls it.
        Assert.Equal(new Rect(0, -5, 25, 15), box.CombineWith(other));
        Assert.Equal(new Rect(0, -5, 25, 15), other.CombineWith(box));

        Vector3 point = new Vector3(2, 0, 0), pivot = new Vector3(1, 0, 0), turn = new Vector3(0, 0, 90);
        // (2,0,0) turned 90° about z round the pivot (1,0,0): the offset (1,0) becomes (0,1),
        // giving (1,1,0); with scale 2 the offset doubles, giving (1,2,0).
        Assert.True(new Vector3(1, 1, 0).IsAproximately(point.TransformPoint(pivot, turn, new Vector3(1, 1, 1))));
        Assert.True(new Vector3(1, 2, 0).IsAproximately(point.TransformPoint(pivot, turn, new Vector3(2, 2, 2))));
        // A 0.1 difference in any one component is not approximately equal.
        Assert.False(new Vector3(1, 2, 3).IsAproximately(new Vector3(1, 2, 3.1f)));
        Assert.Equal(new Vector2(1, 2), new Vector2(-1, 2).Abs());
        Assert.Equal(new Vector3(1, 2, 3), new Vector3(-1, 2, -3).Abs());
        Assert.True(new Vector2(1, 2).IsAproximately(new Vector2(1, 2.0000001f)));
        Assert.False(new Vector2(1, 2).IsAproximately(new Vector2(1, 2.1f)));
        Assert.False(new Vector2(1, 2).IsAproximately(new Vector2(1.1f, 2)));
        // FixNaN turns NaN and infinity into 0 and keeps finite parts.
        Assert.Equal(new Vector2(0, 0), new Vector2(float.NaN, float.PositiveInfinity).FixNaN());
        Assert.Equal(new Vector2(1, 0), new Vector2(1, float.NaN).FixNaN());
    }

    [Fact]
    public void Job22_KnownFolders()
    {
        // As the user's folders are found: XDG's user-dirs.dirs, else the folder's name in the home folder.
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // XDG_CONFIG_HOME when set and non-empty, else .config in the home folder.
        string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } x ? x : home + "/.config";
        string line = File.Exists(config + "/user-dirs.dirs") ? File.ReadLines(config + "/user-dirs.dirs").FirstOrDefault(l => l.StartsWith("XDG_DOWNLOAD_DIR=\"")) : null;
        // Substring(18) skips the 18 characters of XDG_DOWNLOAD_DIR=" so a line
        // XDG_DOWNLOAD_DIR="$HOME/Descargas" gives home + "/Descargas".
        string downloads = line == null ? home + "/Downloads" : line.Substring(18).TrimEnd('"').Replace("$HOME", home);

        Assert.Equal(downloads, MainMenu.KnownFolders.GetPath(MainMenu.KnownFolder.Downloads));
        // Every known folder must lie under the home folder.
        Assert.All(Enum.GetValues<MainMenu.KnownFolder>(), f => Assert.StartsWith(home + "/", MainMenu.KnownFolders.GetPath(f)));

        using var k = new Karaoke();
        k.Run("wait 1");
        // With no saved download folder, the downloader starts in Downloads.
        Assert.Equal(downloads, Get<string>("MP3Downloader.latestSelectedDownloadFolder"));
    }
}
