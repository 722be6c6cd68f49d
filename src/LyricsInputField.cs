using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the lyrics editor. It reports its lyricIndex back to MainMenu on every edit, delete
/// or move.
/// </summary>
public class LyricsInputField : MonoBehaviour
{
    public int lyricIndex;
    public Zalvoria_InputField inputField;
    [SerializeField] private Button deleteButton;
    [SerializeField] private Button moveUpButton;
    [SerializeField] private Button moveDownButton;

    private void Awake()
    {
        // onEndEdit, not onValueChanged: LoadLyrics sets the text before it sets lyricIndex.
        inputField.onEndEdit.AddListener(text => MainMenu.current.ChangeLyrics(text, lyricIndex));
        deleteButton.onClick.AddListener(() => MainMenu.current.DeleteLyric(lyricIndex));
        moveUpButton.onClick.AddListener(() => MainMenu.current.MoveLyric(lyricIndex, lyricIndex - 1));
        moveDownButton.onClick.AddListener(() => MainMenu.current.MoveLyric(lyricIndex, lyricIndex + 1));
    }
}
