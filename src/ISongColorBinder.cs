using UnityEngine;

/// <summary>
/// Receives the average cover colour of the song selected in the Jukebox.
/// </summary>
public interface ISongColorBinder
{
    void SetColor(Color color);
}
