using HarmonyLib;
using UnityEngine;

namespace MapMaker;

/// <summary>
/// While the editor or the map is open, clicks drive that overlay — not the game world.
/// This keeps you from opening chests or walking while designing or browsing the map.
/// </summary>
[HarmonyPatch(typeof(PlayerMovement), "ProcessLeftMouseClick")]
static class EditorClickPatch
{
    /// <summary>
    /// Returning false skips the game's click handler entirely; the click is dropped whenever the
    /// editor is open or the pointer is over the map window, even if the map is merely visible
    /// elsewhere.
    /// </summary>
    static bool Prefix() => !MapEditor.Open && !MapWindow.MouseOver;
}

/// <summary>
/// Reports "typing" to the game while one of our text boxes holds keyboard focus, so that
/// keystrokes meant for the box do not reach the game's own input handling. The check is made
/// every time the game asks, so once the box loses focus or the overlay closes, the game's
/// input works again.
/// </summary>
[HarmonyPatch(typeof(MessageWindowManager), "get_TextInputIsFocused")]
static class EditorTypingPatch
{
    static void Postfix(ref bool __result)
    {
        // Only while one of our UIs is up: WE own the keyboard. Real typing still wins, so the
        // rename boxes work normally (and their keystrokes never reach the game world).
        if ((MapEditor.Open || MapWindow.Visible) && GUIUtility.keyboardControl != 0)
        {
            // Only ever forces true, never false, so the game's own chat typing still counts as
            // focused.
            __result = true;
        }
    }
}
