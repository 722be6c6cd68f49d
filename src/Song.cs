using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One song folder: the data.txt fields, then the cover, audio and lyrics of a full load.
/// </summary>
[Serializable]
public class Song
{
    public string mainPath;
    public string songName;
    public string albumName;
    public string releaseDate;
    public string artistName;
    public int bpm;
    public string length;
    public string genre;
    public string voiceCommandName;
    public int difficulty;
    public List<string> guestArtists = new List<string>();

    public Texture2D cover;
    public Color averageColor;
    public AudioClip instrumentalTrack;
    public AudioClip song;
    public LyricsHolder lyrics;
    public LyricsHolder vocalsLyrics;

    /// <summary>
    /// The main artist, followed by the guests that are not blank: "A ft. B, C".
    /// </summary>
    public string GetArtists()
    {
        List<string> guests = new List<string>();

        foreach (string guest in guestArtists)
        {
            if (!string.IsNullOrWhiteSpace(guest))
                guests.Add(guest);
        }

        if (guests.Count == 0)
            return artistName;

        return artistName + " ft. " + string.Join(", ", guests);
    }
}
