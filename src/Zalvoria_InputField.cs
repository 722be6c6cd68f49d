using TMPro;

/// <summary>
/// The program's text field.
/// </summary>
public class Zalvoria_InputField : TMP_InputField
{
}
