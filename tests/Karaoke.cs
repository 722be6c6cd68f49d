// Test harness: a songs folder and a data folder in a temporary place, and runs of the program's start on them.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Karaoke : IDisposable
{
    public static readonly string Cover = AppContext.BaseDirectory + "data/cover.jpg";
    public static readonly string Mp3 = AppContext.BaseDirectory + "data/song.mp3";
    public readonly string Root = Directory.CreateTempSubdirectory("karaoke").FullName;
    public readonly string Songs;

    public Karaoke()
    {
        Songs = Directory.CreateDirectory(Root + "/songs").FullName;
        Environment.SetEnvironmentVariable("KARAOKE_DATA_PATH", Root + "/data");
    }

    public void Dispose() => Directory.Delete(Root, true);

    // Makes "<artist> - <name>": data.txt in the program's line order (the tail holds the difficulty
    // and guest lines), cover.jpg, instrumental.mp3, song.mp3 and, when given, lyrics.json.
    public string Song(string artist, string name, string album = "Album", LyricsHolder lyrics = null, params string[] tail)
    {
        string path = Directory.CreateDirectory(Songs + "/" + artist + " - " + name).FullName;
        File.WriteAllLines(path + "/data.txt", new[] { name, album, "2020", artist, "120", "3:00", "Pop", name.ToLower() }.Concat(tail));
        File.Copy(Cover, path + "/cover.jpg");
        File.Copy(Mp3, path + "/instrumental.mp3");
        File.Copy(Mp3, path + "/song.mp3");
        if (lyrics != null)
        {
            File.WriteAllText(path + "/lyrics.json", JsonUtility.ToJson(lyrics));
        }
        return path;
    }

    public static LyricsHolder Lines(params (string text, float show, float hide)[] lines)
    {
        LyricsHolder holder = new LyricsHolder();
        holder.lyrics.AddRange(lines.Select(l => new Lyric(l.text, l.show, l.hide)));
        return holder;
    }

    public static LyricsHolder Read(string file) => JsonUtility.FromJson<LyricsHolder>(File.ReadAllText(file));

    // The song's index in the library, which lists the folders in this order.
    public int Index(string path) => Array.IndexOf(Directory.GetDirectories(Songs), path);

    // Starts the program with the lines as its input, after the songs folder for the first-run
    // dialog; returns what it printed. The scene stays for Do and Get.
    public string Run(params string[] lines)
    {
        EngineHost.Reset();
        JSONPlayerPrefs.alreadyLoaded = false;
        Jukebox.currentFullyLoadedSong = null;
        MainMenu.songsFolder = null;
        MainMenu.firstButtonHasAlreadyBeenSelected = false;
        AudioListener.volume = 1;
        ((IDictionary)typeof(Jukebox).GetField("cachedCovers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        typeof(Jukebox).GetProperty("isReady").SetValue(null, false);
        typeof(Jukebox).GetProperty("isLoadingCover").SetValue(null, false);
        string first = File.Exists(Root + "/data/prefs.json") ? "" : Songs + "\n";
        return Capture(first + string.Join("\n", lines), Program.Main);
    }

    // Starts, lets the library load and starts the game with Space, then goes on with the lines.
    public string Play(params string[] lines) => Run(["wait 2", "key Space", "wait 0.5", .. lines]);

    // Goes on with the program of the last Run, as the user types the lines.
    public string Do(params string[] lines)
    {
        return Capture(string.Join("\n", lines), () =>
        {
            string line;
            while (EngineHost.Running && (line = Console.In.ReadLine()) != null)
            {
                Program.Run(line);
            }
        });
    }

    // Runs frames until the karaoke sings.
    public void Sing()
    {
        for (int i = 0; i < 200 && !MainMenu.current.IsSinging(); i++)
        {
            Do("wait 0.02");
        }
        Assert.True(MainMenu.current.IsSinging());
    }

    static string Capture(string input, Action run)
    {
        TextReader inWas = Console.In;
        TextWriter outWas = Console.Out, errorWas = Console.Error;
        StringWriter output = new StringWriter();
        Console.SetIn(new StringReader(input + "\n"));
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            run();
        }
        finally
        {
            Console.SetIn(inWas);
            Console.SetOut(outWas);
            Console.SetError(errorWas);
        }
        return output.ToString();
    }

    // A member of the scene by the start's path: "Jukebox.currentSelectedSong", "MainMenu.songNameInput".
    public static T Get<T>(string path) => (T)Program.Resolve(path);

    public static string Text(string path) => Get<string>(path + ".text");

    public static AudioSource Audio => AudioSourceManager.instrumental.AudioSource();

    public static string Pick(int index) => $"call Jukebox EventSystemSelectSongButton {index}\nwait 0.5";

    public static void Has(string printed, params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.Contains(line, printed);
        }
    }

    public static void Near(float expected, float actual, float within = 0.045f)
    {
        Assert.True(Math.Abs(expected - actual) <= within, $"expected {expected} ± {within}, got {actual}");
    }

    public static void Near(Color expected, Color actual)
    {
        Near(expected.r, actual.r, 0.02f);
        Near(expected.g, actual.g, 0.02f);
        Near(expected.b, actual.b, 0.02f);
        Near(expected.a, actual.a, 0.02f);
    }
}
