using UnityEngine;

/// <summary>
/// Hides a field in the inspector depending on another field; read only by the editor.
/// </summary>
public class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField;
    public bool hideInInspector;
    public bool hideInverse;
    public bool onlyHideInPlayMode;

    public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector = false, bool hideInverse = false, bool onlyHideInPlayMode = false)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.hideInInspector = hideInInspector;
        this.hideInverse = hideInverse;
        this.onlyHideInPlayMode = onlyHideInPlayMode;
    }
}
