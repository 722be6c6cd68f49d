/// <summary>
/// Load state of a song list entry.
/// </summary>
public enum SongState
{
    Idle,
    Loading,
    Loaded,
    Error
}
