using System;

/// <summary>
/// One lyric line, shown between showAt and hideAt (seconds from the start of the track).
/// </summary>
[Serializable]
public class Lyric
{
    public string lyric;
    public float showAt;
    public float hideAt;

    public Lyric()
    {
    }

    public Lyric(string lyric)
    {
        this.lyric = lyric;
    }

    public Lyric(string lyric, float showAt, float hideAt)
    {
        this.lyric = lyric;
        this.showAt = showAt;
        this.hideAt = hideAt;
    }
}
