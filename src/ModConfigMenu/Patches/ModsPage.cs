using BelneTro.SotfCommon;
using ModConfigMenu.Logic;

namespace ModConfigMenu.Patches;

/// <summary>
/// the page itself, a copy of the game's options screen
/// </summary>
internal static class ModsPage
{
    private const string PageName = "ModConfigMenu_Page";
    private const string ModsTabName = "ModConfigMenu_Tab";
    private const string SearchBarName = "ModConfigMenu_Search";
    private const string TitlePanel = "TitlePanel";
    private const string TooltipText = "TooltipPanel/Text";
    private const string BottomBack = "Panel/LeftAnchor/BackButton";
    private const string BottomReset = "Panel/LeftAnchor/ResetButton";
    private const string LabelPanel = "LabelPanel";
    private const string RowLabel = "LabelPanel/Label";
    private const string ReadoutLabel = "SliderPanel/ReadoutLabel";
    private const string LeftArrow = "LeftButton";
    private const string RightArrow = "RightButton";
    private const string DropdownBacking = "DropdownBacking";
    private const string KeyIcon = "InputIcon";
    private const string KeyWarning = "WarnIndicator01";
    private const string DefaultButton = "ResetBindingsButton";
    private const string GridLineName = "ModConfigMenu_GridLine";

    /// <summary>
    /// the game's own behaviours taken out of every copy, by type name
    /// </summary>
    private static readonly HashSet<string> GameLogic = new()
    {
        "OptionsGuiManager",
        "OptionGuiTooltipController",
        "LocalizeStringEvent",
        "LocalizedLinkText",
        "LinkSliderToText",
        "RebindingInputOptionGui",
        "InputGamepadMenuHelper",
        "InputActionMapState",
        "BackButton",
        "ResetButton",
        "ApplyButton",
        "GameObjectLocalizer"
    };

    private static readonly KeyCode[] AllKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
    private static readonly HashSet<KeyCode> Modifiers = new()
    {
        KeyCode.LeftShift, KeyCode.RightShift,
        KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftAlt, KeyCode.RightAlt,
        KeyCode.LeftCommand, KeyCode.RightCommand,
        KeyCode.AltGr
    };

    private static OptionsGuiManager? _builtFrom;
    private static GameObject? _page;
    private static TMP_Text? _tip;
    private static TMP_Text? _searchLabel;
    private static TMP_InputField? _search;
    private static Transform? _modList;
    private static Transform? _settingsList;
    private static RectTransform? _modColumn;
    private static RectTransform? _settingsColumn;
    private static RectTransform? _searchBar;
    private static GameObject? _resetAllButton;
    private static GameObject? _pageModsTab;
    private static int _closedFrame = -10;
    private static float _searchHeight;
    private static GameObject? _sectionTemplate;
    private static GameObject? _choiceRow;
    private static GameObject? _sliderRow;
    private static GameObject? _keyRow;
    private static GameObject? _defaultButton;
    private static GameObject? _inputField;
    private static string? _sectionRowsName;
    private static string? _gameResetText;
    private static readonly List<ModEntry> _mods = new();
    private static readonly List<Section> _sections = new();
    private static readonly Dictionary<int, string> _modTips = new();
    private static readonly Dictionary<int, string> _rowTips = new();
    private static readonly Dictionary<string, bool> _collapsed = new();
    private static Settings.Mod? _shown;
    private static string? _selectedGuid;
    private static string _query = "";
    private static string? _shownTip;
    private static bool _resetArmed;
    private static EventSystem? _events;
    private static PointerEventData? _pointer;
    private static Il2CppSystem.Collections.Generic.List<RaycastResult>? _hits;
    private static Vector3 _lastMouse;
    private static GameObject? _lastSelected;
    private static bool _gamepad;
    private static ConfigEntryBase? _capturing;
    private static Row? _captureRow;
    private static int _captureEndFrame = -10;

    private sealed class ModEntry
    {
        public Settings.Mod Mod = null!;
        public GameObject Go = null!;
        public TMP_Text? Label;
        public string Name = "";
        public string AllText = "";
        public string Tip = "";
        public bool HasSettings;
    }

    private sealed class Section
    {
        public string Key = "";
        public string Title = "";
        public GameObject Go = null!;
        public GameObject Rows = null!;
        public TMP_Text? Label;
        public readonly List<Row> Items = new();
        public readonly List<GameObject> GridLines = new();
    }

    private sealed class Row
    {
        public ConfigEntryBase Entry = null!;
        public ConfigFile Config = null!;
        public Section? Section;
        public GameObject Go = null!;
        public TMP_Text? Label;
        public string Name = "";
        public string Suffix = "";
        public string Haystack = "";
        public Action Refresh = () => { };
        public bool Cell;
        public bool Locked;
    }

    internal static bool IsOpen => _page != null && _page.activeSelf;

    /// <summary>
    /// one more tab in the game's tab bar, its own button that opens the page
    /// </summary>
    internal static void AddTab(OptionsGuiManager options)
    {
        var titles = options.transform.Find(TitlePanel);
        if (titles == null) { Plugin.Logger.LogWarning("Settings screen tab bar not found; Mods tab not added."); return; }

        // the tab is looked up by name first, so a second call on the same screen only sets the
        // text again
        var copy = titles.Find(ModsTabName)?.gameObject;
        if (copy == null)
        {
            // the last of the game's tabs is copied, the Mods tab goes after it
            GameObject? source = null;
            var after = -1;
            for (var i = 0; i < titles.childCount; i++)
                if (titles.GetChild(i).GetComponent<LinkTextGui>() != null) { source = titles.GetChild(i).gameObject; after = i; }
            if (source == null) { Plugin.Logger.LogWarning("No game tab to copy; Mods tab not added."); return; }

            copy = Copy(source, titles);
            copy.name = ModsTabName;

            // where the tab goes
            var position = Plugin.TabPosition.Value;
            // a configured position is clamped to the last child index; a negative one puts the
            // tab just after the last game tab
            copy.transform.SetSiblingIndex(position >= 0 ? Math.Min(position, titles.childCount - 1) : after + 1);

            // the copy starts in the inactive colours, since the source tab may have been the lit
            // one
            var touched = Recolor(copy, options._activeColor, options._inactiveColor);
            OnClick(copy, () => OpenFrom(options));
            ModLog.Trace($"Mods tab added to the Settings screen after '{source.name}' (tab colors: active {options._activeColor}, inactive {options._inactiveColor}; {touched} parts set to inactive).");
        }
        SetButtonText(copy, Plugin.Text(Plugin.TabText, Texts.Mods));
    }

    /// <summary>
    /// what the tab's button does, built on first use from the game's own drawing
    /// </summary>
    private static void OpenFrom(OptionsGuiManager options)
    {
        if (!EnsureBuilt(options)) return;
        // the game's screen is switched off while the page is open; Close turns it on again
        options.gameObject.SetActive(false);
        Show();
    }

    private static bool EnsureBuilt(OptionsGuiManager options)
    {
        if (options == null) { Plugin.Logger.LogError("Game options screen not found; Mods page not shown."); return false; }

        // built once per game options screen; a new screen instance, with another native pointer,
        // builds the page again
        if (_page != null && _builtFrom != null && _builtFrom.Pointer == options.Pointer) return true;

        _builtFrom = options;
        // a failed build leaves the page null, so the next click of the tab tries again instead of
        // showing a half-built page
        try { _page = Build(options); }
        catch (Exception e) { _page = null; Plugin.Logger.LogError($"Mods page could not be built: {e}"); }
        return _page != null;
    }

    /// <summary>
    /// the page shown, pointer, highlight and search set up afresh
    /// </summary>
    private static void Show()
    {
        _page!.SetActive(true);
        _events = EventSystem.current;
        _pointer = _events != null ? new PointerEventData(_events) : null;
        _hits ??= new Il2CppSystem.Collections.Generic.List<RaycastResult>();
        _lastSelected = null;

        // with a gamepad connected the highlight is looked after on every frame
        _gamepad = Input.GetJoystickNames().Any(n => !string.IsNullOrEmpty(n));

        _query = "";
        _search?.SetTextWithoutNotify("");

        ApplyTexts();
        ApplyLayout();
        ShowModList();
        LogLayout();
        ModLog.Trace($"Mods tab clicked: Mods page opened, {_mods.Count} mods ({_mods.Count(m => !m.HasSettings)} without settings, {Plugin.ModsWithoutSettings.Value}).");
    }

    internal static void Close()
    {
        if (!IsOpen) return;

        CancelCapture();
        _page!.SetActive(false);
        _closedFrame = Time.frameCount;
        _events?.SetSelectedGameObject(null);

        // the game's own screen comes back
        if (_builtFrom != null) _builtFrom.gameObject.SetActive(true);
        ModLog.Trace("Mods page closed.");
    }

    /// <summary>
    /// the back button of the page and escape, the game's own screen is there again
    /// </summary>
    private static void BackToGame()
    {
        // the screen is kept before Close, which may still be the only one that knows it
        var options = _builtFrom;
        Close();
        if (options == null) return;

        // the game's own end of it, the callback of its back button under the page
        var back = options._backButton;
        if (back != null) back.onClick.Invoke();
        else options.OnBack();
    }

    /// <summary>
    /// one of the game's own tabs, the page gets out of the way and the game's screen opens
    /// on that tab
    /// </summary>
    private static void GoToGameTab(string tabName)
    {
        var options = _builtFrom;
        Close();
        if (options == null) return;

        // the game's screen is active again after Close, so its tab button can switch it to that
        // tab
        options.transform.Find(TitlePanel)?.Find(tabName)?.GetComponent<Button>()?.onClick.Invoke();
    }

    /// <summary>
    /// escape or back behind the page, the frame the page closed in still counts,
    /// a second escape in the same frame must not find the settings screen
    /// </summary>
    internal static bool OwnsBack() => IsOpen || Time.frameCount == _closedFrame;

    /// <summary>
    /// one of this plugin's own settings changed, layout and filter applied again
    /// </summary>
    internal static void OwnSettingChanged()
    {
        if (!IsOpen) return;
        ApplyLayout();
        ApplyFilter();
    }

    private static GameObject Build(OptionsGuiManager options)
    {
        FindTemplates(options);

        // the holder is inactive, so the copy's Awake and OnEnable do not run while it still
        // carries the game's manager behaviours; Strip removes those first
        var page = CopyAsleep(options.gameObject, out var holder);
        page.name = PageName;

        var backButton = page.transform.Find(BottomBack);
        var backText = GameText(backButton);
        _gameResetText = GameText(page.transform.Find(BottomReset));

        var gameplay = page.GetComponentInChildren<GameplayOptionsGui>(true)?.gameObject
                       ?? throw new InvalidOperationException("Gameplay options page not found in the copy");
        // every page but gameplay goes; the gameplay page supplies the scroll list, section and
        // row look that everything else is copied from
        foreach (var gui in page.GetComponentsInChildren<OptionsGui>(true))
            if (gui.gameObject != gameplay) UnityEngine.Object.DestroyImmediate(gui.gameObject); // the game's other pages

        gameplay.SetActive(true);
        var scroll = gameplay.GetComponentInChildren<ScrollRect>(true);
        // the game's own gameplay rows are destroyed before the list is copied, so the mod list
        // copy starts empty too
        ClearNow(scroll.content);
        // the mod list is a twin of the settings scroll view, put just before it among its
        // siblings
        var modScroll = UnityEngine.Object.Instantiate(scroll.gameObject, scroll.transform.parent).GetComponent<ScrollRect>();
        modScroll.transform.SetSiblingIndex(scroll.transform.GetSiblingIndex());
        _modList = modScroll.content;
        _settingsList = scroll.content;
        _modColumn = OutOfLayout(modScroll.gameObject);
        _settingsColumn = OutOfLayout(scroll.gameObject);
        ModLog.Trace($"Layout source: list anchors {_settingsColumn.anchorMin}-{_settingsColumn.anchorMax}, offsets {_settingsColumn.offsetMin}/{_settingsColumn.offsetMax}");
        Strip(page);

        var titles = page.transform.Find(TitlePanel);
        _pageModsTab = null;
        var touched = 0;
        // the game's tabs lead back to the game's screen on that tab, the page's own tab is lit
        for (var i = 0; i < titles.childCount; i++)
        {
            var tab = titles.GetChild(i).gameObject;
            // children that are not tabs are hidden on the page
            if (tab.GetComponent<LinkTextGui>() == null) { tab.SetActive(false); continue; }
            if (tab.name == ModsTabName)
            {
                _pageModsTab = tab;
                // the page's own tab does nothing when clicked, it is already open
                OnClick(tab, () => { });
                // colours swapped the other way round, the page's tab is the lit one
                touched += Recolor(tab, options._inactiveColor, options._activeColor);
            }
            else
            {
                var tabName = tab.name;
                // the name is kept in a local so each closure holds its own tab and not the loop
                // variable
                OnClick(tab, () => GoToGameTab(tabName));
                touched += Recolor(tab, options._activeColor, options._inactiveColor);
            }
        }
        ModLog.Trace($"Page tabs: {touched} parts recolored, Mods tab {(_pageModsTab != null ? "found" : "MISSING")}.");

        _tip = page.transform.Find(TooltipText)?.GetComponent<TMP_Text>();
        // the alphas of the game's tooltip in its resting state
        var gameTip = options.GetComponentInChildren<OptionGuiTooltipController>(true);
        if (_tip != null && gameTip != null)
        {
            var box = _tip.transform.parent.GetComponent<Image>();
            // an alpha of zero in the game's controller is skipped, so the copied tip never ends
            // up invisible
            if (box != null && gameTip._initialBackgroundColorAlpha > 0f) box.color = WithAlpha(box.color, gameTip._initialBackgroundColorAlpha);
            if (gameTip._initialTextColorAlpha > 0f) _tip.color = WithAlpha(_tip.color, gameTip._initialTextColorAlpha);
        }

        if (backButton != null)
        {
            OnClick(backButton.gameObject, BackToGame);
            if (!string.IsNullOrEmpty(backText)) SetButtonText(backButton.gameObject, backText);
        }
        _resetAllButton = page.transform.Find(BottomReset)?.gameObject;
        if (_resetAllButton != null) OnClick(_resetAllButton, ResetAllClicked);

        // the search bar, the game's copy of the choice row with a text field where the
        // dropdown was, its own column above the settings list
        _search = null;
        _searchHeight = 0f;
        _searchBar = OutOfLayout(Copy(_choiceRow!, gameplay.transform));
        _searchBar.name = SearchBarName;
        _searchLabel = _searchBar.Find(RowLabel)?.GetComponent<TMP_Text>();
        if (_inputField != null)
        {
            _search = PutTextField(_searchBar.gameObject);
            // the query is trimmed and lower-cased once here; all haystacks are lower-cased too,
            // so the filter compares ordinally
            _search.onValueChanged.AddListener((UnityAction<string>)(s => { _query = (s ?? "").Trim().ToLowerInvariant(); ApplyFilter(); }));
            var height = _choiceRow!.GetComponent<RectTransform>().rect.height;
            // a row height of 1 or less means the template has not been laid out yet, the
            // preferred height of the bar is used instead
            _searchHeight = height > 1f ? height : LayoutUtility.GetPreferredHeight(_searchBar);
        }
        else _searchBar.gameObject.SetActive(false);

        // the page is still under the inactive holder and is switched off before the move, so
        // taking it out does not wake it before Show
        page.SetActive(false);
        page.transform.SetParent(options.transform.parent, false);
        page.transform.SetSiblingIndex(options.transform.GetSiblingIndex() + 1);
        // the holder is empty again here; the page has moved under the game's canvas next to the
        // screen it was copied from
        UnityEngine.Object.Destroy(holder);

        page.AddComponent<PageDriver>();

        ModLog.Trace($"Mods page built from the game's options screen (search bar height {_searchHeight}).");
        return page;
    }

    /// <summary>
    /// the rows and field to copy, from the game's own options screen, a missing one
    /// leaves its settings to another kind of row
    /// </summary>
    private static void FindTemplates(OptionsGuiManager options)
    {
        var gameplay = options.GetComponentInChildren<GameplayOptionsGui>(true);
        // no null check on these two: a game screen without a dropdown or slider throws here and
        // EnsureBuilt reports the page as not built
        _choiceRow = RowOf(gameplay.GetComponentInChildren<SonsDropdown>(true).transform);
        _sliderRow = RowOf(options.GetComponentInChildren<SonsSlider>(true).transform);
        // the key row of the controls page, without it key settings are typed
        _keyRow = options.GetComponentInChildren<RebindingInputOptionGui>(true)?.gameObject;

        // the game's reset button, the template of the Default button behind every row
        _defaultButton = options.GetComponentsInChildren<Button>(true)
            .FirstOrDefault(b => b.name == DefaultButton)?.gameObject;

        // a text field of the game, the first one that belongs to a loaded scene
        _inputField = UnityEngine.Resources.FindObjectsOfTypeAll<TMP_InputField>().FirstOrDefault(f => f.gameObject.scene.IsValid())?.gameObject;

        // a section is the grandparent of the choice row and its rows holder the parent; sections
        // are copied and emptied by that holder's name
        _sectionTemplate = _choiceRow.transform.parent.parent.gameObject;
        _sectionRowsName = _choiceRow.transform.parent.name;
        ModLog.Trace($"Templates: choice={_choiceRow?.name}, slider={_sliderRow?.name}, key={_keyRow?.name}, default={_defaultButton?.name}, text={_inputField?.name}, section={_sectionTemplate?.name}");
        // ModLog.Once is keyed by the screen's instance id, so each warning is written once per
        // screen
        if (_keyRow == null) ModLog.Once("no key row " + options.GetInstanceID(), "Game key binding row not found: key settings are typed as text.", LogLevel.Warning);
        if (_inputField == null) ModLog.Once("no text field " + options.GetInstanceID(), "No text field in the scene: no search, text settings show their value only, sliders without typed values.", LogLevel.Warning);
        if (_defaultButton == null) ModLog.Once("no default button " + options.GetInstanceID(), "Game reset button not found: no Default button on rows, no Check all / Uncheck all.", LogLevel.Warning);
    }

    private static GameObject? RowOf(Transform t)
    {
        // the whole row, the first parent with a horizontal layout group
        while (t != null && t.GetComponent<HorizontalLayoutGroup>() == null) t = t.parent;
        return t?.gameObject;
    }

    /// <summary>the list belongs to no layout group of this page</summary>
    private static RectTransform OutOfLayout(GameObject go)
    {
        (go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>()).ignoreLayout = true;
        return go.GetComponent<RectTransform>();
    }

    /// <summary>one column each for the mod list and the settings, no game footwork</summary>
    private static void ApplyLayout()
    {
        // the mod list takes its configured share of the width, the settings the rest,
        // the gap split between them; the search bar stands at the top of the settings
        // column, the settings list beneath it
        var listWidth = Plugin.ModListWidth.Value;
        var half = Plugin.ColumnGap.Value / 2f;
        Place(_modColumn, 0f, listWidth, 0f, 1f, Vector2.zero, new Vector2(-half, 0f));
        // the settings column ends the search bar's height below the top, the bar fills exactly
        // that strip above it
        Place(_settingsColumn, listWidth, 1f, 0f, 1f, new Vector2(half, 0f), new Vector2(0f, -_searchHeight));
        // both anchors of the bar sit at the top, so the bar is only as high as its negative
        // bottom offset
        Place(_searchBar, listWidth, 1f, 1f, 1f, new Vector2(half, -_searchHeight), Vector2.zero);
    }

    private static void Place(RectTransform? r, float xMin, float xMax, float yMin, float yMax, Vector2 offsetMin, Vector2 offsetMax)
    {
        if (r == null) return;
        r.anchorMin = new Vector2(xMin, yMin);
        r.anchorMax = new Vector2(xMax, yMax);
        r.offsetMin = offsetMin;
        r.offsetMax = offsetMax;
    }

    /// <summary>the configurable texts applied, on open</summary>
    private static void ApplyTexts()
    {
        SetButtonText(_pageModsTab, Plugin.Text(Plugin.TabText, Texts.Mods));
        if (_searchLabel != null) _searchLabel.text = Plugin.Text(Plugin.SearchText, Texts.Search);
        if (_resetAllButton != null) SetButtonText(_resetAllButton,
            !string.IsNullOrEmpty(Plugin.ResetAllText.Value) ? Plugin.ResetAllText.Value
            : !string.IsNullOrEmpty(_gameResetText) ? _gameResetText
            : Texts.Get(Plugin.LocaleCode, Texts.ResetAll));
    }

    // ---------------------------------------------------------------- list of mods
    private static void ShowModList()
    {
        Clear(_modList!);
        _mods.Clear();
        _modTips.Clear();

        var language = Plugin.LocaleCode;
        foreach (var mod in Settings.LoadedMods())
        {
            var settings = Settings.Entries(mod.Config).ToList();
            var name = mod.Name;
            var description = mod.Tr.ModDescription(language) ?? mod.Description;

            var entry = new ModEntry
            {
                Mod = mod,
                Name = name,
                HasSettings = settings.Count > 0,
                Tip = $"{name} {mod.Version}\n{mod.Guid}" + (string.IsNullOrEmpty(description) ? "" : "\n" + description) + (settings.Count > 0 ? "" : "\n" + Plugin.Text(Plugin.NoSettingsText, Texts.NoSettings)),
                AllText = (mod.Name + "\n" + name + "\n" + description + "\n" + string.Join("\n", settings.Select(e => Haystack(mod, e)))).ToLowerInvariant()
            };
            // a mod whose list entry fails is left out of _mods, so nothing later works on a
            // half-built entry
            try
            {
                AddModEntry(entry);
                _mods.Add(entry);
            }
            catch (Exception e) { Plugin.Logger.LogError($"List entry for {mod.Guid} not built: {e}"); }
        }
        if (_mods.Count == 0) { Plugin.Logger.LogWarning("No BepInEx plugin found."); return; }

        // the mod chosen before stays selected, else the first listed one
        var select = _mods.FirstOrDefault(m => m.Mod.Guid == _selectedGuid && Listed(m))
                     ?? _mods.FirstOrDefault(Listed)
                     ?? _mods[0];
        Select(select);
    }

    /// <summary>
    /// mods without settings stay in the list unless the setting says to hide them
    /// </summary>
    private static bool Listed(ModEntry m) => m.HasSettings || Plugin.ModsWithoutSettings.Value != NoSettingsMods.Hidden;

    private static void AddModEntry(ModEntry entry)
    {
        var go = Copy(_choiceRow!, _modList!);
        go.name = entry.Mod.Guid;
        var label = LabelOnly(go);
        // the greyed alpha is a share of the label's own alpha
        if (!entry.HasSettings) label.color = WithAlpha(label.color, label.color.a * Plugin.GreyedOpacity.Value);
        entry.Go = go;
        entry.Label = label;
        OnClick(go, () => Select(entry));
        // tips are keyed by the Transform's instance id, which ShowTipOf looks up while walking up
        // the parents
        _modTips[go.transform.GetInstanceID()] = entry.Tip;
    }

    /// <summary>a whole row as one label, laid out and coloured like the rows, no field</summary>
    private static TMP_Text LabelOnly(GameObject go)
    {
        // the controls go, the label takes the row instead
        var panel = go.transform.Find(LabelPanel);
        for (var i = 0; i < go.transform.childCount; i++)
        {
            var c = go.transform.GetChild(i);
            if (c != panel) c.gameObject.SetActive(false);
        }
        if (panel != null)
        {
            var le = panel.GetComponent<LayoutElement>() ?? panel.gameObject.AddComponent<LayoutElement>();
            // zero minimum and preferred width with a flexible width of 1 let the label take the
            // whole row
            le.minWidth = 0f;
            le.preferredWidth = 0f;
            le.flexibleWidth = 1f;
        }
        var layout = go.GetComponent<HorizontalLayoutGroup>();
        if (layout != null) { layout.childControlWidth = true; layout.childForceExpandWidth = true; }

        var label = go.transform.Find(RowLabel)?.GetComponent<TMP_Text>()
                    ?? throw new InvalidOperationException("row label not found");
        label.alignment = TextAlignmentOptions.Left;
        label.enableWordWrapping = false;
        // long names end in an ellipsis on one line instead of making the row taller
        label.overflowMode = TextOverflowModes.Ellipsis;
        // the label has to take raycasts so the whole row is clickable and shows its tip
        label.raycastTarget = true;
        (go.GetComponent<Button>() ?? go.AddComponent<Button>()).targetGraphic = label;
        return label;
    }

    private static void Select(ModEntry entry)
    {
        _selectedGuid = entry.Mod.Guid;
        ShowModNames();
        ShowSettings(entry.Mod);
        _shownTip = entry.Tip;
        SetTip(entry.Tip);
    }

    private static void ShowModNames()
    {
        foreach (var m in _mods)
            m.Label!.text = (m.Mod.Guid == _selectedGuid ? Plugin.SelectedMark.Value : "")
                            + (Settings.Entries(m.Mod.Config).All(Settings.IsDefault) ? "" : Plugin.ModifiedMark.Value)
                            + m.Name + (Plugin.ShowVersions.Value ? " " + m.Mod.Version : "");
    }

    /// <summary>
    /// the host's values changed, the open mod keeps its place with the new values,
    /// the collapsed sections stay collapsed and the filter runs again after the redraw
    /// </summary>
    internal static void HostValuesChanged(string? guid)
    {
        // a null guid means any mod changed; for another mod's guid the open page stays as it is
        if (!IsOpen || _shown == null || (guid != null && guid != _shown.Guid)) return;
        ShowModNames();
        ShowSettings(_shown);
    }

    // ------------------------------------------------------------- settings
    private static void ShowSettings(Settings.Mod mod)
    {
        // a key capture running would write into a row that is about to be destroyed
        CancelCapture();
        // a reset waiting for its second click belongs to the mod that was shown before
        _resetArmed = false;
        Clear(_settingsList!);
        _sections.Clear();
        _rowTips.Clear();
        _shown = mod;
        _shownTip = null;
        SetTip("");

        var language = Plugin.LocaleCode;
        foreach (var group in Settings.Sections(mod.Config))
        {
            var section = AddSection(mod.Tr.Section(language, group.Key) ?? group.Key);
            var rows = group.ToList();
            // a section of only ON/OFF settings may become a grid of check boxes
            if (CheckGrid.Use(rows.Count, rows.All(e => e.SettingType == typeof(bool)), Plugin.CheckGridFrom.Value)) AddGrid(section, mod.Config, rows);
            else foreach (var entry in rows)
            {
                // one failed row is logged and left out; the rest of the section is still built
                try { section.Items.Add(AddRow(section, mod.Config, entry)); }
                catch (Exception e) { Plugin.Logger.LogError($"Row for {entry.Definition} not built: {e}"); }
            }
        }
        // a mod with no sections still shows one title, the no-settings text; it has no items, so
        // it never folds or gets marks
        if (_sections.Count == 0) AddSection(Plugin.Text(Plugin.NoSettingsText, Texts.NoSettings));
        ApplyFilter();
        ModLog.Trace($"Showing settings of {mod.Guid}.");
    }

    /// <summary>
    /// a copy of the game's gameplay section, emptied, with its title as the fold button
    /// </summary>
    private static Section AddSection(string title)
    {
        var go = Copy(_sectionTemplate!, _settingsList!);
        var rows = go.transform.Find(_sectionRowsName!);
        // destroyed at once, so the copied section's old rows are gone before the new rows are
        // added
        ClearNow(rows);

        // the fold state is keyed by mod guid and section title, so sections of the same name in
        // two mods fold apart
        var section = new Section { Key = _selectedGuid + "/" + title, Title = title, Go = go, Rows = rows!.gameObject };
        section.Label = go.GetComponentInChildren<TMP_Text>(true);
        if (section.Label != null)
        {
            section.Label.text = title;
            // the title folds and unfolds the section on a click
            section.Label.raycastTarget = true;
            var button = section.Label.GetComponent<Button>() ?? section.Label.gameObject.AddComponent<Button>();
            button.targetGraphic = section.Label;
            OnClick(button.gameObject, () =>
            {
                // no folding of an empty section or while searching
                if (section.Items.Count == 0 || _query.Length > 0) return;
                _collapsed[section.Key] = !IsFolded(section);
                ApplyFilter();
            });
        }

        _sections.Add(section);
        return section;
    }

    private static bool IsFolded(Section s)
        => _collapsed.TryGetValue(s.Key, out var folded) ? folded : Plugin.CollapseSectionsOver.Value > 0 && s.Items.Count > Plugin.CollapseSectionsOver.Value;

    /// <summary>
    /// the current text, a section's rows without a match go away, a section without any goes
    /// away itself, folded sections hide their rows while nothing is searched, the section
    /// titles drawn again
    /// </summary>
    private static void ApplyFilter()
    {
        var searching = _query.Length > 0;

        foreach (var m in _mods)
            SetShown(m.Go, Listed(m) && (!searching || m.AllText.Contains(_query, StringComparison.Ordinal)));

        if (_shown == null) return;
        // a query that matches the open mod's name shows all its rows
        var modMatches = searching && _shown.Name.ToLowerInvariant().Contains(_query, StringComparison.Ordinal);
        var shownRows = 0;
        foreach (var s in _sections)
        {
            var visible = 0;
            foreach (var r in s.Items)
            {
                // with no search every row is shown; folding hides the section's rows holder, not
                // the rows
                var match = !searching || modMatches || r.Haystack.Contains(_query, StringComparison.Ordinal);
                SetShown(r.Go, match);
                if (match) visible++;
            }
            // a line left without one of its boxes goes away with it
            foreach (var line in s.GridLines) SetShown(line, AnyChildShown(line.transform));
            // while searching a section without a match goes completely; without a search every
            // section is shown, even a folded one
            SetShown(s.Go, !searching || visible > 0);
            // the rows holder is always shown while searching, whatever the fold state
            SetShown(s.Rows, searching || !IsFolded(s));
            ShowSectionTitle(s);
            shownRows += visible;
        }

        // the no-match text replaces the tip only when no row of the open mod matches
        if (searching && shownRows == 0)
        {
            _shownTip = null;
            SetTip(Plugin.Text(Plugin.NoMatchText, Texts.NoMatch));
        }
    }

    private static void SetShown(GameObject? go, bool shown)
    { if (go != null && go.activeSelf != shown) go.SetActive(shown); }

    private static bool AnyChildShown(Transform t)
    {
        for (var i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return true;
        return false;
    }

    private static void ShowSectionTitle(Section s)
    {
        // sections without items keep their plain title, no fold or changed mark
        if (s.Label == null || s.Items.Count == 0) return;
        var expanded = _query.Length > 0 || !IsFolded(s);
        // the fold mark and the modified mark in front of the section title
        s.Label.text = (expanded ? Plugin.ExpandedMark.Value : Plugin.CollapsedMark.Value)
                        + (s.Items.All(r => Settings.IsDefault(r.Entry)) ? "" : Plugin.ModifiedMark.Value) + s.Title;
    }

    private static string ShownName(Settings.Mod? mod, ConfigEntryBase e)
    {
        var name = mod?.Tr.SettingName(Plugin.LocaleCode, e.Definition.Section, e.Definition.Key);
        // a translated name comes first, then the readable form of the key if that setting is on,
        // else the key as it is
        return name ?? (Plugin.ReadableNames.Value ? Names.Readable(e.Definition.Key) : e.Definition.Key);
    }

    private static string Description(Settings.Mod? mod, ConfigEntryBase e)
    {
        var description = mod?.Tr.SettingDescription(Plugin.LocaleCode, e.Definition.Section, e.Definition.Key);
        return description ?? e.Description?.Description ?? "";
    }

    private static string Haystack(Settings.Mod? mod, ConfigEntryBase e)
        => $"{ShownName(mod, e)}\n{Names.Readable(e.Definition.Key)}\n{e.Definition.Key}\n{e.Definition.Section}\n{Description(mod, e)}\n{e.Description?.Description}".ToLowerInvariant();

    private static string Tip(Settings.Mod? mod, ConfigEntryBase e, bool locked)
    {
        var lines = new List<string> { Description(mod, e) };
        var marks = Settings.Marks(e);
        if (marks.HasFlag(Mark.RestartGame)) lines.Add(Plugin.Text(Plugin.RestartGameTipText, Texts.RestartGameTip));
        if (marks.HasFlag(Mark.ReloadSave)) lines.Add(Plugin.Text(Plugin.ReloadSaveTipText, Texts.ReloadSaveTip));
        if (marks.HasFlag(Mark.HostDecides)) lines.Add(Plugin.Text(Plugin.HostDecidesTipText, Texts.HostDecidesTip));
        if (locked) lines.Add(Plugin.Text(Plugin.HostSetTipText, Texts.HostSetTip));
        var def = TomlTypeConverter.ConvertToString(e.DefaultValue, e.SettingType);
        if (!string.IsNullOrEmpty(def)) lines.Add(Plugin.Text(Plugin.DefaultText, Texts.Default) + ": " + def);
        // empty lines are dropped, so a setting without description or default only shows its
        // markers
        return string.Join("\n", lines.Where(l => l.Length > 0));
    }

    /// <summary>the restart, reload and locked markers of a row's label</summary>
    private static string Suffix(ConfigEntryBase e, bool locked)
    {
        var marks = Settings.Marks(e);
        return (marks.HasFlag(Mark.RestartGame) ? Plugin.Text(Plugin.RestartGameText, Texts.RestartGame) : "")
               + (marks.HasFlag(Mark.ReloadSave) ? Plugin.Text(Plugin.ReloadSaveText, Texts.ReloadSave) : "")
               + (locked ? Plugin.Text(Plugin.HostSetText, Texts.HostSet) : "");
    }

    private static Row NewRow(Section? section, ConfigFile config, ConfigEntryBase e, GameObject go, TMP_Text? label)
    {
        var locked = HostSync.Locked(e);
        var row = new Row
        {
            Entry = e, Config = config, Section = section, Go = go, Label = label, Locked = locked,
            Name = ShownName(_shown, e),
            Suffix = Suffix(e, locked),
            Haystack = Haystack(_shown, e)
        };
        // keyed by the row's transform, for the tip under the mouse or highlight
        _rowTips[go.transform.GetInstanceID()] = Tip(_shown, e, locked);
        return row;
    }

    /// <summary>a locked setting's controls made non-interactive</summary>
    private static void Lock(Row r)
    {
        if (!r.Locked) return;
        // children included even when inactive, so controls shown later are locked as well
        foreach (var ui in r.Go.GetComponentsInChildren<Selectable>(true)) ui.interactable = false;
    }

    /// <summary>
    /// one setting as its row, the template and controls good for its type, a missing
    /// template of the game's falls back to another kind of row
    /// </summary>
    private static Row AddRow(Section section, ConfigFile config, ConfigEntryBase e)
    {
        var kind = Settings.Kind(e);
        // a key row is only used when the game has one, else the choice row, whose dropdown place
        // becomes a text field
        var template = kind == ControlKind.Slider ? _sliderRow
                       : kind == ControlKind.Key ? (_keyRow ?? _choiceRow)
                       : _choiceRow;
        if (kind == ControlKind.Key && _keyRow == null) kind = ControlKind.Text;
        // a text setting without a text field of the game falls back to a dropdown, which shows at
        // least the current value
        if (kind == ControlKind.Text && _inputField == null) kind = ControlKind.Choice;

        var go = Copy(template!, section.Rows.transform);
        go.name = e.Definition.Key;
        var row = NewRow(section, config, e, go, go.transform.Find(RowLabel)?.GetComponent<TMP_Text>());
        row.Refresh = kind switch
        {
            ControlKind.Slider => SetUpSlider(row),
            ControlKind.Key => SetUpKey(row),
            ControlKind.Text => SetUpText(row),
            _ => SetUpChoice(row, kind == ControlKind.Toggle)
        };
        // the controls show the stored value before the name, then the locking
        row.Refresh();
        ShowName(row);

        if (_defaultButton != null)
        {
            var reset = Copy(_defaultButton, go.transform);
            SetButtonText(reset, Plugin.Text(Plugin.DefaultText, Texts.Default));
            OnClick(reset, () =>
            {
                CancelCapture();
                // the capture is ended first, so a running capture does not overwrite the value
                // just reset
                Settings.ResetToDefault(e);
                // the row's controls first, then its mark and the tip
                row.Refresh();
                Changed(row);
            });
        }
        Lock(row);
        return row;
    }

    /// <summary>the name with the changed mark in front, refreshed with the selection and on a change</summary>
    private static void ShowName(Row r)
    {
        if (r.Label == null) return;
        var mark = Settings.IsDefault(r.Entry) ? "" : Plugin.ModifiedMark.Value;
        // a cell has no control of its own, so its checked or unchecked mark is part of the label
        r.Label.text = mark + (r.Cell ? ((bool)r.Entry.BoxedValue! ? Plugin.CheckedMark.Value : Plugin.UncheckedMark.Value) : "") + r.Name + r.Suffix;
    }

    // ----------------------------------------------------------- checkbox grid
    /// <summary>
    /// the ON/OFF settings of a section side by side, their own markers instead of the
    /// row's, a line with Check all and Uncheck all first
    /// </summary>
    private static void AddGrid(Section section, ConfigFile config, List<ConfigEntryBase> entries)
    {
        if (_defaultButton != null)
        {
            var buttons = GridLine(section);
            // check all and uncheck all need the game's button to copy; without it the grid has no
            // such line
            foreach (var (on, label, key) in new[] { (true, Plugin.CheckAllText, Texts.CheckAll), (false, Plugin.UncheckAllText, Texts.UncheckAll) })
            {
                var button = Copy(_defaultButton, buttons.transform);
                SetButtonText(button, Plugin.Text(label, key));
                OnClick(button, () => SetAll(section, on));
            }
        }
        // CheckGrid.Lines splits the entries into lines of the configured column count
        foreach (var line in CheckGrid.Lines(entries, Plugin.CheckGridColumns.Value))
        {
            var go = GridLine(section);
            section.GridLines.Add(go);
            foreach (var e in line)
            {
                // a box that fails is logged and left out, the line keeps the others
                try { section.Items.Add(AddCell(section, go.transform, config, e)); }
                catch (Exception ex) { Plugin.Logger.LogError($"Check box for {e.Definition} not built: {ex}"); }
            }
        }
    }

    private static GameObject GridLine(Section section)
    {
        var go = Copy(_choiceRow!, section.Rows.transform);
        go.name = GridLineName;
        // the copied choice row is emptied, so the line holds only the boxes put in it
        ClearNow(go.transform);
        // equal boxes across the list, whatever an entry's name reserves room for
        var layout = go.GetComponent<HorizontalLayoutGroup>();
        if (layout != null) { layout.childControlWidth = true; layout.childForceExpandWidth = true; }
        return go;
    }

    /// <summary>one box of a line, the state of the setting in the mark in front of its name</summary>
    private static Row AddCell(Section section, Transform line, ConfigFile config, ConfigEntryBase e)
    {
        var go = Copy(_choiceRow!, line);
        go.name = e.Definition.Key;
        var row = NewRow(section, config, e, go, LabelOnly(go));
        row.Cell = true;
        row.Refresh = () => ShowName(row);
        // the click flips the stored value; Changed then draws the new mark and reports the save
        OnClick(go, () => { e.BoxedValue = !(bool)e.BoxedValue!; Changed(row); });
        row.Refresh();
        Lock(row);
        return row;
    }

    /// <summary>check all or uncheck all of a section's ON/OFF settings</summary>
    private static void SetAll(Section section, bool on)
    {
        CancelCapture();
        // the pattern also rules out a null shown mod
        if (_shown?.Config is not ConfigFile config) return;
        // a change of the boxes disarms a pending reset-all, as any other change does
        _resetArmed = false;

        // one save for all of them, a save per setting otherwise
        var touched = 0;
        var skipped = 0;
        // SaveOnConfigSet is put back in finally, so a throw in the loop never leaves the file
        // without saving
        var wasSaving = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            foreach (var r in section.Items)
            {
                // a box already in the wanted state counts neither as changed nor as skipped
                if ((bool)r.Entry.BoxedValue! == on) continue;
                // boxes hidden by the search or locked by the host are left alone, so check all
                // only touches what can be seen and changed
                if (r.Locked || !r.Go.activeInHierarchy) { skipped++; continue; }

                r.Entry.BoxedValue = on;
                touched++;
            }
        }
        finally { config.SaveOnConfigSet = wasSaving; }

        // the one save for all the boxes changed, also when none was
        config.Save();
        foreach (var r in section.Items) r.Refresh();
        ShowSectionTitle(section);
        ShowModNames();

        var file = Path.GetFileName(config.ConfigFilePath);
        _shownTip = null;
        SetTip($"{Plugin.Text(Plugin.SettingsChangedText, Texts.SettingsChanged)} {touched}\n{Plugin.Text(Plugin.SavedText, Texts.Saved)} {file}");
        ModLog.Trace($"{touched} settings of {_shown.Guid} set to {on} by Check all/Uncheck all ({file}), {skipped} hidden by the search or chosen by the host left as they are.");
    }

    /// <summary>
    /// the game's own dropdown with the setting's choices, or Off/On for an ON/OFF one,
    /// with the arrows beside it stepping through the choices
    /// </summary>
    private static Action SetUpChoice(Row r, bool isToggle)
    {
        var e = r.Entry;
        // the setting's own choices, or its current value alone; an ON/OFF one shows
        // Off/On, stored as true/false
        var values = isToggle ? null : Settings.Choices(e) ?? new List<string> { e.GetSerializedValue() };
        var shown = values ?? new List<string> { Plugin.Text(Plugin.OffText, Texts.Off), Plugin.Text(Plugin.OnText, Texts.On) };

        // the template's choices out
        var dropdown = r.Go.GetComponentInChildren<TMP_Dropdown>(true);
        var options = new Il2CppSystem.Collections.Generic.List<string>();
        foreach (var v in shown) options.Add(v);
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
        // the chosen entry stored in the setting
        dropdown.onValueChanged.AddListener((UnityAction<int>)(i =>
        {
            // for an ON/OFF setting index 1 is On, as the list is built Off then On
            if (isToggle) e.BoxedValue = i == 1;
            else if (!Settings.TrySet(e, values![i])) { SetTip(Plugin.Text(Plugin.InvalidText, Texts.Invalid)); return; }
            Changed(r);
        }));

        // arrows beside the dropdown, a step each way through the choices
        foreach (var (arrow, delta) in new[] { (LeftArrow, -1), (RightArrow, 1) })
        {
            var button = FindDeep(r.Go.transform, arrow);
            // Controls.Step works out the next index from the current one, the direction and the
            // number of choices; setting value raises onValueChanged, so the choice is stored as
            // with the dropdown
            if (button != null) OnClick(button.gameObject, () => dropdown.value = Controls.Step(dropdown.value, delta, shown.Count));
        }

        // a stored value not among the choices shows the first choice instead of index -1
        return () => dropdown.SetValueWithoutNotify(isToggle ? ((bool)e.BoxedValue! ? 1 : 0) : Math.Max(0, values!.IndexOf(e.GetSerializedValue())));
    }

    /// <summary>draggable value, its own readout or one written in about the number, stepped or per whole number</summary>
    private static Action SetUpSlider(Row r)
    {
        var e = r.Entry;
        var whole = Settings.IsWholeNumber(e);
        // the box where the game's own readout sits, the number can be written into it
        var slider = r.Go.GetComponentInChildren<Slider>(true);
        var readout = r.Go.transform.Find(ReadoutLabel)?.GetComponent<TMP_Text>();
        // a typed-in value only when the game has a text field and the row has a readout to put it
        // over
        var field = _inputField != null && readout != null ? FieldOver(readout) : null;
        var sons = slider.TryCast<SonsSlider>(); // the game's own step size
        slider.wholeNumbers = whole;

        // set while Refresh writes the slider, so those writes are not taken for moves of the user
        var refreshing = false;
        var min = 0d;
        var max = 0d;
        var step = 0d;
        void ShowValue() { if (field != null) field.SetTextWithoutNotify(e.GetSerializedValue()); else if (readout != null) readout.text = e.GetSerializedValue(); }
        void Refresh()
        {
            refreshing = true;
            try
            {
                (min, max) = Settings.SliderBounds(e);
                // with notches off the step is 0, and moves are rounded to whole numbers or to the
                // configured decimals
                step = Plugin.SliderNotches.Value ? SliderRange.Step(e.Description?.Description, min, max, Plugin.SliderSteps.Value, whole) : 0;
                slider.minValue = (float)min;
                slider.maxValue = (float)max;
                // the game's own step size: the notch, or without one the range in equal parts;
                // for example 0 to 100 with 20 steps gives 5
                if (sons != null) sons._stepSize = (float)(step > 0 ? step : (max - min) / Plugin.SliderSteps.Value);
                slider.SetValueWithoutNotify(Convert.ToSingle(e.BoxedValue));
                ShowValue();
            }
            finally { refreshing = false; }
        }
        // every move, the readout with it, rounded and stepped when a step applies
        slider.onValueChanged.AddListener((UnityAction<float>)(v =>
        {
            if (refreshing) return;
            // with a step the value snaps onto the notch grid within min and max, and the slider
            // is put onto the snapped value
            var snapped = step > 0
                ? SliderRange.Snap(v, step, min, max)
                : whole ? Math.Round(v) : Math.Round(v, Plugin.SliderDecimals.Value);
            Settings.SetNumber(e, snapped);
            if (step > 0) slider.SetValueWithoutNotify((float)snapped);
            ShowValue();
            Changed(r);
        }));
        field?.onEndEdit.AddListener((UnityAction<string>)(s =>
        {
            // ending an edit without a change neither saves nor reports
            if (s == e.GetSerializedValue()) return;
            if (Settings.TrySet(e, s)) Changed(r);
            else SetTip(Plugin.Text(Plugin.InvalidText, Texts.Invalid));
            // run in either case, so an invalid text goes and the box shows the stored value again
            Refresh();
        }));
        return Refresh;
    }

    /// <summary>a text field sitting over the readout's text, the text hidden under it</summary>
    private static TMP_InputField FieldOver(TMP_Text text)
    {
        // the field is a child of the readout text, so it covers exactly the readout's rect
        var f = Copy(_inputField!, text.transform).GetComponent<TMP_InputField>();
        var rt = f.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        (f.GetComponent<LayoutElement>() ?? f.gameObject.AddComponent<LayoutElement>()).ignoreLayout = true;
        // a limit of 0 means no limit on the length of the text
        f.characterLimit = 0;
        f.lineType = TMP_InputField.LineType.SingleLine;
        var placeholder = f.placeholder?.TryCast<TMP_Text>();
        if (placeholder != null) placeholder.text = "";
        text.enabled = false; // the readout hidden under the box
        return f;
    }

    /// <summary>a button showing the shortcut, clicked and then the next key bound, escape cancels</summary>
    private static Action SetUpKey(Row r)
    {
        var e = r.Entry;
        // the game's input icon updater goes
        foreach (var behaviour in r.Go.GetComponents<MonoBehaviour>())
            if (behaviour.GetIl2CppType().Name == "DynamicInputIcon") UnityEngine.Object.DestroyImmediate(behaviour);
        // the game's icon and warning hidden
        FindDeep(r.Go.transform, KeyIcon)?.gameObject.SetActive(false);
        FindDeep(r.Go.transform, KeyWarning)?.gameObject.SetActive(false);

        var button = r.Go.GetComponentInChildren<Button>(true);
        var text = button!.GetComponentInChildren<TMP_Text>(true);
        Action refresh = () => text!.text = r.Entry.GetSerializedValue();

        OnClick(button.gameObject, () =>
        {
            // a click that lands in the frame the capture ended, or the one after, belongs to that
            // capture; without this the key that bound the setting, or the click that cancelled
            // it, would start a new capture at once
            if (Time.frameCount - _captureEndFrame <= 1) return;
            CancelCapture();
            _capturing = r.Entry;
            _captureRow = r;
            text!.text = Plugin.Text(Plugin.PressKeyText, Texts.PressKey);
        });
        return refresh;
    }

    /// <summary>
    /// the key bound when a key is pressed while one is being chosen, for a shortcut setting
    /// the held modifiers go into the bind with it
    /// </summary>
    private static void CaptureKey()
    {
        // escape never becomes a binding, it ends the capture
        if (Input.GetKeyDown(KeyCode.Escape)) { CancelCapture(); return; }
        // no key down this frame, so the loop over all key codes is skipped
        if (!Input.anyKeyDown) return;

        foreach (var k in AllKeys)
        {
            // the left mouse button is not bound, as it is the click on the controls themselves
            if (k == KeyCode.Mouse0) continue;
            // for a shortcut, modifiers alone do not end the capture; they go into the bind with
            // the next key
            if (Settings.IsShortcut(_capturing!) && Modifiers.Contains(k)) continue;
            if (!Input.GetKeyDown(k)) continue;

            IEnumerable<string>? modifiers = Settings.IsShortcut(_capturing!)
                ? Modifiers.Where(Input.GetKey).Select(x => x.ToString())
                : null;
            var entry = _capturing!;
            var row = _captureRow!;
            // the capture ends before the value is set, so the refresh shows the bound key and not
            // the press-key text
            _capturing = null;
            _captureEndFrame = Time.frameCount;
            var set = Settings.TrySet(entry, Controls.KeyText(k.ToString(), modifiers));
            row.Refresh();
            if (set) Changed(row); else SetTip(Plugin.Text(Plugin.InvalidText, Texts.Invalid));
            return;
        }
    }

    /// <summary>
    /// the end frame is set here too, so the click or escape that cancelled does not start a new
    /// capture
    /// </summary>
    private static void CancelCapture() { if (_capturing == null) return; _capturing = null; _captureEndFrame = Time.frameCount; _captureRow?.Refresh(); }

    /// <summary>
    /// a free text field, the name at the left like the rows of the other types, the field
    /// over the dropdown's place
    /// </summary>
    private static Action SetUpText(Row r)
    {
        var e = r.Entry;
        var field = PutTextField(r.Go);
        Action refresh = () => field.SetTextWithoutNotify(e.GetSerializedValue());
        field.onEndEdit.AddListener((UnityAction<string>)(s =>
        {
            if (s == e.GetSerializedValue()) return;
            if (Settings.TrySet(e, s)) Changed(r);
            else SetTip(Plugin.Text(Plugin.InvalidText, Texts.Invalid));
            // the box shows the stored text again, also when the typed one was not valid
            refresh();
        }));
        return refresh;
    }

    /// <summary>putting a text field where the dropdown is, the dropdown box stays</summary>
    private static TMP_InputField PutTextField(GameObject row)
    {
        var parent = row.GetComponentInChildren<TMP_Dropdown>(true).transform.parent;
        for (var i = 0; i < parent.childCount; i++)
            // its own box behind it, the rest of the dropdown hidden
            if (parent.GetChild(i).name != DropdownBacking) parent.GetChild(i).gameObject.SetActive(false);

        var f = Copy(_inputField!, parent).GetComponent<TMP_InputField>();
        var rt = f.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        f.characterLimit = 0;
        f.lineType = TMP_InputField.LineType.SingleLine;
        var placeholder = f.placeholder?.TryCast<TMP_Text>();
        if (placeholder != null) placeholder.text = "";
        return f;
    }

    /// <summary>reset the open mod to the values it shipped, the game's reset uses its own default, which this has not got</summary>
    private static void ResetAllClicked()
    {
        CancelCapture();
        if (_shown?.Config is not ConfigFile config) return;

        // the first click only arms the reset and asks for a second one; any change or another mod
        // shown disarms it
        if (!_resetArmed)
        {
            _resetArmed = true;
            ModLog.Trace($"Reset all clicked for {_shown.Guid}: waiting for a second click.");
            _shownTip = null;
            SetTip(Plugin.Text(Plugin.ConfirmResetAllText, Texts.ConfirmResetAll) + "\n" + _shown.Name);
            return;
        }
        _resetArmed = false;

        var touched = 0;
        var skipped = 0;
        // one save, saving on every set off while the settings move, on again in all cases after
        var wasSaving = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            // the list is taken before the loop, as every reset sets a value in the same config
            foreach (var e in Settings.Entries(config).ToList())
            {
                if (Settings.IsDefault(e)) continue;
                // skipped settings count, so the log tells how many stayed with the host's value
                if (HostSync.Locked(e)) { skipped++; continue; }
                Settings.ResetToDefault(e);
                touched++;
            }
        }
        finally { config.SaveOnConfigSet = wasSaving; }
        // one save for the whole reset, also when nothing was changed
        config.Save();
        // every drawn row back onto its new value and mark
        foreach (var section in _sections)
            foreach (var r in section.Items) { r.Refresh(); ShowName(r); }
        foreach (var section in _sections) ShowSectionTitle(section);
        ShowModNames();

        var file = Path.GetFileName(config.ConfigFilePath);
        _shownTip = null;
        SetTip($"{Plugin.Text(Plugin.ResetDoneText, Texts.ResetDone)} {touched}\n{Plugin.Text(Plugin.SavedText, Texts.Saved)} {file}");
        ModLog.Trace($"{touched} settings of {_shown.Guid} put back to default ({file}), {skipped} chosen by the host left as they are.");
    }

    /// <summary>driven by the page, the escape, the key capture, the tips and the highlight</summary>
    internal static void Tick()
    {
        // escape first ends a key capture, else leaves the page
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // an escape within a frame of a capture's end cancels instead of leaving the page, so
            // the escape that ended the capture does not also close the page
            if (_capturing != null || Time.frameCount - _captureEndFrame <= 1) CancelCapture();
            else BackToGame();
            return;
        }

        if (_capturing != null) { CaptureKey(); return; }
        if (_events == null) return;

        // an unmoved pointer over a row must not look up its tip every frame
        var mouse = Input.mousePosition;
        var moved = mouse != _lastMouse;
        if (moved)
        {
            _lastMouse = mouse;
            TipUnderMouse(mouse);
        }
        // without a gamepad the highlight can only change on a key or a mouse move
        if (!_gamepad && !moved && !Input.anyKey) return;

        var selected = _events.currentSelectedGameObject;
        if (selected == null)
        {
            // nothing highlighted, the first mod of the list lights up for the arrows, but a
            // click of the mouse is no invitation to start a selection
            if (Input.anyKeyDown && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2)) SelectFirstMod();
            return;
        }
        // the same highlight as last frame, nothing to scroll or to show
        if (selected == _lastSelected) return;
        _lastSelected = selected;
        KeepInView(selected.transform);
        // after a mouse move the tip under the mouse stays, the highlight does not take it over
        if (!moved) ShowTipOf(selected.transform);
    }

    /// <summary>the first mod still standing, when nothing at all is highlighted</summary>
    private static void SelectFirstMod()
    {
        foreach (var m in _mods)
            if (m.Go.activeSelf) { _events!.SetSelectedGameObject(m.Go); break; }
    }

    /// <summary>scrolled along to the highlighted row, mod list or list of settings alone</summary>
    private static void KeepInView(Transform selected)
    {
        // a highlight outside both lists, like the tabs or the bottom buttons, scrolls nothing
        var list = selected.IsChildOf(_settingsList) ? _settingsList : selected.IsChildOf(_modList) ? _modList : null;
        var row = selected.TryCast<RectTransform>();
        if (list == null || row == null) return;
        var content = list.TryCast<RectTransform>();
        var viewport = list.parent.TryCast<RectTransform>();

        // the row in the content's own space, scrolled along just far enough to see it whole
        var top = content!.rect.yMax - content.InverseTransformPoint(row.TransformPoint(new Vector3(0, row.rect.yMax))).y;
        var bottom = content.rect.yMax - content.InverseTransformPoint(row.TransformPoint(new Vector3(0, row.rect.yMin))).y;
        var position = content.anchoredPosition.y;
        var height = viewport!.rect.height;
        // the row above the view scrolls up to its top, below the view down to its bottom, a row
        // wholly in view leaves the list where it is
        if (top < position) position = top;
        else if (bottom > position + height) position = bottom - height;
        else return;

        content.anchoredPosition = new Vector2(content.anchoredPosition.x, position);
    }

    // -------------------------------------------------------------- tips
    /// <summary>
    /// tips for the mouse, the topmost hit under it, looked up along the way to the root
    /// </summary>
    private static void TipUnderMouse(Vector3 mouse)
    {
        if (_pointer == null) return;
        _pointer.position = new Vector2(mouse.x, mouse.y);
        _events!.RaycastAll(_pointer, _hits!);
        // the rows are nested, the setting's own first, its section after
        if (_hits is { Count: > 0 }) ShowTipOf(_hits[0].gameObject.transform);
    }

    /// <summary>a tip for the first row or mod of the highlighted thing or one of its parents</summary>
    private static void ShowTipOf(Transform target)
    {
        for (var t = target; t != null; t = t.parent)
        {
            // row tips are looked up before mod tips on each parent, and the first parent with one
            // wins
            if (_rowTips.TryGetValue(t.GetInstanceID(), out var tip) || _modTips.TryGetValue(t.GetInstanceID(), out tip))
            {
                // the tip is only written again when it differs from the shown one
                if (tip != _shownTip) { _shownTip = tip; SetTip(tip); }
                return;
            }
        }
    }

    private static void Changed(Row r)
    {
        // any change in between means the next reset-all click is a first click again
        _resetArmed = false;
        ShowName(r);
        if (r.Section != null) ShowSectionTitle(r.Section);
        ShowModNames();
        var file = Path.GetFileName(r.Config.ConfigFilePath);
        // the restart or reload the change needs
        var marks = Settings.Marks(r.Entry);
        // a restart wins over a reload; only one of the two notes is shown
        var needs = marks.HasFlag(Mark.RestartGame) ? "\n" + Plugin.Text(Plugin.RestartGameTipText, Texts.RestartGameTip)
                    : marks.HasFlag(Mark.ReloadSave) ? "\n" + Plugin.Text(Plugin.ReloadSaveTipText, Texts.ReloadSaveTip)
                    : "";
        // cleared, so hovering the row again brings its own tip back over the change report
        _shownTip = null;
        SetTip($"{r.Name} = {r.Entry.GetSerializedValue()}\n{Plugin.Text(Plugin.SavedText, Texts.Saved)} {file}{needs}");
        ModLog.Trace($"{r.Entry.Definition} set to '{r.Entry.GetSerializedValue()}' ({file}).");
    }

    // --------------------------------------------------------- copying what the game built
    /// <summary>
    /// a copy made under an inactive holder, so Awake and OnEnable of the copy do not run
    /// before it is placed where it belongs
    /// </summary>
    private static GameObject CopyAsleep(GameObject source, out GameObject holder)
    {
        holder = new GameObject("ModConfigMenu_Holder");
        holder.SetActive(false);
        holder.transform.SetParent(source.transform.parent, false);
        return UnityEngine.Object.Instantiate(source, holder.transform);
    }

    /// <summary>
    /// a copy of any object off the game's menu, without the game's logic, under any parent wanted
    /// </summary>
    private static GameObject Copy(GameObject source, Transform parent)
    {
        var copy = CopyAsleep(source, out var holder);
        Strip(copy);
        copy.transform.SetParent(parent, false);
        UnityEngine.Object.Destroy(holder);
        copy.SetActive(true);
        return copy;
    }

    /// <summary>
    /// the copy's logic goes, the game's behaviours and every persistent listener aimed
    /// outside the copy
    /// </summary>
    private static void Strip(GameObject copy)
    {
        foreach (var c in copy.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (c == null) continue;
            // anything derived from OptionsGui goes too, besides the listed behaviour names
            if (c.TryCast<OptionsGui>() != null || GameLogic.Contains(c.GetIl2CppType().Name))
                UnityEngine.Object.DestroyImmediate(c);
        }

        var root = copy.transform;
        foreach (var b in copy.GetComponentsInChildren<Button>(true)) CutOutside(b.onClick, root);
        foreach (var t in copy.GetComponentsInChildren<Toggle>(true)) CutOutside(t.onValueChanged, root);
        foreach (var s in copy.GetComponentsInChildren<Slider>(true)) CutOutside(s.onValueChanged, root);
        foreach (var s in copy.GetComponentsInChildren<Scrollbar>(true)) CutOutside(s.onValueChanged, root);
        foreach (var s in copy.GetComponentsInChildren<ScrollRect>(true)) CutOutside(s.onValueChanged, root);
        foreach (var d in copy.GetComponentsInChildren<TMP_Dropdown>(true)) CutOutside(d.onValueChanged, root);
        foreach (var f in copy.GetComponentsInChildren<TMP_InputField>(true))
        {
            CutOutside(f.onValueChanged, root);
            CutOutside(f.onEndEdit, root);
            CutOutside(f.onSubmit, root);
            CutOutside(f.onSelect, root);
            CutOutside(f.onDeselect, root);
        }
        foreach (var trigger in copy.GetComponentsInChildren<EventTrigger>(true))
            foreach (var entry in trigger.triggers) CutOutside(entry.callback, root);
    }

    /// <summary>persistent listeners aimed outside the copy switched off</summary>
    private static void CutOutside(UnityEventBase? ev, Transform root)
    {
        if (ev == null) return;
        for (var i = 0; i < ev.GetPersistentEventCount(); i++)
        {
            var t = ev.GetPersistentTarget(i);
            Transform? target = null;
            // a listener aims at a Component or at a GameObject; anything else counts as having no
            // target
            if (t != null) target = t.TryCast<Component>()?.transform ?? t.TryCast<GameObject>()?.transform;
            // a target inside the copy stays, one outside or none at all goes off
            if (target == null || !target.IsChildOf(root))
                ev.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
    }

    /// <summary>
    /// the button's listeners replaced by the action, a mouse click leaves no highlight
    /// behind, a keyboard or controller press keeps it
    /// </summary>
    private static void OnClick(GameObject go, Action action)
    {
        var button = go.GetComponent<Button>();
        if (button == null) return;
        // a fresh event replaces the copied one, so listeners added at runtime on the source go
        // too; the persistent ones were already switched off by Strip
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener((UnityAction)(() =>
        {
            action();
            // only a mouse click clears the highlight; a keyboard or gamepad press keeps it, so
            // arrow navigation goes on from the pressed control
            if (_events != null && (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))) _events.SetSelectedGameObject(null);
        }));
    }

    private static Transform? FindDeep(Transform root, string name)
    {
        // the first match depth-first, root and inactive children included
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t;
        return null;
    }

    /// <summary>the children out of the layout at once, destroyed at the end of the frame</summary>
    private static void Clear(Transform t)
    {
        for (var i = t.childCount - 1; i >= 0; i--)
        {
            var go = t.GetChild(i).gameObject;
            go.SetActive(false);
            // taken out of the parent at once, because Destroy waits for the end of the frame and
            // the layout and the new rows would otherwise count the old children in between
            go.transform.SetParent(null, false);
            UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>the children destroyed on the same call, Destroy would wait for the end of the frame</summary>
    private static void ClearNow(Transform t)
    {
        // walks backwards because every DestroyImmediate shifts the later children down by one
        for (var i = t.childCount - 1; i >= 0; i--) UnityEngine.Object.DestroyImmediate(t.GetChild(i).gameObject);
    }

    private static string? GameText(Transform? button)
    {
        if (button == null) return null;
        try { return button.GetComponent<LinkTextGui>()?.GetText(); }
        catch (Exception e) { Plugin.Logger.LogWarning($"Game text of '{button.name}' not read: {e.Message}"); return null; }
    }

    internal static void SetButtonText(GameObject? button, string text)
    {
        if (button == null) return;
        var link = button.GetComponent<LinkTextGui>();
        // both the game's link text and the TMP label are set, whichever the button uses
        if (link != null) link.SetText(text);
        var label = button.GetComponentInChildren<TMP_Text>(true);
        if (label != null) label.text = text;
    }

    private static void SetTip(string text) { if (_tip != null) _tip.text = text; }

    /// <summary>the same colour in another alpha</summary>
    private static Color WithAlpha(Color c, float a) { c.a = a; return c; }

    /// <summary>
    /// the parts of a tab in one color set to another, their alpha kept, parts of other
    /// colors (the season news tab's date panel) stay as they are
    /// </summary>
    private static int Recolor(GameObject tab, Color from, Color to)
    {
        var touched = 0;
        foreach (var graphic in tab.GetComponentsInChildren<Graphic>(true))
        {
            var c = graphic.color;
            // a colour within a summed RGB difference of 0.02 counts as the from colour; parts in
            // any other colour are left as they are
            if (Mathf.Abs(c.r - from.r) + Mathf.Abs(c.g - from.g) + Mathf.Abs(c.b - from.b) > 0.02f) continue;

            // the alpha of each part is kept, only its RGB is replaced
            graphic.color = new Color(to.r, to.g, to.b, c.a);
            touched++;
        }
        return touched;
    }

    /// <summary>the sizes of the page's columns and first rows, for the log file, logged when they changed</summary>
    private static void LogLayout()
    {
        if (!ModLog.Full) return;
        Canvas.ForceUpdateCanvases();

        // the column's parent is the body the two columns share
        var body = _modColumn!.parent.TryCast<RectTransform>()!.rect.width;
        var list = _modColumn!.rect;
        var settings = _settingsColumn!.rect;
        var modEntry = _mods.FirstOrDefault(m => m.Go.activeSelf);
        var section = _sections.FirstOrDefault(s => s.Go.activeSelf);
        var row = _sections.SelectMany(s => s.Items).FirstOrDefault(r => r.Go.activeInHierarchy);
        static string Size(GameObject? go) => go == null ? "none" : go.GetComponent<RectTransform>().rect.size.ToString();

        var line = $"Layout: page {_page!.GetComponent<RectTransform>().rect.size}, body width {body}, mod list {list.size} at x {_modColumn!.anchorMin.x}-{_modColumn.anchorMax.x}, " +
                   $"settings {settings.size} at x {_settingsColumn!.anchorMin.x}-{_settingsColumn.anchorMax.x}, search bar {_searchBar!.rect.size}, " +
                   $"columns overlap: {(list.width + settings.width > body + 1f ? "YES" : "no")}, " +
                   $"first mod entry {modEntry?.Go.GetComponent<RectTransform>().rect.size} text '{modEntry?.Label!.text}' aligned {modEntry?.Label!.alignment} size {modEntry?.Label!.fontSize}, " +
                   $"first section '{section?.Title}' {section?.Go.GetComponent<RectTransform>().rect.size}, sections {string.Join(" | ", _sections.Select(s => s.Title))}, " +
                   $"first setting {Size(row?.Go)} label {Size(row?.Label?.gameObject)} font size {row?.Label?.fontSize} '{row?.Label?.text}', " +
                   $"grid lines {_sections.Sum(s => s.GridLines.Count)}, first {Size(_sections.SelectMany(s => s.GridLines).FirstOrDefault())}";
        // the line is logged only when its hash differs from the last one logged for this page
        if (ModLog.Changed(_page.GetInstanceID(), "layout", line.GetHashCode())) ModLog.Trace(line);
    }
}
