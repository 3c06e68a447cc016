/*
 * Defines the enums that describe a menu setting (how its value is edited, which markings its hint
 * carries, how a mod without settings is shown) and a static table that turns text keys into
 * display strings in the game's language. Texts keeps one dictionary per lowercase language code,
 * and each one maps a key constant to its translation. Get normalises the locale code, tries the
 * full code and then the part before the first hyphen, and falls back to the English entry when
 * either the language or the key is absent. SelfCheck runs that lookup against known answers and
 * compares the French keys with the English ones, throwing on any mismatch. Nothing here writes to
 * the tables after the static initialiser fills them.
 */
using System;
using System.Collections.Generic;


namespace ModConfigMenu
{
    /// <summary>
    /// How a mod that has no settings is presented: greyed or hidden. Greyed is member 0, so it is
    /// what a default or uninitialised NoSettingsMods field holds.
    /// </summary>
    public enum NoSettingsMods
    {
        Greyed,
        /// <summary>
        /// Hidden takes the implicit value 1; inserting a member before it would renumber it and
        /// change the meaning of any value stored as an integer.
        /// </summary>
        Hidden
    }
}

namespace ModConfigMenu.Logic
{
    /// <summary>
    /// What kind of value a setting holds.
    /// </summary>
    public enum ControlKind
    {
        /// <summary>
        /// Toggle is the implicit value 0 and so the default ControlKind; the members are numbered
        /// 0 to 4 in declaration order, so reordering them changes any kind kept as an integer.
        /// </summary>
        Toggle,
        Choice,
        Slider,
        Key,
        Text,
    }

    /// <summary>
    /// Markings a setting can carry in its hint (several at once).
    /// </summary>
    [Flags]
    public enum Mark
    {
        /// <summary>
        /// None is zero and stands for no markings. Enum.HasFlag(Mark.None) is true for every
        /// value, so a test for "no markings" has to compare with None for equality rather than
        /// call HasFlag.
        /// </summary>
        None = 0,
        /// <summary>
        /// Each marking is its own power of two, so markings combine with bitwise OR without
        /// clashing: RestartGame | ReloadSave gives 3, and adding HostDecides gives 7.
        /// </summary>
        RestartGame = 1,
        /// <summary>
        /// Because a Mark value can hold several bits at once, code reading it tests each bit with
        /// &amp; or HasFlag; comparing the whole value with one member misses combinations such as
        /// 3.
        /// </summary>
        ReloadSave = 2,
        /// <summary>
        /// HostDecides is bit 4; another marking would need the next free power of two, 8, to stay
        /// separable from these three.
        /// </summary>
        HostDecides = 4,
    }

    /// <summary>
    /// Text keys and their translations for every supported language. Callers pass one of the
    /// constants below to Get, and the same constant indexes the inner dictionaries, so a key
    /// spelled differently from its constant would never be found.
    /// </summary>
    public static class Texts
    {
        /// <summary>
        /// Each key's string is the same as its constant's name. Because these are const, their
        /// values are copied into calling assemblies at compile time, and changing a string means
        /// rebuilding every caller.
        /// </summary>
        public const string Mods = "Mods";
        /// <summary>
        /// The English texts for Default and On are identical to their key strings, and SelfCheck
        /// relies on this when it compares fallback results against the constants themselves.
        /// </summary>
        public const string Default = "Default";
        public const string PressKey = "PressKey";
        public const string On = "On";
        public const string Off = "Off";
        public const string NoSettings = "NoSettings";

        // Saving feedback and empty states.
        public const string Saved = "Saved";
        public const string Invalid = "Invalid";
        public const string Search = "Search";
        public const string NoMatch = "NoMatch";

        // Bulk actions.
        public const string ResetAll = "ResetAll";
        /// <summary>
        /// ConfirmResetAll, ResetDone and SettingsChanged end in a colon in every table: full-width
        /// in the Chinese tables, and preceded by a space in French, as French typography uses.
        /// </summary>
        public const string ConfirmResetAll = "ConfirmResetAll";
        public const string ResetDone = "ResetDone";
        public const string CheckAll = "CheckAll";
        public const string UncheckAll = "UncheckAll";

        // The bar that names what was changed.
        public const string SettingsChanged = "SettingsChanged";

        // Markings, as line endings and as tooltips.
        public const string RestartGame = "RestartGame";
        /// <summary>
        /// The line-ending texts RestartGame, ReloadSave and HostSet start with a space before
        /// their parentheses in most tables, so they can be appended directly to a label. The
        /// Chinese tables use full-width parentheses with no leading space instead.
        /// </summary>
        public const string ReloadSave = "ReloadSave";
        public const string HostSet = "HostSet";
        /// <summary>
        /// The tip keys hold full sentences. RestartGameTip, ReloadSaveTip and HostDecidesTip match
        /// the three Mark flags, while HostSetTip and HostSet have no flag of their own in Mark.
        /// </summary>
        public const string RestartGameTip = "RestartGameTip";
        public const string ReloadSaveTip = "ReloadSaveTip";
        /// <summary>
        /// In every table, HostDecidesTip keeps the mod's own name in English inside the translated
        /// sentence.
        /// </summary>
        public const string HostDecidesTip = "HostDecidesTip";
        public const string HostSetTip = "HostSetTip";

        /// <summary>
        /// Outer keys are lowercase language codes. This matters because Get lowercases the code it
        /// receives before the lookup, so a key with capitals would never match. zh-hant is the
        /// only key with a hyphen and is matched whole before any split; every other language uses
        /// a bare code. Entries use the indexer form, so a key repeated within one table silently
        /// keeps the later value instead of throwing as Add would.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> ByLanguage = new()
        {
            ["en"] = new()
            {
                [Mods] = "Mods",
                [Default] = "Default",
                [PressKey] = "Press a key...",
                [On] = "On",
                [Off] = "Off",
                [NoSettings] = "This mod has no settings",
                [Saved] = "Saved to",
                [Invalid] = "Value refused, kept",
                [Search] = "Search",
                [NoMatch] = "No setting matches the search",
                [ResetAll] = "Reset all",
                [ConfirmResetAll] = "Click again to put every setting of this mod back to its default value:",
                [ResetDone] = "Settings put back to default:",
                [CheckAll] = "Check all",
                [UncheckAll] = "Uncheck all",
                [SettingsChanged] = "Settings changed:",
                [RestartGame] = " (restart the game)",
                [ReloadSave] = " (reload the save)",
                [HostSet] = " (host)",
                [RestartGameTip] = "Takes effect after restarting the game.",
                [ReloadSaveTip] = "Takes effect the next time a save is loaded.",
                [HostDecidesTip] = "Game setting: in multiplayer, the host's value applies to every player who has Mod Config Menu.",
                [HostSetTip] = "Value chosen by the host of this game; yours comes back when you leave it.",
            },
            ["fr"] = new()
            {
                [Mods] = "Mods",
                [Default] = "Défaut",
                [PressKey] = "Appuyez sur une touche...",
                [On] = "Activé",
                [Off] = "Désactivé",
                [NoSettings] = "Ce mod n'a aucun réglage",
                [Saved] = "Enregistré dans",
                [Invalid] = "Valeur refusée, conservé",
                [Search] = "Rechercher",
                [NoMatch] = "Aucun réglage ne correspond à la recherche",
                [ResetAll] = "Tout par défaut",
                [ConfirmResetAll] = "Cliquez encore pour remettre tous les réglages de ce mod à leur valeur par défaut :",
                [ResetDone] = "Réglages remis par défaut :",
                [CheckAll] = "Tout cocher",
                [UncheckAll] = "Tout décocher",
                [SettingsChanged] = "Réglages changés :",
                [RestartGame] = " (relancer le jeu)",
                [ReloadSave] = " (recharger la partie)",
                [HostSet] = " (hôte)",
                [RestartGameTip] = "Agit après un redémarrage du jeu.",
                [ReloadSaveTip] = "Agit au prochain chargement d'une partie.",
                [HostDecidesTip] = "Réglage de partie : en multijoueur, la valeur de l'hôte vaut pour tous les joueurs qui ont Mod Config Menu.",
                [HostSetTip] = "Valeur choisie par l'hôte de la partie ; la vôtre revient quand vous la quittez.",
            },
            ["zh"] = new()
            {
                [Mods] = "模组",
                [Default] = "默认",
                [PressKey] = "按任意键...",
                [On] = "开",
                [Off] = "关",
                [NoSettings] = "此模组无可用设置",
                [Saved] = "已保存至",
                [Invalid] = "数值无效，已保留原值",
                [Search] = "搜索",
                [NoMatch] = "未找到匹配的设置",
                [ResetAll] = "全部重置",
                [ConfirmResetAll] = "再次点击以将此模组的所有设置恢复为默认值：",
                [ResetDone] = "设置已恢复默认：",
                [CheckAll] = "全选",
                [UncheckAll] = "取消全选",
                [SettingsChanged] = "设置已更改：",
                [RestartGame] = "（需要重启游戏）",
                [ReloadSave] = "（需要重新载入存档）",
                [HostSet] = "（房主）",
                [RestartGameTip] = "重启游戏后生效。",
                [ReloadSaveTip] = "下次载入存档时生效。",
                [HostDecidesTip] = "游戏设置：在多人游戏中，房主的配置适用于所有安装了 Mod Config Menu 的玩家。",
                [HostSetTip] = "当前数值由本局房主决定；离开游戏后将恢复你的个人设置。",
            },
            ["zh-hant"] = new()
            {
                [Mods] = "模組",
                [Default] = "預設",
                [PressKey] = "按任意鍵...",
                [On] = "開啟",
                [Off] = "關閉",
                [NoSettings] = "此模組無可用設定",
                [Saved] = "已儲存至",
                [Invalid] = "數值無效，已保留原值",
                [Search] = "搜尋",
                [NoMatch] = "找不到相符的設定",
                [ResetAll] = "全部重設",
                [ConfirmResetAll] = "再次點擊以將此模組的所有設定恢復為預設值：",
                [ResetDone] = "設定已恢復預設：",
                [CheckAll] = "全選",
                [UncheckAll] = "取消全選",
                [SettingsChanged] = "設定已變更：",
                [RestartGame] = "（需要重啟遊戲）",
                [ReloadSave] = "（需要重新載入存檔）",
                [HostSet] = "（房主）",
                [RestartGameTip] = "重啟遊戲後生效。",
                [ReloadSaveTip] = "下次載入存檔時生效。",
                [HostDecidesTip] = "遊戲設定：在多人連線中，房主的設定會套用至所有安裝了 Mod Config Menu 的玩家。",
                [HostSetTip] = "目前數值由本局房主決定；離開遊戲後將恢復你的個人設定。",
            },
            ["cs"] = new()
            {
                [Mods] = "Módy",
                [Default] = "Výchozí",
                [PressKey] = "Stiskněte klávesu...",
                [On] = "Zap",
                [Off] = "Vyp",
                [NoSettings] = "Tento mód nemá žádná nastavení",
                [Saved] = "Uloženo do",
                [Invalid] = "Hodnota odmítnuta, zachována původní",
                [Search] = "Hledat",
                [NoMatch] = "Hledání neodpovídá žádné nastavení",
                [ResetAll] = "Obnovit vše",
                [ConfirmResetAll] = "Klikněte znovu pro obnovení všech nastavení tohoto módu na výchozí hodnoty:",
                [ResetDone] = "Nastavení obnovena na výchozí:",
                [CheckAll] = "Zaškrtnout vše",
                [UncheckAll] = "Odznačit vše",
                [SettingsChanged] = "Změněná nastavení:",
                [RestartGame] = " (restartujte hru)",
                [ReloadSave] = " (znovu načtěte pozici)",
                [HostSet] = " (hostitel)",
                [RestartGameTip] = "Projeví se po restartování hry.",
                [ReloadSaveTip] = "Projeví se po příštím načtení uložené pozice.",
                [HostDecidesTip] = "Herní nastavení: Ve hře pro více hráčů platí hodnota hostitele pro všechny hráče s Mod Config Menu.",
                [HostSetTip] = "Hodnota zvolená hostitelem hry. Vaše původní nastavení se vrátí po odpojení.",
            },
            ["fi"] = new()
            {
                [Mods] = "Modit",
                [Default] = "Oletus",
                [PressKey] = "Paina näppäintä...",
                [On] = "Päällä",
                [Off] = "Pois",
                [NoSettings] = "Tällä modilla ei ole asetuksia",
                [Saved] = "Tallennettu kohteeseen",
                [Invalid] = "Arvo hylätty, säilytetty",
                [Search] = "Hae",
                [NoMatch] = "Mikään asetus ei vastaa hakua",
                [ResetAll] = "Palauta kaikki",
                [ConfirmResetAll] = "Napsauta uudelleen palauttaaksesi tämän modin kaikki asetukset oletuksiin:",
                [ResetDone] = "Asetukset palautettu oletuksiin:",
                [CheckAll] = "Valitse kaikki",
                [UncheckAll] = "Poista kaikki valinnat",
                [SettingsChanged] = "Muutetut asetukset:",
                [RestartGame] = " (käynnistä peli uudelleen)",
                [ReloadSave] = " (lataa tallennus uudelleen)",
                [HostSet] = " (isäntä)",
                [RestartGameTip] = "Tulee voimaan pelin uudelleenkäynnistyksen jälkeen.",
                [ReloadSaveTip] = "Tulee voimaan seuraavan kerran tallennusta ladattaessa.",
                [HostDecidesTip] = "Pelin asetus: Moninpelissä isännän arvo pätee kaikkiin pelaajiin, joilla on Mod Config Menu.",
                [HostSetTip] = "Pelin isännän valitsema arvo. Omasi palautuu, kun poistut pelistä.",
            },
            ["de"] = new()
            {
                [Mods] = "Mods",
                [Default] = "Standard",
                [PressKey] = "Taste drücken...",
                [On] = "An",
                [Off] = "Aus",
                [NoSettings] = "Diese Mod hat keine Einstellungen",
                [Saved] = "Gespeichert unter",
                [Invalid] = "Wert abgelehnt, beibehalten",
                [Search] = "Suchen",
                [NoMatch] = "Keine Einstellung entspricht der Suche",
                [ResetAll] = "Alles zurücksetzen",
                [ConfirmResetAll] = "Erneut klicken, um alle Einstellungen dieser Mod auf Standard zurückzusetzen:",
                [ResetDone] = "Einstellungen auf Standard zurückgesetzt:",
                [CheckAll] = "Alle auswählen",
                [UncheckAll] = "Alle abwählen",
                [SettingsChanged] = "Geänderte Einstellungen:",
                [RestartGame] = " (Spiel neu starten)",
                [ReloadSave] = " (Spielstand neu laden)",
                [HostSet] = " (Host)",
                [RestartGameTip] = "Wird nach dem Neustart des Spiels wirksam.",
                [ReloadSaveTip] = "Wird beim nächsten Laden eines Spielstands wirksam.",
                [HostDecidesTip] = "Spieleinstellung: Im Mehrspielermodus gilt der Wert des Hosts für alle Spieler mit Mod Config Menu.",
                [HostSetTip] = "Vom Host dieses Spiels festgelegter Wert. Eigener Wert wird nach dem Verlassen wiederhergestellt.",
            },
            ["it"] = new()
            {
                [Mods] = "Mod",
                [Default] = "Predefinito",
                [PressKey] = "Premi un tasto...",
                [On] = "Sì",
                [Off] = "No",
                [NoSettings] = "Questa mod non ha impostazioni",
                [Saved] = "Salvato in",
                [Invalid] = "Valore rifiutato, mantenuto",
                [Search] = "Cerca",
                [NoMatch] = "Nessuna impostazione corrisponde alla ricerca",
                [ResetAll] = "Ripristina tutto",
                [ConfirmResetAll] = "Clicca di nuovo per ripristinare tutte le impostazioni di questa mod ai valori predefiniti:",
                [ResetDone] = "Impostazioni ripristinate ai valori predefiniti:",
                [CheckAll] = "Seleziona tutto",
                [UncheckAll] = "Deseleziona tutto",
                [SettingsChanged] = "Impostazioni modificate:",
                [RestartGame] = " (riavvia il gioco)",
                [ReloadSave] = " (ricarica il salvataggio)",
                [HostSet] = " (host)",
                [RestartGameTip] = "Diventa effettivo dopo il riavvio del gioco.",
                [ReloadSaveTip] = "Diventa effettivo al prossimo caricamento di un salvataggio.",
                [HostDecidesTip] = "Impostazione di gioco: in multigiocatore, il valore dell'host si applica a chiunque abbia Mod Config Menu.",
                [HostSetTip] = "Valore scelto dall'host della partita; il tuo verrà ripristinato quando esci.",
            },
            ["ja"] = new()
            {
                [Mods] = "Mod",
                [Default] = "初期値",
                [PressKey] = "キーを押してください...",
                [On] = "オン",
                [Off] = "オフ",
                [NoSettings] = "このModには設定がありません",
                [Saved] = "保存先:",
                [Invalid] = "値が無効なため、元の値を保持しました",
                [Search] = "検索",
                [NoMatch] = "一致する設定が見つかりません",
                [ResetAll] = "すべてリセット",
                [ConfirmResetAll] = "もう一度クリックすると、このModのすべての設定が初期値に戻ります:",
                [ResetDone] = "設定を初期値に戻しました:",
                [CheckAll] = "すべてチェック",
                [UncheckAll] = "すべてのチェックを外す",
                [SettingsChanged] = "変更された設定:",
                [RestartGame] = " (ゲームの再起動が必要)",
                [ReloadSave] = " (セーブデータの再ロードが必要)",
                [HostSet] = " (ホスト)",
                [RestartGameTip] = "ゲームを再起動した後に有効になります。",
                [ReloadSaveTip] = "次回セーブデータをロードした時に有効になります。",
                [HostDecidesTip] = "ゲーム設定: マルチプレイ中、ホストの値が Mod Config Menu を導入している全プレイヤーに適用されます。",
                [HostSetTip] = "このゲームのホストが指定した値です。退出すると元の設定に戻ります。",
            },
            ["ko"] = new()
            {
                [Mods] = "모드",
                [Default] = "기본값",
                [PressKey] = "키를 누르세요...",
                [On] = "켜짐",
                [Off] = "꺼짐",
                [NoSettings] = "이 모드에는 설정 항목이 없습니다",
                [Saved] = "저장 위치:",
                [Invalid] = "잘못된 값입니다. 이전 값을 유지합니다",
                [Search] = "검색",
                [NoMatch] = "검색과 일치하는 설정이 없습니다",
                [ResetAll] = "모두 초기화",
                [ConfirmResetAll] = "다시 클릭하면 이 모드의 모든 설정이 기본값으로 초기화됩니다:",
                [ResetDone] = "설정이 기본값으로 초기화되었습니다:",
                [CheckAll] = "모두 선택",
                [UncheckAll] = "모두 선택 해제",
                [SettingsChanged] = "변경된 설정:",
                [RestartGame] = " (게임 재시작 필요)",
                [ReloadSave] = " (저장 데이터 다시 불러오기 필요)",
                [HostSet] = " (호스트)",
                [RestartGameTip] = "게임을 다시 시작한 후 적용됩니다.",
                [ReloadSaveTip] = "다음에 저장 데이터를 불러올 때 적용됩니다.",
                [HostDecidesTip] = "게임 설정: 멀티플레이 시 호스트의 설정 값이 Mod Config Menu를 사용하는 모든 플레이어에게 적용됩니다.",
                [HostSetTip] = "현재 게임 호스트가 정한 값입니다. 방을 나가면 본인의 설정으로 복원됩니다.",
            },
            ["pl"] = new()
            {
                [Mods] = "Mody",
                [Default] = "Domyślne",
                [PressKey] = "Naciśnij klawisz...",
                [On] = "Wł.",
                [Off] = "Wył.",
                [NoSettings] = "Ten mod nie ma ustawień",
                [Saved] = "Zapisano w",
                [Invalid] = "Odrzucono wartość, zachowano",
                [Search] = "Szukaj",
                [NoMatch] = "Brak ustawień pasujących do wyszukiwania",
                [ResetAll] = "Zresetuj wszystko",
                [ConfirmResetAll] = "Kliknij ponownie, aby przywrócić wszystkie ustawienia tego moda do wartości domyślnych:",
                [ResetDone] = "Przywrócono domyślne ustawienia:",
                [CheckAll] = "Zaznacz wszystko",
                [UncheckAll] = "Odznacz wszystko",
                [SettingsChanged] = "Zmienione ustawienia:",
                [RestartGame] = " (zrestartuj grę)",
                [ReloadSave] = " (wczytaj ponownie zapis)",
                [HostSet] = " (host)",
                [RestartGameTip] = "Zacznie obowiązywać po zrestartowaniu gry.",
                [ReloadSaveTip] = "Zacznie obowiązywać po kolejnym wczytaniu zapisu.",
                [HostDecidesTip] = "Ustawienie gry: w trybie wieloosobowym wartość hosta obowiązuje każdego gracza z Mod Config Menu.",
                [HostSetTip] = "Wartość wybrana przez hosta tej gry; twoja powróci po jej opuszczeniu.",
            },
            ["pt"] = new()
            {
                [Mods] = "Mods",
                [Default] = "Padrão",
                [PressKey] = "Pressione uma tecla...",
                [On] = "Ligado",
                [Off] = "Desligado",
                [NoSettings] = "Este mod não possui configurações",
                [Saved] = "Salvo em",
                [Invalid] = "Valor recusado, mantido",
                [Search] = "Buscar",
                [NoMatch] = "Nenhuma configuração corresponde à busca",
                [ResetAll] = "Redefinir tudo",
                [ConfirmResetAll] = "Clique novamente para restaurar todas as configurações deste mod para o padrão:",
                [ResetDone] = "Configurações restauradas para o padrão:",
                [CheckAll] = "Marcar tudo",
                [UncheckAll] = "Desmarcar tudo",
                [SettingsChanged] = "Configurações alteradas:",
                [RestartGame] = " (reinicie o jogo)",
                [ReloadSave] = " (recarregue o save)",
                [HostSet] = " (anfitrião)",
                [RestartGameTip] = "Surte efeito após reiniciar o jogo.",
                [ReloadSaveTip] = "Surte efeito na próxima vez que carregar um save.",
                [HostDecidesTip] = "Configuração de jogo: no multijogador, o valor do anfitrião se aplica a todos os jogadores que tenham o Mod Config Menu.",
                [HostSetTip] = "Valor escolhido pelo anfitrião desta partida; o seu retornará quando você sair.",
            },
            ["ru"] = new()
            {
                [Mods] = "Моды",
                [Default] = "По умолчанию",
                [PressKey] = "Нажмите клавишу...",
                [On] = "Вкл.",
                [Off] = "Выкл.",
                [NoSettings] = "У этого мода нет настроек",
                [Saved] = "Сохранено в",
                [Invalid] = "Значение отклонено, оставлено",
                [Search] = "Поиск",
                [NoMatch] = "Настройки не найдены",
                [ResetAll] = "Сбросить всё",
                [ConfirmResetAll] = "Нажмите снова, чтобы вернуть все настройки этого мода к значениям по умолчанию:",
                [ResetDone] = "Настройки сброшены к значениям по умолчанию:",
                [CheckAll] = "Выбрать все",
                [UncheckAll] = "Снять выбор со всех",
                [SettingsChanged] = "Изменённые настройки:",
                [RestartGame] = " (перезапустите игру)",
                [ReloadSave] = " (перезагрузите сохранение)",
                [HostSet] = " (хост)",
                [RestartGameTip] = "Вступает в силу после перезапуска игры.",
                [ReloadSaveTip] = "Вступает в силу при следующей загрузке сохранения.",
                [HostDecidesTip] = "Настройка игры: в сетевой игре значение хоста применяется ко всем игрокам с Mod Config Menu.",
                [HostSetTip] = "Значение задано хостом игры; ваши настройки вернутся после выхода.",
            },
            ["es"] = new()
            {
                [Mods] = "Mods",
                [Default] = "Predeterminado",
                [PressKey] = "Pulsa una tecla...",
                [On] = "Sí",
                [Off] = "No",
                [NoSettings] = "Este mod no tiene ajustes",
                [Saved] = "Guardado en",
                [Invalid] = "Valor rechazado, mantenido",
                [Search] = "Buscar",
                [NoMatch] = "Ningún ajuste coincide con la búsqueda",
                [ResetAll] = "Restablecer todo",
                [ConfirmResetAll] = "Haz clic de nuevo para restaurar todos los ajustes de este mod a sus valores predeterminados:",
                [ResetDone] = "Ajustes restablecidos por defecto:",
                [CheckAll] = "Marcar todo",
                [UncheckAll] = "Desmarcar todo",
                [SettingsChanged] = "Ajustes modificados:",
                [RestartGame] = " (reinicia el juego)",
                [ReloadSave] = " (recarga la partida)",
                [HostSet] = " (anfitrión)",
                [RestartGameTip] = "Surte efecto tras reiniciar el juego.",
                [ReloadSaveTip] = "Surte efecto la próxima vez que cargues la partida.",
                [HostDecidesTip] = "Ajuste de partida: en multijugador, el valor del anfitrión se aplica a todos los jugadores con Mod Config Menu.",
                [HostSetTip] = "Valor elegido por el anfitrión de la partida; el tuyo se restaurará cuando salgas.",
            },
            ["sv"] = new()
            {
                [Mods] = "Moddar",
                [Default] = "Standard",
                [PressKey] = "Tryck på en tangent...",
                [On] = "På",
                [Off] = "Av",
                [NoSettings] = "Denna modd har inga inställningar",
                [Saved] = "Sparad till",
                [Invalid] = "Värdet nekades, behållet",
                [Search] = "Sök",
                [NoMatch] = "Ingen inställning matchar sökningen",
                [ResetAll] = "Återställ alla",
                [ConfirmResetAll] = "Klicka igen för att återställa alla inställningar för denna modd till standardvärden:",
                [ResetDone] = "Inställningar återställda till standard:",
                [CheckAll] = "Markera alla",
                [UncheckAll] = "Avmarkera alla",
                [SettingsChanged] = "Ändrade inställningar:",
                [RestartGame] = " (starta om spelet)",
                [ReloadSave] = " (ladda om sparningen)",
                [HostSet] = " (värd)",
                [RestartGameTip] = "Börjar gälla efter att spelet har startats om.",
                [ReloadSaveTip] = "Börjar gälla nästa gång en sparning laddas.",
                [HostDecidesTip] = "Spelinställning: I flerspelarläge gäller värdens värde för alla spelare som har Mod Config Menu.",
                [HostSetTip] = "Värde valt av spelets värd; ditt eget återställs när du lämnar.",
            },
            ["tr"] = new()
            {
                [Mods] = "Modlar",
                [Default] = "Varsayılan",
                [PressKey] = "Bir tuşa basın...",
                [On] = "Açık",
                [Off] = "Kapalı",
                [NoSettings] = "Bu modun ayarı yok",
                [Saved] = "Şuraya kaydedildi:",
                [Invalid] = "Değer reddedildi, korundu",
                [Search] = "Ara",
                [NoMatch] = "Aramayla eşleşen ayar bulunamadı",
                [ResetAll] = "Tümünü sıfırla",
                [ConfirmResetAll] = "Bu modun tüm ayarlarını varsayılana döndürmek için tekrar tıklayın:",
                [ResetDone] = "Ayarlar varsayılana döndürüldü:",
                [CheckAll] = "Tümünü işaretle",
                [UncheckAll] = "Tüm işaretleri kaldır",
                [SettingsChanged] = "Değiştirilen ayarlar:",
                [RestartGame] = " (oyunu yeniden başlatın)",
                [ReloadSave] = " (kaydı yeniden yükleyin)",
                [HostSet] = " (kurucu)",
                [RestartGameTip] = "Oyun yeniden başlatıldıktan sonra geçerli olur.",
                [ReloadSaveTip] = "Kayıt bir sonraki yüklendiğinde geçerli olur.",
                [HostDecidesTip] = "Oyun ayarı: Çok oyunculu modda kurucunun belirlediği değer, Mod Config Menu yüklü tüm oyunculara uygulanır.",
                [HostSetTip] = "Bu oyunun kurucusu tarafından belirlenen değer; oyundan çıktığınızda kendi ayarınız geri gelir.",
            },
        };

        /// <summary>The text for a key in the game's language; an unknown
        /// language shows English rather than the bare key.</summary>
        public static string Get(string localeCode, string key)
        {
            // A null locale counts as English. ToLowerInvariant makes the match independent of the
            // current culture and of case, so "FR-fr" and "fr-FR" both become "fr-fr". An empty
            // string is not treated like null: it stays empty and ends up at the English fallback
            // below.
            var language = (localeCode ?? "en").ToLowerInvariant();
            // The full code is tried first so that zh-hant keeps its own table; otherwise only the
            // part before the first hyphen is kept. For example, "zh-Hant" is found whole, "zh-TW"
            // becomes "zh" and gets the simplified table, "pt-BR" becomes "pt", and "xx" stays
            // "xx". Split returns a code without a hyphen unchanged.
            var code = ByLanguage.ContainsKey(language) ? language : language.Split('-')[0];
            // Two kinds of miss lead to English: an unknown language code, or a known language
            // whose table lacks the key. The English table is indexed directly, so a key missing
            // there throws KeyNotFoundException, and a null key throws ArgumentNullException from
            // the first dictionary call. Tracing Get("fr-FR", Default): the code becomes "fr", the
            // table and key are both found, and the result is "Défaut".
            return ByLanguage.TryGetValue(code, out var texts) && texts.TryGetValue(key, out var text)
                ? text
                : ByLanguage["en"][key];
        }

        /// <summary>
        /// Fails at startup if the French table names a key English does
        /// not have, or if the lookup does not fall back as expected.
        /// </summary>
        public static void SelfCheck()
        {
            // Only the French table's keys are compared. A key present in French but absent from
            // English would make Get throw for any language whose table also lacks that key,
            // because their fallback indexes the English table directly.
            foreach (var key in ByLanguage["fr"].Keys)
            {
                // The check runs from French to English only: an English key that French lacks
                // passes here and simply falls back to English when looked up.
                if (!ByLanguage["en"].ContainsKey(key))
                    throw new InvalidOperationException($"Texts: '{key}' missing in English.");
            }
            // Three known answers. "fr-FR" checks region stripping and case folding, "xx" checks
            // the unknown-language fallback, and null checks the null default. The last two pass
            // because the English texts of Default and On equal their key strings, so comparing
            // with the constant is also comparing with the English text.
            if (Get("fr-FR", Default) != "Défaut" || Get("xx", Default) != Default || Get(null, On) != On)
                throw new InvalidOperationException("Texts lookup is wrong.");
        }
    }
}
