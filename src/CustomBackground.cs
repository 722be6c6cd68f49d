/*
 * A song's karaoke theme as plain serializable data: three opacities, an overlay index and four
 * colours held as strings. The parameterless constructor leaves the numbers at zero and the
 * strings null, and the other constructor copies each argument into the field of the same name.
 */
using System;

/// <summary>
/// A song's karaoke theme; customization.cbg holds its JSON form.
/// </summary>
[Serializable]
public class CustomBackground
{
    public float backgroundOpacity;
    public float overlayOpacity;
    public float gradientOpacity;
    public int overlayIndex;
    public string backgroundTintColor;
    public string overlayTintColor;
    public string lyricsColor;
    public string metadataColor;

    public CustomBackground()
    {
    }

    public CustomBackground(float backgroundOpacity, float overlayOpacity, float gradientOpacity, int overlayIndex, string backgroundTintColor, string overlayTintColor, string lyricsColor, string metadataColor)
    {
        this.backgroundOpacity = backgroundOpacity;
        this.overlayOpacity = overlayOpacity;
        this.gradientOpacity = gradientOpacity;
        this.overlayIndex = overlayIndex;
        this.backgroundTintColor = backgroundTintColor;
        this.overlayTintColor = overlayTintColor;
        this.lyricsColor = lyricsColor;
        this.metadataColor = metadataColor;
    }
}
