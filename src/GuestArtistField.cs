using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A guest artist row of the metadata menu. It reports its index back to MainMenu.
/// </summary>
public class GuestArtistField : MonoBehaviour
{
    public int index;
    public Zalvoria_InputField inputField;
    [SerializeField] private Button removeButton;

    private void Awake()
    {
        inputField.onValueChanged.AddListener(text => MainMenu.current.SetGuestName(text, index));
        removeButton.onClick.AddListener(() => MainMenu.current.RemoveGuest(index));
    }
}
