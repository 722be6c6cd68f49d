using System;
using System.Collections.Generic;

/// <summary>
/// The lines of one lyrics file; lyrics.json and "vocals lyrics.json" hold its JSON form.
/// </summary>
[Serializable]
public class LyricsHolder
{
    public List<Lyric> lyrics = new List<Lyric>();
}
