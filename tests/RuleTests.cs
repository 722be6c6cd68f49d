// The rules, branches and error paths that the jobs rest on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using static Karaoke;

public class RuleTests
{
    /// <summary>
    /// The expected values show that a song without a usable difficulty reports -1, and that a
    /// blank guest entry is kept in guestArtists but left out of the "ft." list on the song button.
    /// </summary>
    [Fact]
    public void DataTxtDifficultyAndGuests()
    {
        using var k = new Karaoke();
        string[] paths = { k.Song("Ana", "Uno"), k.Song("Beto", "Dos", "A", null, "x", "Carla"), k.Song("Eva", "Tres", "A", null, "2", "Dani", " ", "Eli") };

        string shown = k.Run("wait 2", "show");
        // Each folder path is looked up through k.Index, so the assertions do not depend on the
        // order in which availableSongs was filled.
        Song[] songs = paths.Select(p => Jukebox.current.availableSongs[k.Index(p)]).ToArray();
        Assert.Equal([-1, -1, 2], songs.Select(s => s.difficulty));
        Assert.Equal([[], ["x", "Carla"], ["Dani", " ", "Eli"]], songs.Select(s => s.guestArtists));
        Has(shown, "SongButton.artistNameDisplay: Ana\n", "SongButton.artistNameDisplay: Beto ft. x, Carla\n", "SongButton.artistNameDisplay: Eva ft. Dani, Eli\n");
    }

    [Fact]
    public void RemoveInvalidChars()
    {
        // Path separators and control characters are removed, while accented letters and spaces
        // pass through unchanged.
        Assert.Equal("ACDC", MainMenu.RemoveInvalidChars("AC/DC"));
        Assert.Equal("ab", MainMenu.RemoveInvalidChars("a\0b"));
        Assert.Equal("Él y sí", MainMenu.RemoveInvalidChars("Él y sí"));

        using var k = new Karaoke();
        // The folder is named "ACDC", but the artist line inside data.txt keeps the slash. The
        // assertions below show that stripping applies only to the folder name: the song still
        // reaches Loaded, and its artistName keeps "AC/DC".
        File.WriteAllText(k.Song("ACDC", "Rock") + "/data.txt", "Rock\nA\n2020\nAC/DC\n120\n3:00\nPop\nrock\n");
        k.Run("wait 2");
        Assert.Equal(SongState.Loaded, Get<SongButton>("Jukebox.generatedButtons[0]").CurrentState);
        Assert.Equal("AC/DC", Jukebox.current.availableSongs[0].artistName);
    }

    [Fact]
    public void ColourParsingAndHashPrefix()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");
        k.Play("call MainMenu OpenCustomizationMenu");
        string printed = "";
        // Each tuple holds one colour input field, every display it tints, and the default colour
        // that an empty input falls back to.
        foreach ((string input, string[] shows, Color standard) in new[] {
            ("backgroundColorInput", new[] { "backgroundDisplay" }, Color.black), ("overlayColorInput", ["overlayDisplay"], Color.black),
            ("lyricsColorInput", ["currentLyricsDisplay", "currentLyricsGhostDisplay", "nextLyricsDisplay", "nextLyricsGhostDisplay", "nextNextLyricsGhostDisplay"], Color.white),
            ("metadataColorInput", ["songNameDisplay", "artistNameDisplay"], Color.white) })
        {
            // The alpha of each shown colour is forced to 1 before comparing, so only RGB is
            // checked; any transparency the display carries does not matter.
            void Is(string typed, string text, Color colour)
            {
                printed += k.Do($"type MainMenu.{input} {typed}");
                Assert.Equal(text, Text("MainMenu." + input));
                foreach (string show in shows)
                {
                    Color shown = Get<Color>($"MainMenu.{show}.color");
                    Near(colour, new Color(shown.r, shown.g, shown.b, 1));
                }
            }
            // A hex code typed without '#' is given the prefix in the field, and the colour
            // applies.
            Is("FF0000", "#FF0000", new Color(1, 0, 0, 1));
            Is("#00ff00", "#00ff00", new Color(0, 1, 0, 1));
            // An invalid name still gets '#' in the field text, but the displays keep the previous
            // valid colour, green, instead of changing.
            Is("red", "#red", new Color(0, 1, 0, 1));
            // Clearing the field restores the default colour, and the field is refilled with that
            // default's hex string.
            Is("", "#" + ColorUtility.ToHtmlStringRGB(standard), standard);
        }
        // Splitting on the error text and subtracting one counts its occurrences: one per input,
        // from the "red" case only, so four in all.
        Assert.Equal(4, printed.Split("[Toast Error] Color Inválido. Asegúrate de usar códigos HTML/Hex").Length - 1);
    }

    [Fact]
    public void BackgroundUrlOverVideoOverImage()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno");
        File.WriteAllText(song + "/customization.cbg", JsonUtility.ToJson(new CustomBackground(1, 0.1f, 0.5f, 0, "#000000", "#000000", "#FFFFFF", "#FFFFFF")));
        File.WriteAllText(song + "/background.txt", "https://videos.test/a.mp4");
        File.Copy(Mp3, song + "/background.mp4");
        File.Copy(Cover, song + "/background.jpg");

        // All three background sources are present at once. The URL in background.txt must win,
        // then background.mp4, then background.jpg.
        k.Play("call MainMenu ApplyCustomization");
        VideoPlayer video = Get<VideoPlayer>("MainMenu.backgroundVideoPlayer");
        Assert.Equal(("https://videos.test/a.mp4", true, "https://videos.test/a.mp4"), (video.url, video.isPlaying, Text("MainMenu.backgroundURLInput")));
        // While a video plays, the display shows the render texture the player writes into, not a
        // still image.
        Assert.Same(Get<RenderTexture>("MainMenu.backgroundRenderTexture"), Get<Texture>("MainMenu.backgroundDisplay.texture"));
        File.Delete(song + "/background.txt");
        k.Do("call MainMenu ApplyCustomization");
        Assert.Equal((song + "/background.mp4", true), (video.url, video.isPlaying));
        File.Delete(song + "/background.mp4");
        // The short wait gives the player time to stop once no video source is left, after which
        // the display falls back to the image as a Texture2D.
        k.Do("call MainMenu ApplyCustomization", "wait 0.1");
        Assert.False(video.isPlaying);
        Assert.IsType<Texture2D>(Get<Texture>("MainMenu.backgroundDisplay.texture"));

        // On save, the trailing '#' is dropped from the stored URL, and the still image file is
        // deleted because the URL replaces it.
        k.Do("type MainMenu.backgroundURLInput https://www.dropbox.com/v.mp4#", "call MainMenu SaveCustomization");
        Assert.Equal("https://www.dropbox.com/v.mp4", File.ReadAllText(song + "/background.txt"));
        Assert.False(File.Exists(song + "/background.jpg"));
        Assert.Contains("[Toast Error] URL no válida", k.Do("type MainMenu.backgroundURLInput no es un enlace"));
    }

    [Fact]
    public void BackgroundFileSizeLimit()
    {
        using var k = new Karaoke();
        // The two sizes sit one byte apart, on either side of the accepted maximum of 99,900,000
        // bytes.
        foreach ((string name, long size) in new[] { ("ok.mp4", 99_900_000L), ("big.mp4", 99_900_001L) })
        {
            using FileStream file = File.Create(k.Root + "/" + name);
            // SetLength gives the file its full size without writing any content, which is enough
            // for a size check.
            file.SetLength(size);
        }

        Assert.Contains("[Toast Message] Fondo añadido", k.Run("wait 0.1", "call MainMenu RequestBackgroundFile", k.Root + "/ok.mp4"));
        string refused = k.Do("call MainMenu RequestBackgroundFile", k.Root + "/big.mp4");
        Assert.Contains("[Toast Error] Los archivos no pueden pesar más de 100MB", refused);
        Assert.DoesNotContain("Fondo añadido", refused);
        // The refused file does not replace the background path that the earlier accepted file
        // set.
        Assert.Equal(k.Root + "/ok.mp4", Get<string>("MainMenu.currentBackgroundPath"));
    }

    [Fact]
    public void LyricWindowAtTheEnd()
    {
        using var k = new Karaoke();
        // Three consecutive lines fill the five-slot window until it runs past the last lyric.
        k.Song("Ana", "Uno", "A", Lines(("a", 0.5f, 1), ("b", 1, 1.5f), ("c", 1.5f, 2)));
        string[] Window() => new[] { "currentLyricsDisplay", "nextLyricsDisplay", "currentLyricsGhostDisplay", "nextLyricsGhostDisplay", "nextNextLyricsGhostDisplay" }
            .Select(d => Text("MainMenu." + d)).ToArray();

        // Preview mode advances by the stored times, so it waits; otherwise each pair of Space
        // presses moves the window on.
        foreach (bool preview in new[] { true, false })
        {
            k.Run("wait 2", "call MainMenu SetPreviewMode " + preview, "key Space", "wait 0.5", "call MainMenu StartKaraoke false");
            k.Sing();
            k.Do(preview ? "wait 1.2" : "wait 0.3\nkey Space\nwait 0.3\nkey Space");
            // With "b" current, the third slot past it has no lyric left and shows an empty string
            // rather than failing.
            Assert.Equal(["b", "c", "b", "c", ""], Window());
            k.Do(preview ? "wait 0.5" : "wait 0.3\nkey Space\nwait 0.3\nkey Space");
            // On the last line, every slot after the current one is empty.
            Assert.Equal(["c", "", "c", "", ""], Window());
        }
    }

    [Fact]
    public void MoveLyricAtTheEnds()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno", "A", Lines(("a", 0, 1), ("b", 1, 2), ("c", 2, 3)));
        string[] Saved() => Read(song + "/lyrics.json").lyrics.Select(l => l.lyric).ToArray();

        // Moving the first lyric up and the last lyric down both fall outside the list, and the
        // saved order must stay unchanged.
        k.Play("call MainMenu OpenLyricsEditor false", "wait 1", "call MainMenu MoveLyric 0 -1", "call MainMenu MoveLyric 2 3", "wait 0.5", "call MainMenu SaveSmartLyrics");
        Assert.Equal(["a", "b", "c"], Saved());
        // Both layout components of the editor list must be enabled again after the moves.
        Assert.True(Get<bool>("MainMenu.lyricFieldDisplayList.enabled") && Get<bool>("MainMenu.lyricsListSizeFitter.enabled"));
        // Moving index 2 to index 1 swaps the last two lyrics. Both the saved file and the
        // editor's child fields follow the new order.
        k.Do("call MainMenu MoveLyric 2 1", "wait 0.5", "call MainMenu SaveSmartLyrics");
        Assert.Equal(["a", "c", "b"], Saved());
        Transform list = Get<Transform>("MainMenu.lyricFieldDisplayList.transform");
        Assert.Equal(["a", "c", "b"], Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<LyricsInputField>().inputField.text));
    }

    [Fact]
    public void RecordedTimes()
    {
        using var k = new Karaoke();
        // Both lines start with zero times, so every saved time comes from a Space press.
        string song = k.Song("Ana", "Uno", "A", Lines(("a", 0, 0), ("b", 0, 0)));
        k.Run("wait 2", "call MainMenu SetPreviewMode false", "key Space", "wait 0.5", "call MainMenu StartKaraoke false");
        k.Sing();

        List<float> at = new List<float>();
        foreach (string wait in new[] { "wait 0.3", "wait 0.1", "wait 0.3", "wait 0.3" })
        {
            k.Do(wait, "key Space");
            // The song time is read right after each press, so the saved values can be matched
            // exactly.
            at.Add(MainMenu.current.GetCurrentSongTime());
            // The second press comes 0.1 s after the first and does not advance: "a" stays shown
            // until the third press.
            Assert.Equal(at.Count < 3 ? "a" : "b", Text("MainMenu.currentLyricsDisplay"));
        }
        // Escape ends singing before the save, so the last recorded time, at[3], is already stored
        // as b's hideAt.
        k.Do("wait 0.3", "key Escape", "wait 0.5", "call MainMenu SaveSmartLyrics");
        List<Lyric> saved = Read(song + "/lyrics.json").lyrics;
        // The third press both ends "a" and starts "b" at one time, and the time of the second
        // press appears nowhere in the file.
        Assert.Equal([at[0], at[2], at[2], at[3]], new[] { saved[0].showAt, saved[0].hideAt, saved[1].showAt, saved[1].hideAt });
    }

    [Fact]
    public void CoverIsCachedByAlbum()
    {
        using var k = new Karaoke();
        string[] paths = { k.Song("Ana", "Uno", "X"), k.Song("Ana", "Dos", "X"), k.Song("Beto", "Tres", "Y") };

        k.Play();
        // The second song of album X has no cover of its own any more: the album's is used.
        File.Delete(paths[1] + "/cover.jpg");
        Texture2D[] covers = paths.Select(p =>
        {
            // Selecting each song in turn loads its full data, including the cover.
            k.Do(Pick(k.Index(p)));
            Assert.Equal(k.Index(p), Get<int>("Jukebox.currentSelectedSong"));
            return Jukebox.currentFullyLoadedSong.cover;
        }).ToArray();
        // Both album X songs share one texture instance, and album Y gets its own.
        Assert.Same(covers[0], covers[1]);
        Assert.NotSame(covers[0], covers[2]);
    }

    [Fact]
    public void BrokenSongFolderMessages()
    {
        using var k = new Karaoke();
        k.Run("wait 0.1");
        // Each expected message is compared exactly with the error string the loader hands to its
        // callback.
        string txt = "No se pudo leer la información básica (.TXT) de la canción. Error en formato, archivo corrupto o inexistente.";
        string png = "No se pudo abrir la portada (.PNG) de la canción. Archivo corrupto o inexistente.";
        string mp3 = "No se pudo abrir el audio (.MP3) de la canción. Archivo corrupto o inexistente.";
        string json = "No se pudo leer la letra (.JSON) de la canción. Error en formato JSON, archivo corrupto o inexistente.";
        (string files, string content, string message)[] cases = { ("data.txt", null, txt), ("data.txt", "Uno\nA\n2020\nAna\nmucho\n", txt),
            ("cover.jpg", null, png), ("cover.jpg", "no es imagen", png), ("instrumental.mp3 song.mp3", null, mp3),
            ("instrumental.mp3", "no es audio", mp3), ("lyrics.json", "{no es json", json), ("song.mp3", null, "") };
        // In cases, the first field lists the files to delete, separated by spaces. A null content
        // only deletes them; any other content rewrites them with unreadable data. A data.txt
        // whose fifth line is not a number fails like a missing one.
        for (int i = 0; i < cases.Length; i++)
        {
            // Each in an album of its own, so that no cached cover stands in.
            string path = k.Song("Rota", "Caso" + i, "Album" + i, Lines());
            // The audio error needs both tracks gone. Deleting only song.mp3, the last case, still
            // loads.
            foreach (string file in cases[i].files.Split(' '))
            {
                File.Delete(path + "/" + file);
                if (cases[i].content != null)
                {
                    File.WriteAllText(path + "/" + file, cases[i].content);
                }
            }
            (Song song, string error) got = default;
            Jukebox.LoadSongFromPath(path, (s, e) => got = (s, e), true);
            // The wait lets the load finish and the callback fire before got is checked.
            k.Do("wait 0.1");
            // An empty expected message means success: no error text and a non-null song.
            Assert.Equal((cases[i].message, cases[i].message == ""), (got.error, got.song != null));
        }
        // The last one loads: without song.mp3 the vocal track is the instrumental, without vocal lyrics the lyrics serve.
        Assert.Same(Jukebox.currentFullyLoadedSong.instrumentalTrack, Jukebox.currentFullyLoadedSong.song);
        Assert.Same(Jukebox.currentFullyLoadedSong.lyrics, Jukebox.currentFullyLoadedSong.vocalsLyrics);
    }

    [Fact]
    public void MetadataSaveRefusals()
    {
        using var k = new Karaoke();
        string song = k.Song("Ana", "Uno"), data = File.ReadAllText(song + "/data.txt");

        Assert.Contains("[Toast Warning] Debes llenar toda la información.", k.Play("call MainMenu OpenMetadataMenu false", "type MainMenu.songNameInput Nueva",
            "type MainMenu.artistInput Zoe", "call MainMenu RequestCoverFile", Cover, "call MainMenu RequestSongAudio", Mp3, "call MainMenu SaveMetadata", "wait 0.5"));
        Assert.Single(Directory.GetDirectories(k.Songs));

        // Every field is now filled, but the name and artist match the existing song. The save is
        // refused, data.txt is left untouched, and the name field ends up cleared.
        Assert.Contains("[Toast Error] Esa canción ya existe", k.Do("type MainMenu.songNameInput Uno", "type MainMenu.artistInput Ana",
            "type MainMenu.BPMInput 1", "type MainMenu.lengthInput 1", "type MainMenu.genreInput g", "type MainMenu.albumInput a",
            "type MainMenu.releaseInput r", "type MainMenu.voiceCommandInput v", "call MainMenu SaveMetadata", "wait 0.5"));
        Assert.Equal(data, File.ReadAllText(song + "/data.txt"));
        Assert.Equal("", Text("MainMenu.songNameInput"));
    }

    [Fact]
    public void KaraokeWithoutLyrics()
    {
        using var k = new Karaoke();
        k.Song("Ana", "Uno");

        // The song was created without lyrics, so starting in either mode, instrumental or vocal,
        // reports its own missing-lyrics error.
        Has(k.Play("call MainMenu StartKaraoke false", "wait 3", "call MainMenu StartKaraoke true", "wait 3"),
            "[Toast Error] No hay archivo de letras instrumentales.", "[Toast Error] No hay archivo de letras vocales.");
        // Neither refused start leaves the game in singing mode.
        Assert.False(MainMenu.current.IsSinging());
    }
}
