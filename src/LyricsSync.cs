using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the LyricsHolder being edited or recorded. While the karaoke runs in manual mode, every
/// advance (Space or left click, 0.2 s apart, as in MainMenu.Update) stamps the song time as the
/// new line's showAt and the previous line's hideAt; when the run stops, the line showing ends at
/// the last time seen.
/// </summary>
public class LyricsSync : MonoBehaviour
{
    private LyricsHolder lyricsHolder = new LyricsHolder();
    private int currentIndex = -1;
    private float actionDelay;
    private float lastTime;
    private bool recording;

    private void Update()
    {
        MainMenu menu = MainMenu.current;

        if (!menu || !menu.manualControl || !menu.IsSinging())
        {
            // The run has just stopped: the line showing ends at the last time seen.
            if (recording)
            {
                recording = false;

                if (currentIndex >= 0 && currentIndex < lyricsHolder.lyrics.Count)
                    lyricsHolder.lyrics[currentIndex].hideAt = lastTime;
            }

            return;
        }

        recording = true;
        lastTime = menu.GetCurrentSongTime();

        // Same debounce as MainMenu.Update, so both advance on the same press.
        actionDelay += Time.deltaTime;

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0))
        {
            if (actionDelay > 0.2f)
            {
                StampNextLyric(lastTime);
                actionDelay = 0;
            }
        }
    }

    private void StampNextLyric(float time)
    {
        List<Lyric> lyrics = lyricsHolder.lyrics;
        currentIndex++;

        if (currentIndex < lyrics.Count)
            lyrics[currentIndex].showAt = time;

        if (currentIndex - 1 >= 0 && currentIndex - 1 < lyrics.Count)
            lyrics[currentIndex - 1].hideAt = time;
    }

    /// <summary>
    /// Keeps the given object itself, so stamps and edits change it directly.
    /// </summary>
    public void LoadLyricsHolder(LyricsHolder holder)
    {
        lyricsHolder = holder;
    }

    public void AddLyrics(string lyric)
    {
        lyricsHolder.lyrics.Add(new Lyric(lyric));
    }

    /// <summary>
    /// Throws when index is out of range; callers catch it.
    /// </summary>
    public void SetLyrics(string lyric, int index)
    {
        lyricsHolder.lyrics[index].lyric = lyric;
    }

    public void DeleteLyric(int index)
    {
        lyricsHolder.lyrics.RemoveAt(index);
    }

    public void MoveLyrics(int from, int to)
    {
        Lyric lyric = lyricsHolder.lyrics[from];
        lyricsHolder.lyrics.RemoveAt(from);
        lyricsHolder.lyrics.Insert(to, lyric);
    }

    public void SaveLyricsToFile(string path)
    {
        File.WriteAllText(path, JsonUtility.ToJson(lyricsHolder));
    }

    /// <summary>
    /// Starts a new recording from before the first line. The debounce counter is kept, like
    /// MainMenu's, so the two keep advancing on the same presses in later runs.
    /// </summary>
    public void ResetLyricSync()
    {
        currentIndex = -1;
        lastTime = 0;
        recording = false;
    }
}
