/*
 * Builds scene 0 in code. Build creates the camera, the event system and the program's components,
 * and gives a few fields fixed values. Wire then fills each component's still-empty serialized
 * references through reflection, and Make creates an object named "Owner.field" or hands back a
 * shared one. Afterwards Build lays out the songs list and slider, adds the widgets' listeners and
 * deactivates the menus in startInactive. made and singles are static and shared by Build, Wire
 * and Make, so they must be set before any wiring. Holder calls Find, which throws when no object
 * has the name, so a holder's own field must be wired before the fields listed inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene 0, built in code as the engine would load it from the scene file: the program's
/// components, each serialized reference filled with a UI object named "Component.field", the
/// shared objects, the templates (prefab assets) and the widgets' listeners.
/// </summary>
public static class Scene0
{
    // Objects that stand inside a holder which a script shows and hides with SetActive.
    static readonly Dictionary<string, string[]> holders = new Dictionary<string, string[]>
    {
        { "Jukebox.songInfoHolder", new[] { "coverDisplay", "songNameDisplay", "bpmDisplay", "lengthDisplay", "genreDisplay", "artistDisplay", "albumDisplay", "releaseDateDisplay", "difficultyStars", "playInstrumentalBTN", "editInstrumentalLyricsBTN", "saveInstrumentalBTN" } },
        { "Jukebox.errorInfoHolder", new[] { "songErrorDisplay" } },
        { "Jukebox.corruptSongWarnHolder", new[] { "corruptSongNameDisplay", "corruptSongErrorMessageDisplay", "openCorruptSongBTN" } },
        { "MainMenu.metadataMenu", new[] { "coverInput", "difficultyStars", "songNameInput", "artistInput", "BPMInput", "lengthInput", "genreInput", "albumInput", "releaseInput", "voiceCommandInput", "guestArtistsLayout", "addGuestArtistButton" } },
        { "MainMenu.customizationWindow", new[] { "overlayDropdown", "backgroundOpacitySlider", "overlayOpacitySlider", "gradientOpacitySlider", "backgroundColorInput", "overlayColorInput", "lyricsColorInput", "metadataColorInput", "backgroundURLInput" } },
        { "MainMenu.lyricsEditorMenu", new[] { "lyricFieldDisplayList", "lyricsSongNameDisplay", "lyricsModeDisplay", "copyInstrumentalButton", "copyVocalsButton" } },
        { "MainMenu.lyricsTimesMenu", new[] { "decisionCoverDisplay", "decisionSongNameDisplay", "decisionArtistNameDisplay", "decisionLyricsModeDisplay" } },
    };

    // The menus that the scripts open with SetActive(true).
    static readonly string[] startInactive = { "Jukebox.songInfoHolder", "Jukebox.errorInfoHolder", "Jukebox.corruptSongWarnHolder", "MainMenu.metadataMenu", "MainMenu.customizationWindow", "MainMenu.lyricsEditorMenu", "MainMenu.lyricsTimesMenu", "MainMenu.postEditorMenu" };

    /// <summary>
    /// Animators shared by field name alone: any wired Animator field named songsListingMenu or
    /// postEditorMenu, on any component, gets the same Animator.
    /// </summary>
    static Dictionary<string, Component> made;
    /// <summary>
    /// Components shared by exact field type, filled by Single and by the AudioSource entry in
    /// Build; a field declared as a base type does not match.
    /// </summary>
    static Dictionary<Type, Component> singles;
    /// <summary>
    /// Every Camera field that Make fills gets this camera.
    /// </summary>
    static Camera camera;

    public static void Build()
    {
        // Both maps are recreated so that a second Build does not hand out objects from an earlier
        // scene.
        made = new Dictionary<string, Component>();
        singles = new Dictionary<Type, Component>();

        camera = New("Main Camera").AddComponent<Camera>();
        // The tag lets Camera.main find this camera.
        camera.gameObject.tag = "MainCamera";
        New("EventSystem").AddComponent<EventSystem>();

        MainMenu mainMenu = New("MainMenu").AddComponent<MainMenu>();
        Jukebox jukebox = New("Jukebox").AddComponent<Jukebox>();
        MP3Downloader downloader = New("MP3Downloader").AddComponent<MP3Downloader>();
        // Single registers the component in singles, so every LyricsSync field wired later
        // receives this one instance.
        LyricsSync lyricsSync = Single<LyricsSync>();
        AudioSourceManager audioManager = New("AudioSourceManager").AddComponent<AudioSourceManager>();
        // The AudioSource sits on the manager's own object, and registering it makes the manager's
        // audioSource field, and any other AudioSource field, share it.
        singles[typeof(AudioSource)] = audioManager.gameObject.AddComponent<AudioSource>();
        BackgroundColor background = Single<BackgroundColor>();
        ToastNotification toast = New("ToastNotification").AddComponent<ToastNotification>();
        ScrollRectListAutoScroll autoScroller = Single<ScrollRectListAutoScroll>();
        CollapsableUI collapsable = New("CollapsableUI").AddComponent<CollapsableUI>();
        // Preferred height 300 and minimum height 100 for the collapsible panel's layout.
        collapsable.gameObject.AddComponent<LayoutElement>().preferredHeight = 300;
        collapsable.gameObject.GetComponent<LayoutElement>().minHeight = 100;
        New("DraggableUI").AddComponent<DraggableUI>();

        // The songs list menu's Animator and the post editor menu (which holds PostEditor) are
        // shared by MainMenu and PostEditor.
        made["songsListingMenu"] = New("MainMenu.songsListingMenu").AddComponent<Animator>();
        Animator postEditorMenu = New("MainMenu.postEditorMenu").AddComponent<Animator>();
        made["postEditorMenu"] = postEditorMenu;
        PostEditor postEditor = postEditorMenu.gameObject.AddComponent<PostEditor>();

        Set(mainMenu, "sections", Tabs());
        // "Inicio" is the first tab, the only one whose holder Tabs leaves active.
        Set(mainMenu, "currentSection", "Inicio");
        Set(mainMenu, "backgroundDefaultColor", Color.black);
        Set(mainMenu, "lyricsDefaultColor", Color.white);
        Set(postEditor, "maxZoom", 4f);

        // Components of program types reached through these references are wired recursively by
        // Make, so they are not listed here.
        foreach (Component component in new Component[] { mainMenu, jukebox, downloader, lyricsSync, audioManager, background, toast, autoScroller, collapsable, postEditor })
        {
            Wire(component);
        }

        // The songs list fills the screen and is the auto scroller's content: a layout group stacks
        // its rows, 150 high, and a scroll asks for a visibility check.
        ScrollRect songsList = Get<ScrollRect>(autoScroller, "scrollRect");
        // Centred at (960, 540) with size 1920×1080, the list covers a 1920×1080 screen.
        songsList.transform.position = new Vector3(960, 540, 0);
        ((RectTransform)songsList.transform).sizeDelta = new Vector2(1920, 1080);
        // The cast holds because New gives every object a RectTransform, and Make returns that
        // transform for Transform fields.
        songsList.content = (RectTransform)Get<Transform>(jukebox, "songsListDisplay");
        songsList.content.gameObject.AddComponent<LayoutGroup>();
        songsList.onValueChanged.AddListener(_ => jukebox.RequestCheckVisibility());
        songsList.content.localPosition = new Vector3(960, 540, 0);
        SongButton songButton = Get<SongButton>(jukebox, "songButtonTemplate");
        ((RectTransform)songButton.transform).sizeDelta = new Vector2(1920, 150);
        // The cover is a 150 square, matching the 150 row height.
        Get<RawImage>(songButton, "coverDisplay").rectTransform.sizeDelta = new Vector2(150, 150);

        // The post editor's slider sits in the middle of the screen, 1000 wide; its markers and
        // borders share its origin.
        Zalvoria_Slider slider = Get<Zalvoria_Slider>(postEditor, "musicProgressSlider");
        slider.transform.position = new Vector3(960, 540, 0);
        foreach (string field in new[] { "markersHolder", "leftBorder", "rightBorder" })
        {
            // With worldPositionStays false, the children keep their local zero and so sit on the
            // slider's origin.
            Get<Transform>(postEditor, field).SetParent(slider.transform, false);
        }
        // ±500 puts the borders at the ends of a 1000-wide track, the width Make gives every
        // Slider.
        Get<Transform>(postEditor, "leftBorder").localPosition = new Vector3(-500, 0, 0);
        Get<Transform>(postEditor, "rightBorder").localPosition = new Vector3(500, 0, 0);

        // The lyric list's layout group and its size fitter are one object.
        ContentSizeFitter fitter = Get<LayoutGroup>(mainMenu, "lyricFieldDisplayList").gameObject.AddComponent<ContentSizeFitter>();
        // The fitter is written into MainMenu's lyricsListSizeFitter field by name.
        Set(mainMenu, "lyricsListSizeFitter", fitter);

        // The widgets' listeners, as the scene file holds them.
        Get<Zalvoria_InputField>(jukebox, "searchBar").onValueChanged.AddListener(jukebox.SearchSong);
        Get<Zalvoria_InputField>(mainMenu, "backgroundURLInput").onEndEdit.AddListener(mainMenu.SetBackgroundURL);
        Get<Zalvoria_InputField>(mainMenu, "backgroundColorInput").onValueChanged.AddListener(mainMenu.SetBGColor);
        Get<Zalvoria_InputField>(mainMenu, "overlayColorInput").onValueChanged.AddListener(mainMenu.SetOverlayColor);
        Get<Zalvoria_InputField>(mainMenu, "lyricsColorInput").onValueChanged.AddListener(mainMenu.SetLyricsColor);
        Get<Zalvoria_InputField>(mainMenu, "metadataColorInput").onValueChanged.AddListener(mainMenu.SetMetadataColor);
        Get<Zalvoria_Slider>(mainMenu, "backgroundOpacitySlider").onValueChanged.AddListener(mainMenu.SetBGOpacity);
        Get<Zalvoria_Slider>(mainMenu, "overlayOpacitySlider").onValueChanged.AddListener(mainMenu.SetOverlayOpacity);
        Get<Zalvoria_Slider>(mainMenu, "gradientOpacitySlider").onValueChanged.AddListener(mainMenu.SetGradientOpacity);
        TMP_Dropdown overlays = Get<TMP_Dropdown>(mainMenu, "overlayDropdown");
        // Options are added in order, so the index SetOverlayTexture receives is 0 for "Ninguno",
        // 1 for "Puntos" and 2 for "Líneas".
        foreach (string option in new[] { "Ninguno", "Puntos", "Líneas" })
        {
            overlays.options.Add(new TMP_Dropdown.OptionData { text = option });
        }
        overlays.onValueChanged.AddListener(mainMenu.SetOverlayTexture);
        Toggle mp3 = Get<Toggle>(downloader, "MP3Toggle");
        // The toggle starts on without raising onValueChanged, and its listener is only added on
        // the next line.
        mp3.SetIsOnWithoutNotify(true);
        mp3.onValueChanged.AddListener(downloader.ApplyAudioToggle);
        Get<Toggle>(downloader, "MP4Toggle").onValueChanged.AddListener(downloader.ApplyVideoToggle);
        // The "Next" animation of the lyrics calls SetLyricsOnScreen through an animation event.
        Get<Animator>(mainMenu, "lyricsAnimator").AddTriggerListener("Next", () => mainMenu.SetLyricsOnScreen());

        // Deactivation comes last, so every child was created while its holder was still active;
        // Find includes inactive objects either way.
        foreach (string name in startInactive)
        {
            Find(name).SetActive(false);
        }
    }

    /// <summary>
    /// Creates the three tabs in order, each with an animated button, a holder and a first-selected
    /// button parented inside that holder. previousSection and nextSection link neighbours, and the
    /// ends get an empty string: "Descargas" has previous "Inicio" and next "Opciones", while
    /// "Inicio" has no previous. Only the first holder stays active.
    /// </summary>
    static TabSection[] Tabs()
    {
        string[] names = { "Inicio", "Descargas", "Opciones" };
        TabSection[] sections = new TabSection[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            Button tabButton = New("Tab." + names[i]).AddComponent<Button>();
            tabButton.gameObject.AddComponent<Animator>();
            sections[i] = new TabSection
            {
                sectionName = names[i],
                tabButton = tabButton,
                holder = New("Tab." + names[i] + ".holder"),
                firstSelectedButton = New("Tab." + names[i] + ".firstSelectedButton"),
                previousSection = i > 0 ? names[i - 1] : string.Empty,
                nextSection = i + 1 < names.Length ? names[i + 1] : string.Empty,
            };
            sections[i].firstSelectedButton.AddComponent<Button>();
            sections[i].firstSelectedButton.transform.SetParent(sections[i].holder.transform);
            sections[i].holder.SetActive(i == 0);
        }
        return sections;
    }

    /// <summary>
    /// Fills every serialized reference of the component that is still empty: the shared object
    /// for a shared type, else a new child object named "Component.field" with a component of
    /// the field's type. Templates become prefab assets.
    /// </summary>
    static void Wire(Component owner)
    {
        string ownerName = owner.GetType().Name;
        foreach (FieldInfo field in Fields(owner.GetType()))
        {
            Type type = field.FieldType;
            object value = field.GetValue(owner);
            string name = ownerName + "." + field.Name;
            // A field listed under one of this owner's holders is placed inside that holder;
            // otherwise it goes under the owner. SongButton's coverDisplay stays under SongButton,
            // because only keys starting with "SongButton." would match.
            Transform parent = Holder(ownerName, field.Name) ?? owner.transform;

            if (type == typeof(GameObject) && (GameObject)value == null)
            {
                field.SetValue(owner, New(name, parent));
            }
            else if (type == typeof(GameObject[]) && ((GameObject[])value).Length == 0)
            {
                // An empty GameObject array gets five objects named "Owner.field[0]" through
                // "Owner.field[4]".
                field.SetValue(owner, Enumerable.Range(0, 5).Select(i => New(name + "[" + i + "]", parent)).ToArray());
            }
            else if (type == typeof(Sprite[]) && ((Sprite[])value).Length == 0)
            {
                // An empty Sprite array gets three blank sprites.
                field.SetValue(owner, new[] { new Sprite(), new Sprite(), new Sprite() });
            }
            else if (type == typeof(RenderTexture) && (RenderTexture)value == null)
            {
                // A missing RenderTexture gets a 1920×1080 texture with no depth buffer.
                field.SetValue(owner, new RenderTexture(1920, 1080, 0));
            }
            else if (typeof(Component).IsAssignableFrom(type) && (Component)value == null)
            {
                field.SetValue(owner, Make(type, name, field.Name, parent));
            }
        }
    }

    /// <summary>
    /// Chooses in this order: the scene camera, a registered single of the exact type, a shared
    /// Animator by field name, and otherwise a new object. A Transform or RectTransform field gets
    /// the new object's own transform instead of an added component.
    /// </summary>
    static Component Make(Type type, string name, string fieldName, Transform parent)
    {
        if (type == typeof(Camera))
        {
            return camera;
        }
        if (singles.TryGetValue(type, out Component single))
        {
            return single;
        }
        if (type == typeof(Animator) && made.TryGetValue(fieldName, out Component shared))
        {
            return shared;
        }

        GameObject go = New(name, parent);
        if (type == typeof(Transform) || type == typeof(RectTransform))
        {
            return go.transform;
        }

        // An abstract field type is replaced by a concrete type from Concrete.
        Component component = go.AddComponent(Concrete(type));
        if (component is Slider slider)
        {
            // A slider gets a child handle and a 1000×20 size, which the post editor's border
            // positions depend on.
            slider.handleRect = (RectTransform)New(name + ".handle", go.transform).transform;
            ((RectTransform)go.transform).sizeDelta = new Vector2(1000, 20);
        }
        if (component is Selectable)
        {
            // Each Selectable gets its own Animator.
            go.AddComponent<Animator>();
        }
        if (type.Assembly == typeof(MainMenu).Assembly)
        {
            // A program-assembly component is wired before it is returned, so nested references
            // such as a template's children exist.
            Wire(component);
        }
        if (fieldName.EndsWith("Template"))
        {
            // A field ending in "Template", such as songButtonTemplate, becomes a prefab after
            // wiring, so the prefab already holds its wired children.
            EngineHost.MakePrefab(go);
        }
        return component;
    }

    static T Single<T>() where T : Component
    {
        T component = New(typeof(T).Name).AddComponent<T>();
        singles[typeof(T)] = component;
        return component;
    }

    static Type Concrete(Type type)
    {
        // Takes the first non-abstract subtype that GetTypes returns from the same assembly; First
        // throws when there is none.
        return type.IsAbstract ? type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract) : type;
    }

    static Transform Holder(string ownerName, string fieldName)
    {
        foreach (var pair in holders)
        {
            // Keys are "Owner.holderField", so the owner prefix keeps the same field name under
            // different owners apart, as with difficultyStars in Jukebox and in MainMenu.
            if (pair.Key.StartsWith(ownerName + ".") && pair.Value.Contains(fieldName))
            {
                return Find(pair.Key).transform;
            }
        }
        return null;
    }

    static GameObject Find(string name)
    {
        // The true argument searches inactive objects too; the first object with the exact name
        // wins, and First throws when none has it.
        return UnityEngine.Object.FindObjectsOfType<Transform>(true).First(t => t.name == name).gameObject;
    }

    static IEnumerable<FieldInfo> Fields(Type type)
    {
        // The walk climbs base types while they belong to the program's assembly, so engine base
        // classes such as MonoBehaviour are never scanned.
        for (; type != null && type.Assembly == typeof(MainMenu).Assembly; type = type.BaseType)
        {
            // DeclaredOnly lists each level's fields once; private fields of base classes are only
            // reachable this way.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Public fields and fields marked [SerializeField] count, matching what the engine
                // serializes.
                if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                {
                    yield return field;
                }
            }
        }
    }

    static GameObject New(string name, Transform parent = null)
    {
        // Every object is made with a RectTransform, so the casts to RectTransform elsewhere hold.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
        {
            // With no parent the object stays a scene root, which Program.Show walks from.
            go.transform.SetParent(parent);
        }
        return go;
    }

    static T Get<T>(object owner, string field)
    {
        // The field is looked up on the runtime type only, so a private field of a base class is
        // not found and the null FieldInfo throws.
        return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
    }

    static void Set(object owner, string field, object value)
    {
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
    }
}
