// Stand-in for Steamworks (the player's id and the lobby data) and for Photon Bolt's network role.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) => m_SteamID = id;
    }

    public static class SteamUser
    {
        /// <summary>The player's own id, set by the host.</summary>
        public static ulong PlayerId { get; set; } = 1;

        public static CSteamID GetSteamID() => new(PlayerId);
    }

    /// <summary>Lobbies with their owner and data; the data stays with its lobby id.</summary>
    public static class SteamMatchmaking
    {
        private static readonly Dictionary<ulong, ulong> Owners = new();
        private static readonly Dictionary<ulong, Dictionary<string, string>> Data = new();

        /// <summary>Who owns the lobby; set by the host.</summary>
        public static void SetOwner(CSteamID lobby, CSteamID owner) => Owners[lobby.m_SteamID] = owner.m_SteamID;

        public static CSteamID GetLobbyOwner(CSteamID lobby) => new(Owners.GetValueOrDefault(lobby.m_SteamID));

        /// <summary>Stored with the lobby; refused unless the player owns it.</summary>
        public static bool SetLobbyData(CSteamID lobby, string key, string value)
        {
            if (GetLobbyOwner(lobby).m_SteamID != SteamUser.PlayerId)
            {
                return false;
            }
            if (!Data.TryGetValue(lobby.m_SteamID, out var data))
            {
                Data[lobby.m_SteamID] = data = new Dictionary<string, string>();
            }
            data[key] = value;
            return true;
        }

        public static string GetLobbyData(CSteamID lobby, string key) =>
            Data.TryGetValue(lobby.m_SteamID, out var data) && data.TryGetValue(key, out var value) ? value : "";

        /// <summary>Every key of the lobby, for the host to print.</summary>
        public static IReadOnlyDictionary<string, string> AllLobbyData(CSteamID lobby) =>
            Data.TryGetValue(lobby.m_SteamID, out var data) ? data : new Dictionary<string, string>();
    }
}

public static class BoltNetwork
{
    /// <summary>True while hosting, set by the host.</summary>
    public static bool isServer { get; set; }

    /// <summary>True while a guest, set by the host.</summary>
    public static bool isClient { get; set; }
}
