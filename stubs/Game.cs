// Stand-in for the game's menu code (Sons.Gui, Sons.Gui.Options) and its lobby (Sons.Multiplayer): the pause menu,
// the Settings screen and its pages, tabs, rows and tooltip, with only what the plug-in looks up, copies or patches.
// The host (example/) builds the menu out of them.
using System.Runtime.CompilerServices;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sons.Gui
{
    public class PauseMenu : MonoBehaviour
    {
        public Options.OptionsGuiManager _optionsGui;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBack();
            }
        }

        /// <summary>From the Settings screen back to the pause menu, else the pause menu closes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBack()
        {
            if (_optionsGui.gameObject.activeSelf)
            {
                _optionsGui.OnBack();
            }
            else
            {
                Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            _optionsGui.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }

    /// <summary>A localized text of the menu.</summary>
    public class LinkTextGui : MonoBehaviour
    {
        public TMP_Text _text;

        public string GetText() => _text.text;

        public void SetText(string text) => _text.text = text;
    }

    public class SonsDropdown : TMP_Dropdown
    {
    }

    public class SonsSlider : Slider
    {
        public float _stepSize;
    }

    public class DynamicInputIcon : MonoBehaviour
    {
    }
}

namespace Sons.Gui.Options
{
    public class OptionsGuiManager : MonoBehaviour
    {
        public Color _activeColor;
        public Color _inactiveColor;
        public Button _backButton;
        public OptionsGui _firstPage;

        /// <summary>The screen opens on its first page.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnable() => _firstPage?.Show();

        public void OnBack() => gameObject.SetActive(false);
    }

    /// <summary>A page of the Settings screen; its tab's button shows it and hides the others.</summary>
    public class OptionsGui : MonoBehaviour
    {
        public void Show()
        {
            foreach (var page in transform.parent.GetComponentsInChildren<OptionsGui>(true))
            {
                page.gameObject.SetActive(page == this);
            }
        }
    }

    public class GameplayOptionsGui : OptionsGui
    {
    }

    public class RebindingInputOptionGui : MonoBehaviour
    {
    }

    public class OptionGuiTooltipController : MonoBehaviour
    {
        public float _initialBackgroundColorAlpha;
        public float _initialTextColorAlpha;
    }
}

namespace Sons.Multiplayer
{
    public class CoopLobbyManager
    {
        private static CoopLobbyManager _active;

        public CSteamID LobbyId { get; private set; }

        public static CoopLobbyManager GetActiveInstance() => _active;

        /// <summary>The player is in the lobby (or, with null, in none); set by the host.</summary>
        public static void Enter(CSteamID? lobby) => _active = lobby is { } id ? new CoopLobbyManager { LobbyId = id } : null;
    }
}
