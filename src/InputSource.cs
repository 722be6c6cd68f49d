/// <summary>
/// The device the user used last.
/// </summary>
public enum InputSource
{
    Keyboard,
    Mouse
}
