/*
 * Builds the game's interface in code: a root canvas with an event system, a hidden pause menu
 * holding a hidden Settings screen, and a hidden text field. The Settings manager gets its two tab
 * colours, its first page, a tooltip panel and a back button wired to OnBack. Each page under
 * Pages gets a tab button whose click calls that page's Show. Small helpers make sized objects,
 * text children, link-styled buttons, hidden pages and labelled rows. The static fields keep the
 * canvas, pause menu and manager for the host to reach once Build has run.
 */
using Sons.Gui;
using Sons.Gui.Options;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>The game's scene as the plug-in finds it: a canvas with the pause menu, its Settings screen, and an event system.</summary>
internal static class GameMenu
{
    /// <summary>
    /// Set only by Build, so all three are null until it has run.
    /// </summary>
    internal static Transform Canvas;
    internal static PauseMenu Pause;
    internal static OptionsGuiManager Options;

    /// <summary>
    /// Given to the manager and also used here to tint the tabs at the start: the gameplay tab gets
    /// Active because it is the first page.
    /// </summary>
    private static readonly Color Active = new(1f, 0.8f, 0.2f);
    private static readonly Color Inactive = new(0.5f, 0.5f, 0.5f);

    internal static void Build()
    {
        // A null parent makes the canvas a root object; everything else hangs below it.
        Canvas = Node("Canvas", null, 1920, 1080).transform;
        Canvas.gameObject.AddComponent<Canvas>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        var pause = Node("PauseMenu", Canvas);
        // Starts hidden; the host's "settings" command activates it together with the Settings
        // screen.
        pause.SetActive(false);
        Pause = pause.AddComponent<PauseMenu>();
        Text("Title", Node("PausePanel", pause.transform).transform, "Paused");

        var screen = Node("OptionsScreen", pause.transform, 1600, 900);
        screen.SetActive(false);
        Options = screen.AddComponent<OptionsGuiManager>();
        Options._activeColor = Active;
        Options._inactiveColor = Inactive;
        Pause._optionsGui = Options;

        var titles = Node("TitlePanel", screen.transform).transform;
        var pages = Node("Pages", screen.transform).transform;
        var gameplay = Page<GameplayOptionsGui>("GameplayPage", pages);
        Page<OptionsGui>("VideoPage", pages);
        var controls = Page<OptionsGui>("ControlsPage", pages);
        // The true argument is needed because Page deactivates every page, and without it no tabs
        // would be made. Tabs follow child order: Gameplay, Video, Controls.
        foreach (var page in pages.GetComponentsInChildren<OptionsGui>(true))
        {
            // "GameplayPage" gives a tab object named, and labelled, "Gameplay".
            var tab = LinkButton(page.name.Replace("Page", ""), titles, page.name.Replace("Page", ""));
            tab.gameObject.AddComponent<Image>().color = page == gameplay ? Active : Inactive;
            tab.onClick.AddPersistentListener(page, nameof(OptionsGui.Show));
        }
        Node("Divider", titles).AddComponent<Image>();
        Options._firstPage = gameplay;

        var tooltip = Node("TooltipPanel", screen.transform);
        // The panel's own background alpha is 0.2, while the controller is told to start from 0.8
        // for the background and 1 for the text.
        tooltip.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.2f);
        var tips = tooltip.AddComponent<OptionGuiTooltipController>();
        tips._initialBackgroundColorAlpha = 0.8f;
        tips._initialTextColorAlpha = 1f;
        // Left empty; the host's "show" command prints this Text, found under TooltipPanel, as the
        // tooltip line.
        Text("Text", tooltip.transform, "");

        var anchor = Node("LeftAnchor", Node("Panel", screen.transform).transform).transform;
        Options._backButton = LinkButton("BackButton", anchor, "Back");
        Options._backButton.onClick.AddPersistentListener(Options, nameof(OptionsGuiManager.OnBack));
        LinkButton("ResetButton", anchor, "Reset");

        // The gameplay page: a scroll list holding one section with a dropdown row and a slider row.
        var scroll = Node("Scroll", gameplay.transform, 1000, 700).AddComponent<ScrollRect>();
        // The hierarchy is Scroll/Viewport/Content, and the section is placed in Content.
        scroll.content = (RectTransform)Node("Content", Node("Viewport", scroll.transform, 1000, 700).transform, 1000, 700).transform;
        var section = Node("Section", scroll.content);
        Text("Title", section.transform, "Game");
        var rows = Node("Rows", section.transform).transform;
        var choice = Row("DifficultyRow", rows, "Difficulty");
        var control = Node("Control", choice.transform).transform;
        Node("DropdownBacking", control).AddComponent<Image>();
        var dropdown = Node("Dropdown", control).AddComponent<SonsDropdown>();
        // Index 0 is "Normal" and index 1 is "Hard"; the host's "choose" command sets the index.
        dropdown.options.AddRange(["Normal", "Hard"]);
        Node("LeftButton", control).AddComponent<Button>();
        Node("RightButton", control).AddComponent<Button>();
        var sliderPanel = Node("SliderPanel", Row("VolumeRow", rows, "Volume").transform).transform;
        // Only the upper bound is set; the readout text below starts at "0".
        Node("Slider", sliderPanel).AddComponent<SonsSlider>().maxValue = 100f;
        Text("ReadoutLabel", sliderPanel, "0");

        // The controls page: a key row and the reset button.
        var key = Node("JumpRow", controls.transform);
        key.AddComponent<RebindingInputOptionGui>();
        key.AddComponent<DynamicInputIcon>();
        Text("Label", Node("LabelPanel", key.transform).transform, "Jump");
        var keyButton = Node("KeyButton", key.transform);
        keyButton.AddComponent<Button>();
        Text("Text", keyButton.transform, "Space");
        Node("InputIcon", key.transform).AddComponent<Image>();
        Node("WarnIndicator01", key.transform).AddComponent<Image>();
        LinkButton("ResetBindingsButton", controls.transform, "Reset bindings");

        // A text field of the scene, not shown.
        var field = Node("ChatField", Canvas);
        field.SetActive(false);
        field.AddComponent<TMP_InputField>().placeholder = Text("Placeholder", field.transform, "Type here");
    }

    /// <summary>
    /// SetParent with false keeps the local position and size rather than world ones. Width and
    /// height default to 0.
    /// </summary>
    private static GameObject Node(string name, Transform parent, float width = 0f, float height = 0f)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    private static TMP_Text Text(string name, Transform parent, string text)
    {
        var t = Node(name, parent).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// The label is a Text child named "Text", which LinkTextGui is given and which the host can
    /// find by its words.
    /// </summary>
    private static Button LinkButton(string name, Transform parent, string text)
    {
        var go = Node(name, parent);
        go.AddComponent<LinkTextGui>()._text = Text("Text", go.transform, text);
        return go.AddComponent<Button>();
    }

    private static T Page<T>(string name, Transform parent) where T : OptionsGui
    {
        var page = Node(name, parent);
        // Deactivated before the component is added, so every page starts hidden.
        page.SetActive(false);
        return page.AddComponent<T>();
    }

    private static GameObject Row(string name, Transform parent, string label)
    {
        // Every row is 800 by 60, with its label in a LabelPanel child.
        var row = Node(name, parent, 800, 60);
        row.AddComponent<HorizontalLayoutGroup>();
        Text("Label", Node("LabelPanel", row.transform).transform, label);
        return row;
    }
}
