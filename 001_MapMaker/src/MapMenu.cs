/*
 * Adds a main-menu button that starts a single-player game and then opens the map window once
 * editing is possible. A Harmony postfix on MainMenu.Start calls Add, which clones one of the
 * menu's buttons and wires its click to Enter. Enter picks normal mode, starts single player and
 * sets Pending. With no save file it also runs AcceptParty, which works through the character and
 * difficulty screens. Tick runs every frame: it keeps the button's visibility in step with the
 * Enabled setting, drops Pending on a return to the first menu page, and opens the window once
 * MapEditor.CannotEdit returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapMaker
{
    // "Map Editor" on the main menu.
    public static class MapMenu
    {
        public const string ButtonName = "Button (Map Editor)";
        public const string Label = "Map Editor";
        /// <summary>
        /// Kept so Tick can show or hide the button; Add sets it whether it finds an existing
        /// button or makes one.
        /// </summary>
        static GameObject _button;

        /// <summary>
        /// Set by Enter and cleared by Tick, either when the window opens or when the first page
        /// shows again; AcceptParty stops as soon as it reads false.
        /// </summary>
        public static bool Pending { get; private set; }
        /// <summary>
        /// Last frame's OnFirstPage result, so Tick reacts only to arriving on the first page, not
        /// to every frame spent there.
        /// </summary>
        static bool _onFirstPage;

        public static Button Add(MainMenu menu)
        {
            var group = menu.mainControls != null ? menu.mainControls.transform.Find("Buttons") : null;
            if (group == null)
                throw new InvalidOperationException("main menu has no Buttons group (the menu changed?)");

            // Looking the button up by name keeps a second Start on the same menu from adding a
            // duplicate.
            var existing = group.Find(ButtonName);
            if (existing != null)
            {
                _button = existing.gameObject;
                return existing.GetComponent<Button>();
            }

            // copy the last button, relabel it, wire our page
            var children = Enumerable.Range(0, group.childCount).Select(group.GetChild);
            // Only active children that have a Button and a TextMeshPro label can be copied, so
            // the clone gets the menu's look and has a text to relabel.
            var buttons = children.Where(t =>
                t.gameObject.activeSelf &&
                t.GetComponent<Button>() != null &&
                t.GetComponentInChildren<TextMeshProUGUI>(true) != null).ToList();
            if (buttons.Count == 0)
                throw new InvalidOperationException("main menu has no button to copy");
            var source = buttons[^1];

            var copy = GameObject.Instantiate(source.gameObject, group);
            copy.name = ButtonName;
            // The clone takes the sibling slot of the third candidate, or of the last one when
            // there are fewer; with five buttons it goes where index 2 was and pushes that button
            // down.
            copy.transform.SetSiblingIndex(buttons[Mathf.Min(2, buttons.Count - 1)].GetSiblingIndex());

            var button = copy.GetComponent<Button>();
            // A new event drops the listeners copied from the source, so the clone doesn't also
            // run the original button's action.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => Plugin.Try(() => Enter(menu)));

            foreach (var text in copy.GetComponentsInChildren<TextMeshProUGUI>(true))
                text.text = Label;

            _button = copy;
            Plugin.ModLog.LogInfo($"MapMaker: '{Label}' button added to the main menu (copy of {source.name})");
            return button;
        }

        public static void Enter(MainMenu menu)
        {
            if (!Plugin.Enabled.Value) return;
            menu.ChooseNormalMode();                       // choose mode, then the party screen
            // The same flag goes to StartSinglePlayer and decides whether the party screen is
            // handled automatically below.
            bool saved = menu.CurrentQuestSaveFile != null;
            menu.StartSinglePlayer(saved);
            Pending = true;                                 // the window opens when the party is in

            // no save file: hand the party screen over automatically — Next works once
            // someone on it has a character, and Accept confirms the (default) difficulty.
            if (!saved) Plugin.Run(AcceptParty(), "Map Editor party", true);

            Plugin.ModLog.LogInfo("MapMaker: Map Editor from the main menu (" +
                (saved ? "the saved quest" : "town") + "): the window opens once the party is in the world");
        }

        static IEnumerator AcceptParty()
        {
            // the screen appears as the game loads; give it up to 30 s
            float until = Time.realtimeSinceStartup + 30f;
            CharacterChoiceManager ccm;
            // Waits until the manager exists, is active and has at least one choice item.
            while ((ccm = CharacterChoiceManager.Instance) == null || !CharacterChoiceManager.IsNotNullAndIsActive ||
                   ccm.GetComponentsInChildren<CharacterChoiceItem>().Length == 0)
            {
                // Leaves quietly if Pending was cleared, for example by a return to the main menu,
                // or once the 30 s are up.
                if (!Pending || Time.realtimeSinceStartup > until) yield break;
                yield return null;
            }

            yield return new WaitForSecondsRealtime(0.3f);   // item Start() picks up the characters
            var party = NetworkingManager.Instance.PartyCharactersUnaccepted;
            // With nobody in the unaccepted party, the first item that holds a character is
            // written into the private selection field and toggled in, so Accept has someone to
            // take.
            if (party == null || party.Count == 0)
            {
                // nobody has one: select one, or keep the character screen, the player's move
                var item = ccm.GetComponentsInChildren<CharacterChoiceItem>().FirstOrDefault(t => t.Character != null);
                if (item == null)
                {
                    Plugin.ModLog.LogInfo("MapMaker: Map Editor: no character yet; the character screen stays (make one, then Accept)");
                    yield break;
                }
                Traverse.Create(ccm).Field("selectedCharacterChoiceItem").SetValue(item);
                ccm.ToggleSelectedCharacter(0);
                yield return new WaitForSecondsRealtime(0.25f);
            }

            // Checked again after the waits, since the player may have left or the screen may have
            // closed meanwhile.
            if (!Pending || !CharacterChoiceManager.IsNotNullAndIsActive) yield break;
            int before = NetworkingManager.Instance.PartyCharactersUnaccepted?.Count ?? 0;
            ccm.AcceptButtonPressed();
            Plugin.ModLog.LogInfo($"MapMaker: Map Editor: character screen accepted ({before} in the party)");

            // Gives the difficulty screen up to 5 s to appear, ending early if Pending clears.
            for (float settle = Time.realtimeSinceStartup + 5f; Time.realtimeSinceStartup < settle && Pending;)
            {
                var dsm = DifficultySettingManager.instance;
                if (dsm != null && dsm.gameObject.activeInHierarchy)
                {
                    dsm.AcceptDifficulty();
                    Plugin.ModLog.LogInfo("MapMaker: Map Editor: difficulty accepted");
                    yield break;
                }
                // A destroyed manager, or a party accepted with no difficulty screen shown, leaves
                // nothing more to press.
                if (ccm == null || ccm.AcceptedParty) yield break;   // gone: the game has it in hand
                yield return null;
            }
        }

        // runs every frame
        internal static void Tick()
        {
            if (_button != null && _button.activeSelf != Plugin.Enabled.Value) _button.SetActive(Plugin.Enabled.Value);
            bool first = OnFirstPage();
            // Enter runs while the first page shows, so _onFirstPage is already true then and the
            // click itself doesn't cancel; only coming back to the page does.
            if (first && !_onFirstPage && Pending) { Pending = false; Plugin.ModLog.LogInfo("MapMaker: back on the main menu: Map Editor forgotten"); }
            _onFirstPage = first;
            if (!Pending) return;
            // keep it armed until editing is possible
            if (MapEditor.CannotEdit() != null) return;
            Pending = false;
            MapWindow.Show(true);
            MapWindow.Status = "Pick a map and Edit it, or type a name and Create a new one.";
            Plugin.ModLog.LogInfo($"MapMaker: Map Maker window opened ({GUIManager.instance.CurrentGuiState})");
        }

        static bool OnFirstPage()
        {
            var menu = MainMenu.Instance;
            return menu != null && menu.mainControls != null && menu.mainControls.activeInHierarchy &&
                GUIManager.instance != null && GUIManager.instance.CurrentGuiState == GUIState.MainMenu;
        }
    }

    [HarmonyPatch(typeof(MainMenu), "Start")]
    static class MainMenuButtonPatch
    {
        /// <summary>
        /// Add throws when the menu has no Buttons group or no button to copy; the postfix hands
        /// the call to Plugin.Try.
        /// </summary>
        static void Postfix(MainMenu __instance) => Plugin.Try(() => MapMenu.Add(__instance));
    }
}
