/*
 * Runs the plug-ins outside the game, against the menu that GameMenu builds. The game folder comes
 * from the first argument, or the current folder if none is given. It fixes the config folder,
 * which must be set before any plug-in is created. Each command drives the menu, changes input,
 * locale or lobby state, or prints the shown tree. Find resolves a command's target among active
 * objects, by name path first and then by the descriptions that Texts produces, so words printed
 * by "show" can be used to point at objects.
 */
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Sons.Multiplayer;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

// The host: loads the plug-ins as the loader does, builds the game's menu, then plays the player's commands,
// one a line from standard input, each followed by one frame of the game loop.
var game = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
// Must come before LoadPlugins, because BasePlugin's constructor puts each plug-in's .cfg file
// under this folder.
Paths.ConfigPath = Path.Combine(game, "BepInEx", "config");
// Built first, so the menu objects exist when each plug-in's Load runs.
GameMenu.Build();
LoadPlugins(Path.Combine(game, "BepInEx", "plugins"));

// Each hover moves the mouse to a new x (1, 2, 3 and so on), so the position always differs from
// the last hover.
var mouse = 0;
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Splits into at most two parts: "slide VolumeRow 40" gives "slide" and "VolumeRow 40". A
    // blank line runs no command and no frame.
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    var rest = words.Length > 1 ? words[1] : "";
    // A failing command is printed and the loop goes on; its frame still runs.
    try
    {
        Run(words[0], rest);
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {e.Message}");
    }
    Engine.Frame();
}

void Run(string command, string rest)
{
    switch (command)
    {
        case "settings":
            GameMenu.Pause.gameObject.SetActive(true);
            GameMenu.Options.gameObject.SetActive(true);
            break;
        case "show":
            Show(GameMenu.Canvas, 0);
            var tip = Active(GameMenu.Canvas).FirstOrDefault(t => t.name == "Text" && t.parent.name == "TooltipPanel");
            Console.WriteLine("tip: " + OneLine(tip?.GetComponent<TMP_Text>().text));
            break;
        case "click":
            // "click Back" matches no object name, so it falls back to the text search. That finds
            // the Text under BackButton, and the walk up reaches BackButton's Button.
            var target = Find(rest);
            var up = target.transform;
            while (up != null && up.GetComponent<Button>() == null)
            {
                up = up.parent;
            }
            // If no ancestor has a Button, the first Button on the target or below it is used.
            var button = up?.GetComponent<Button>() ?? target.GetComponentInChildren<Button>()
                ?? throw new InvalidOperationException($"no button at '{rest}'");
            if (!button.interactable)
            {
                throw new InvalidOperationException($"'{rest}' is locked");
            }
            EventSystem.current.SetSelectedGameObject(button.gameObject);
            Input.Release(0);
            button.onClick.Invoke();
            break;
        case "hover":
            Input.mousePosition = new Vector3(++mouse, 0f);
            EventSystem.current.UnderMouse.Clear();
            EventSystem.current.UnderMouse.Add(Find(rest));
            break;
        case "select":
            EventSystem.current.SetSelectedGameObject(Find(rest));
            Input.Press(KeyCode.DownArrow);
            break;
        case "key":
            // "key F8 LeftControl" gives main key F8 with modifier LeftControl. Names are
            // case-sensitive, and an empty list fails at keys[0].
            var keys = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray();
            Input.Press(keys[0], keys[1..]);
            break;
        case "close":
            GameMenu.Pause.Close();
            break;
        case "locale":
            LocalizationSettings.SelectedLocale = new Locale(rest);
            break;
        case "frames":
            // Runs n − 1 frames here, because the loop runs one more after the command: "frames 5"
            // gives 5 frames in total.
            for (var i = 1; i < int.Parse(rest); i++)
            {
                Engine.Frame();
            }
            break;
        case "choose":
            var (chooseAt, index) = Split(rest);
            Control<TMP_Dropdown>(chooseAt).value = int.Parse(index);
            break;
        case "slide":
            var (slideAt, value) = Split(rest);
            Control<Slider>(slideAt).value = float.Parse(value, CultureInfo.InvariantCulture);
            break;
        case "type":
            // The first word names the field and the rest becomes its text; onEndEdit is then
            // raised as if typing had finished.
            var words = rest.Split(' ', 2);
            var field = Control<TMP_InputField>(words[0]);
            field.text = words.Length > 1 ? words[1] : "";
            field.onEndEdit.Invoke(field.text);
            break;
        case "lobby":
            Lobby(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            break;
        default:
            throw new InvalidOperationException($"unknown command '{command}'");
    }
}

void Lobby(string[] words)
{
    // The second word is the lobby id; without it, the default id is used.
    var lobby = words.Length > 1 ? new CSteamID(ulong.Parse(words[1])) : default;
    switch (words[0])
    {
        case "host":
            SteamMatchmaking.SetOwner(lobby, SteamUser.GetSteamID());
            CoopLobbyManager.Enter(lobby);
            (BoltNetwork.isServer, BoltNetwork.isClient) = (true, false);
            break;
        case "join":
            // For a join, the third word is the owner's id.
            SteamMatchmaking.SetOwner(lobby, new CSteamID(ulong.Parse(words[2])));
            CoopLobbyManager.Enter(lobby);
            (BoltNetwork.isServer, BoltNetwork.isClient) = (false, true);
            break;
        case "leave":
            CoopLobbyManager.Enter(null);
            (BoltNetwork.isServer, BoltNetwork.isClient) = (false, false);
            break;
        case "data":
            var active = CoopLobbyManager.GetActiveInstance() ?? throw new InvalidOperationException("not in a lobby");
            foreach (var (key, data) in SteamMatchmaking.AllLobbyData(active.LobbyId))
            {
                Console.WriteLine($"{key} = {OneLine(data)}");
            }
            break;
        default:
            throw new InvalidOperationException($"unknown lobby command '{words[0]}'");
    }
}

// Splits at the last space, so the target may hold spaces: "DifficultyRow 1" gives
// ("DifficultyRow", "1"). With no space at all, the range is invalid and the command fails.
static (string Target, string Value) Split(string rest) => (rest[..rest.LastIndexOf(' ')], rest[(rest.LastIndexOf(' ') + 1)..]);

static T Control<T>(string target) where T : Component =>
    Find(target).GetComponentInChildren<T>() ?? throw new InvalidOperationException($"no {typeof(T).Name} at '{target}'");

// The first active object whose name (a copy's without its "(Clone)"), or path of names, ends with the target; failing that, the first whose text holds it.
static GameObject Find(string target)
{
    var path = target.Split('/');
    // Active yields objects depth-first, so the first match in tree order wins.
    var shown = Active(GameMenu.Canvas).ToList();
    // Segment i is compared with the ancestor (length − 1 − i) levels up, so the last segment must
    // be the object itself: "Rows/VolumeRow" needs a VolumeRow whose parent is Rows.
    return shown.FirstOrDefault(t => Enumerable.Range(0, path.Length).All(i => Up(t, path.Length - 1 - i)?.name.Replace("(Clone)", "") == path[i]))?.gameObject
        ?? shown.FirstOrDefault(t => Texts(t).Any(s => s.Contains(target)))?.gameObject
        ?? throw new InvalidOperationException($"nothing shown at '{target}'");
}

// Returns null when the root is passed before `levels` steps are taken, so too long a path matches
// nothing.
static Transform Up(Transform t, int levels)
{
    for (var i = 0; i < levels && t != null; i++)
    {
        t = t.parent;
    }
    return t;
}

// An object whose own active flag is off hides its whole subtree, as does Show below.
static IEnumerable<Transform> Active(Transform t)
{
    if (!t.gameObject.activeSelf)
    {
        yield break;
    }
    yield return t;
    for (var i = 0; i < t.childCount; i++)
    {
        foreach (var c in Active(t.GetChild(i)))
        {
            yield return c;
        }
    }
}

// What the object shows: its text, the dropdown's option, the slider's value, the field's text.
static IEnumerable<string> Texts(Transform t)
{
    foreach (var text in t.GetComponents<TMP_Text>().Where(x => x.enabled))
    {
        // Text alpha below 1 is reported: an alpha of 0.5 adds "greyed 0.5".
        yield return $"\"{OneLine(text.text)}\"" + (text.color.a < 1f ? $" greyed {text.color.a.ToString(CultureInfo.InvariantCulture)}" : "");
    }
    foreach (var d in t.GetComponents<TMP_Dropdown>().Where(d => d.options.Count > 0))
    {
        yield return $"[{d.options[d.value]}]";
    }
    foreach (var s in t.GetComponents<Slider>())
    {
        yield return $"= {s.value.ToString(CultureInfo.InvariantCulture)}";
    }
    foreach (var f in t.GetComponents<TMP_InputField>())
    {
        yield return $"[{OneLine(f.text)}]";
    }
    if (EventSystem.current.currentSelectedGameObject == t.gameObject)
    {
        yield return "highlighted";
    }
    if (t.GetComponents<Selectable>().Any(s => !s.interactable))
    {
        yield return "locked";
    }
}

static void Show(Transform t, int depth)
{
    if (!t.gameObject.activeSelf)
    {
        return;
    }
    // Two spaces of indent per level, then the name followed by everything Texts reports.
    Console.WriteLine(new string(' ', depth * 2) + string.Join(" ", Texts(t).Prepend(t.name)));
    for (var i = 0; i < t.childCount; i++)
    {
        Show(t.GetChild(i), depth + 1);
    }
}

// Null becomes an empty string, and each line break becomes " | ".
static string OneLine(string text) => (text ?? "").Replace("\n", " | ");

// Every plug-in class of ModConfigMenu and of the DLLs under the plugins folder: listed, created, then loaded.
static void LoadPlugins(string folder)
{
    // ModConfigMenu's own assembly always comes first. DLLs are taken in ordinal path order, and a
    // DLL whose assembly name is already listed is skipped.
    var assemblies = new List<Assembly> { typeof(ModConfigMenu.Plugin).Assembly };
    if (Directory.Exists(folder))
    {
        foreach (var dll in Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            if (assemblies.All(a => a.GetName().Name != AssemblyName.GetAssemblyName(dll).Name))
            {
                assemblies.Add(Assembly.LoadFrom(dll));
            }
        }
    }
    var plugins = assemblies
        .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
        .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(BasePlugin)) && t.GetCustomAttribute<BepInPlugin>() != null)
        .Select(t => (Type: t, Info: new PluginInfo { Metadata = t.GetCustomAttribute<BepInPlugin>(), Location = t.Assembly.Location }))
        .ToList();
    // Every plug-in is registered by GUID before any is created, so each Load sees the full list,
    // including plug-ins that later fail.
    foreach (var (_, info) in plugins)
    {
        IL2CPPChainloader.Instance.Plugins[info.Metadata.GUID] = info;
    }
    foreach (var (type, info) in plugins)
    {
        try
        {
            var plugin = (BasePlugin)Activator.CreateInstance(type);
            info.Instance = plugin;
            plugin.Load();
        }
        catch (Exception e)
        {
            // Activator wraps a constructor's exception in TargetInvocationException, so the inner
            // one is printed instead.
            Console.WriteLine($"[Error:Loader] {info.Metadata.GUID} not loaded: {(e as TargetInvocationException)?.InnerException ?? e}");
        }
    }
}
