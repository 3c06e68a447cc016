using BepInEx.Configuration;
using BepInEx.Logging;

namespace BelneTro.SotfCommon;

// The "Debug / FullLogging" switch and the log output: Trace writes a line only when the
// switch is on; Once writes a line per key whatever the switch. One copy per mod (compiled in, not shared).
internal static class ModLog
{
    /// <summary>
    /// Init must run before Trace, Full or Changed, which read these fields without a null check.
    /// </summary>
    private static ManualLogSource _log;
    private static ConfigEntry<bool> _full;

    internal static void Init(ManualLogSource log, ConfigEntry<bool> full)
    {
        _log = log;
        _full = full;
    }

    internal static bool Full => _full.Value;

    internal static void Trace(string message)
    {
        if (_full.Value)
        {
            _log.LogInfo(message);
        }
    }

    /// <summary>
    /// Keyed by (id, what), so one object can track several states apart.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<(int, string), int> _state = new();

    // At full logging, true on the first call and then only when `state` differs from the
    // last reported one. At basic logging: never,
    // and the state is not remembered (so switching the logging level later resumes cleanly).
    internal static bool Changed(int id, string what, int state)
    {
        if (!_full.Value || (_state.TryGetValue((id, what), out var known) && known == state))
        {
            return false;
        }
        _state[(id, what)] = state;
        return true;
    }

    /// <summary>
    /// Keys are never removed, so each key logs at most once per game session.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> _once = new();

    // One line per key, whatever the logging level.
    internal static void Once(string key, string message, LogLevel level = LogLevel.Info)
    {
        if (_once.Add(key))
        {
            _log.Log(level, message);
        }
    }
}
