using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab of the main menu: its button, its content and its neighbours by name.
/// </summary>
[Serializable]
public class TabSection
{
    public string sectionName;
    public Button tabButton;
    public GameObject holder;
    public GameObject firstSelectedButton;
    public string previousSection;
    public string nextSection;
}
