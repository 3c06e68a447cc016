using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using ModConfigMenu.Logic;
using Sons.Multiplayer;
using Steamworks;
using UnityEngine;
using SotfCommon = BelneTro.SotfCommon;

namespace ModConfigMenu.Patches;

// Game settings decided by the host of the Steam lobby (Plugin.HostDecides), checked from one MonoBehaviour. The host
// copies the marked settings of every mod into the lobby data, and the guest sets them from those values. The guest's own
// values are swapped back in around Save (KeepOwnValuesOnDisk), so the host's values are never written to the player's
// file. Entries absent from the lobby, or not marked in the guest's version, keep the guest's own value. Without the
// BepInEx value field, the host's settings are not followed and an error is logged once.
internal static class HostSync
{
	// Prefix of the lobby keys, one key per mod GUID.
	private const string KeyPrefix = "galteno.modconfigmenu:";

	private static ulong _lobby;                                                   // Active Steam lobby, 0 when none.
	private static float _next;                                                    // Next check, Time.unscaledTime.
	private static readonly Dictionary<ConfigEntryBase, string> _own = new();      // Guest's own values of the entries changed to the host's.
	private static readonly Dictionary<string, string> _written = new();           // Last value sent by the host, per mod.
	private static readonly Dictionary<string, string> _read = new();              // Last value received, per mod.

	/// <summary>Whether the entry currently holds the host's value.</summary>
	internal static bool Locked(ConfigEntryBase e) => _own.ContainsKey(e);

	internal static void Tick()
	{
		if (Time.unscaledTime < _next) return;
		// Negative intervals count as 0, which means a check on every frame.
		_next = Time.unscaledTime + Math.Max(0f, Plugin.HostCheckSeconds.Value);
		var lobby = CoopLobbyManager.GetActiveInstance();
		var lobbyId = lobby != null ? lobby.LobbyId.m_SteamID : 0;
		// A new lobby, or leaving one, discards what was sent and read, so the first check in a
		// new lobby writes and reads everything again.
		if (lobbyId != _lobby)
		{
			_lobby = lobbyId;
			_written.Clear();
			_read.Clear();
		}
		var follow = Plugin.HostDecides.Value && lobby != null;
		var host = lobby != null && SteamMatchmaking.GetLobbyOwner(lobby.LobbyId).m_SteamID == SteamUser.GetSteamID().m_SteamID;
		if (lobby != null)
			SotfCommon.ModLog.Once($"mp {lobbyId} {host} {follow}",
				$"Multiplayer: in Steam lobby {lobbyId} as {(host ? "host" : "guest")}: " +
				(!follow ? "HostDecides off, game settings neither sent nor followed."
				: host ? "game settings sent to guests who have Mod Config Menu."
				: "the host's game settings are followed."), LogLevel.Info);
		// Compares the Steam lobby owner with Bolt's role and only logs a mismatch; the lobby's
		// answer still decides.
		if (lobby != null && (host ? BoltNetwork.isClient : BoltNetwork.isServer))
			SotfCommon.ModLog.Once($"role {lobbyId}", $"Multiplayer: lobby {lobbyId} says {(host ? "host" : "guest")} but the game's network says {(host ? "guest" : "host")}: host settings may be applied on the wrong side.", LogLevel.Error);
		else if (lobby == null && Plugin.HostDecides.Value && BoltNetwork.isClient)
			SotfCommon.ModLog.Once("mp no lobby", "Multiplayer: guest without a Steam lobby (dedicated server?): the host's game settings cannot be read, yours are used.", LogLevel.Info);
		if (follow && host) Host(lobby.LobbyId, true);
		else if (follow) Guest(lobby.LobbyId);
		else
		{
			// Empties the lobby keys once HostDecides is turned off, so guests fall back to their
			// own values; _written being empty means there is nothing to withdraw.
			if (host && _written.Count > 0) Host(lobby.LobbyId, false);
			if (_own.Count > 0) RestoreAll();
		}
	}

	private static IEnumerable<(string Guid, ConfigFile Config)> Mods() =>
		IL2CPPChainloader.Instance.Plugins.Values
			.Select(p => (p.Metadata.GUID, (p.Instance as BasePlugin)?.Config))
			.Where(m => m.Config != null);

	private static void Host(CSteamID lobby, bool share)
	{
		foreach (var (guid, config) in Mods())
		{
			var data = share ? HostShare.Encode(Settings.Entries(config)
				.Where(e => Settings.Marks(e).HasFlag(Mark.HostDecides))
				.Select(e => (e.Definition.Section, e.Definition.Key, e.GetSerializedValue()))) : "";
			// Skips a mod whose value is unchanged since the last write; with nothing written yet,
			// an empty result is skipped too, so a host without marked settings never touches the
			// lobby.
			if (_written.TryGetValue(guid, out var sent) ? sent == data : data.Length == 0) continue;
			var key = KeyPrefix + guid;
			// _written is only updated when Steam accepts the data, so a refused value is tried
			// again on the next check.
			var stored = SteamMatchmaking.SetLobbyData(lobby, key, data);
			if (stored) _written[guid] = data;
			if (!stored)
				SotfCommon.ModLog.Once($"refused {lobby.m_SteamID} {guid} {data.GetHashCode()}", $"Multiplayer: host settings of {guid} refused by Steam ({data.Length} characters).", LogLevel.Warning);
			else if (data.Length == 0)
				Plugin.Logger.LogInfo($"Multiplayer: host settings of {guid} withdrawn ({(share ? "no setting marked HostDecides any more" : "HostDecides off")}): guests use their own.");
			else
				Plugin.Logger.LogInfo($"Multiplayer: host settings of {guid} sent to guests ({data.Split('\n').Length} lines, {data.Length} characters).");
		}
	}

	private static void Guest(CSteamID lobby)
	{
		foreach (var (guid, config) in Mods())
		{
			var data = SteamMatchmaking.GetLobbyData(lobby, KeyPrefix + guid) ?? "";
			// Same rule as on the host side: unchanged data, or no data for a mod never seen, is
			// skipped, so entries are only set again when the host's value changes.
			if (_read.TryGetValue(guid, out var seen) ? seen == data : data.Length == 0) continue;
			_read[guid] = data;
			var shared = HostShare.Decode(data);
			var lines = data.Length == 0 ? 0 : data.Split('\n').Length;
			var offered = shared.Count;
			int followed = 0, changed = 0, reverted = 0, notshared = 0;
			foreach (var e in Settings.Entries(config).ToList())
			{
				var decides = Settings.Marks(e).HasFlag(Mark.HostDecides);
				// Removes the pair from the shared set, so whatever stays in it afterwards belongs
				// to settings this version lacks.
				var shares = shared.Remove((e.Definition.Section, e.Definition.Key), out var hostValue);
				if (decides && shares && KeepsOwnOnDisk(e))
				{
					// Only the first time the entry follows the host is its value taken as the
					// player's own, so later host changes never overwrite the saved own value.
					if (!_own.ContainsKey(e)) _own[e] = e.GetSerializedValue();
					if (hostValue != e.GetSerializedValue())
					{
						SotfCommon.ModLog.Trace($"Multiplayer: {e.Definition} follows the host: '{e.GetSerializedValue()}' -> '{hostValue}'.");
						SetUnsaved(config, e, hostValue);
						changed++;
					}
					followed++;
					continue;
				}
				if (shares)
				{
					notshared++;
					SotfCommon.ModLog.Trace($"Multiplayer: {e.Definition} sent by the host, ignored: {(decides ? "BepInEx value field missing (error above)" : "your version does not mark it HostDecides")}.");
				}
				// An entry that followed the host before, but is no longer shared or marked, goes
				// back to the player's value.
				if (_own.Remove(e, out var own))
				{
					SetUnsaved(config, e, own);
					reverted++;
				}
			}
			if (SotfCommon.ModLog.Full)
				foreach (var (s, k) in shared.Keys)
					SotfCommon.ModLog.Trace($"Multiplayer: [{s}] {k} sent by the host, ignored: your version of {guid} has no such setting.");
			Plugin.Logger.LogInfo($"Multiplayer: host settings of {guid} received ({lines} lines): {followed} follow the host ({changed} changed), {reverted} back to yours, {notshared + shared.Count} ignored (not marked HostDecides in your version, or unknown to it){(lines > offered ? $", {lines - offered} unreadable" : "")}.");
			ModsPage.HostValuesChanged(guid);
		}
		if (_read.Count == 0)
			SotfCommon.ModLog.Once($"mp nothing {lobby.m_SteamID}", "Multiplayer: the host has sent no game settings yet (no Mod Config Menu, HostDecides off on its side, or no marked setting): yours are used.", LogLevel.Info);
	}

	/// <summary>Back to the player's own values, nothing is followed any more.</summary>
	private static void RestoreAll()
	{
		var mods = Mods().ToList();
		var restored = _own.Count;
		// Iterates a copy because entries are removed while looping; entries no longer found in
		// any loaded mod are dropped by the Clear below without being set.
		foreach (var (e, own) in _own.ToList())
			foreach (var (_, config) in mods)
				if (Settings.Entries(config).Contains(e))
				{
					_own.Remove(e);
					SetUnsaved(config, e, own);
					break;
				}
		_own.Clear();
		// Clearing _read makes the next follow pass apply the host's values again from scratch.
		_read.Clear();
		Plugin.Logger.LogInfo($"Multiplayer: {(Plugin.HostDecides.Value ? "out of the host's game" : "HostDecides off")}, your own values of {restored} settings are back.");
		ModsPage.HostValuesChanged(null);
	}

	/// <summary>Sets the value with automatic saving of the config file turned off meanwhile.</summary>
	private static void SetUnsaved(ConfigFile config, ConfigEntryBase e, string value)
	{
		// Restores the previous SaveOnConfigSet even if the setter throws, so the file's auto-save
		// setting is never left off.
		var autoSave = config.SaveOnConfigSet;
		config.SaveOnConfigSet = false;
		try { e.SetSerializedValue(value); }
		finally { config.SaveOnConfigSet = autoSave;  }
	}

	/// <summary>
	/// Private field of BepInEx's ConfigEntry&lt;T&gt;; if it is absent, no entry follows the host,
	/// because its own value could not be kept on disk.
	/// </summary>
	private static System.Reflection.FieldInfo? ValueField(ConfigEntryBase e) =>
		e.GetType().GetField("_typedValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

	/// <summary>Whether the player's own value can be kept on disk while the host's is in use.</summary>
	private static bool KeepsOwnOnDisk(ConfigEntryBase e)
	{
		if (ValueField(e) != null) return true;
		SotfCommon.ModLog.Once("no value field", $"Multiplayer: BepInEx has no value field on {e.GetType().Name} (another BepInEx version?): your own settings are kept, the host's are not followed.", LogLevel.Error);
		return false;
	}

	/// <summary>Back to the player's values for a moment, restored around the write: the host's of every marked setting are never written.</summary>
	internal static List<(ConfigEntryBase Entry, object? Value)>? SwapOwnIn(ConfigFile config)
	{
		// Returns null when nothing is held, so the Save postfix has nothing to undo.
		if (_own.Count == 0) return null;
		var swapped = new List<(ConfigEntryBase, object?)>();
		foreach (var (e, own) in _own)
		{
			var field = ValueField(e);
			if (field == null) continue;                                 // No value field, the host's value is not followed.
			if (!Settings.Entries(config).Contains(e)) continue;         // Entry of another config file.
			// BoxedValue here still holds the host's value, which SwapHostBack puts back after
			// Save.
			swapped.Add((e, e.BoxedValue));
			// Writes the raw field, not BoxedValue, so no SettingChanged event fires and no
			// auto-save runs while the player's value is in for the write.
			field.SetValue(e, TomlTypeConverter.ConvertToValue(own, e.SettingType));
		}
		if (swapped.Count > 0)
			SotfCommon.ModLog.Once($"own kept {_lobby}{config.ConfigFilePath}", $"Multiplayer: {Path.GetFileName(config.ConfigFilePath)} saved with your own values of {swapped.Count} host-set settings (the host's stay in use, never written).", LogLevel.Info);
		return swapped;
	}

	internal static void SwapHostBack(List<(ConfigEntryBase Entry, object? Value)>? swapped)
	{
		if (swapped == null) return;
		foreach (var (e, value) in swapped)
			ValueField(e)?.SetValue(e, value);
	}
}

/// <summary>
/// Writes the guest's own values to the player's file around every <see cref="ConfigFile.Save"/>, never the host's.
/// </summary>
[HarmonyPatch(typeof(ConfigFile), nameof(ConfigFile.Save))]
internal static class KeepOwnValuesOnDisk
{
	/// <summary>
	/// Harmony passes __state from Prefix to Postfix, putting the host's values back once the file
	/// is written.
	/// </summary>
	private static void Prefix(ConfigFile __instance, out List<(ConfigEntryBase Entry, object? Value)>? __state) =>
		__state = HostSync.SwapOwnIn(__instance);

	private static void Postfix(List<(ConfigEntryBase Entry, object? Value)>? __state) =>
		HostSync.SwapHostBack(__state);
}

public class HostSyncDriver : MonoBehaviour
{
	private static bool _failing; // Once per failure streak, not every frame.
	public HostSyncDriver(IntPtr ptr) : base(ptr) { }
	private void Update()
	{
		try
		{
			// An exception would otherwise repeat on every frame; logging happens once until a
			// check succeeds again.
			HostSync.Tick();
			_failing = false;
		}
		catch (Exception e)
		{
			if (!_failing) Plugin.Logger.LogError($"Multiplayer settings check failed: {e}");
			_failing = true;
		}
	}
}
