using UnityEngine;

/// <summary>
/// Inspector grouping of the fields that follow; read only by the editor.
/// </summary>
public class FoldoutAttribute : PropertyAttribute
{
    public string name;
    public bool foldEverything;
    public bool styled;
    public bool readOnly;

    public FoldoutAttribute(string name, bool foldEverything = false, bool styled = false, bool readOnly = false)
    {
        this.name = name;
        this.foldEverything = foldEverything;
        this.styled = styled;
        this.readOnly = readOnly;
    }
}
