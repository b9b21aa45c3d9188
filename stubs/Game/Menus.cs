// Plain stand-in for the game's screens and camera (GUIManager, the main menu, the character and
// difficulty screens, the chat window, CameraController), written for this project with only the
// members the Map Maker mod calls. Not the game's code. A new game goes main menu → character screen
// (pick a hero, Accept) → difficulty screen (Accept) → town; a saved game goes to town at once.
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum GUIState { Nothing = 0, MainMenu = 1, Locations = 2, Island = 3, Battle = 4, PlayerInBattle = 5 }

/// <summary>Which screen the game shows: the main menu, the town's locations, an island, a battle.</summary>
public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public GUIState CurrentGuiState;
    public Camera MainCam;

    private void Awake() { instance = this; }
}

public class MainMenu : MonoBehaviour
{
    public static MainMenu Instance;
    /// <summary>The saved quest, or null when there is none.</summary>
    public object CurrentQuestSaveFile;
    /// <summary>The first page: its "Buttons" child holds the menu's buttons.</summary>
    public GameObject mainControls;

    private void Awake() { Instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (GUIManager.instance) GUIManager.instance.CurrentGuiState = GUIState.MainMenu;
    }

    /// <summary>This stand-in's game has one mode: nothing to choose.</summary>
    public void ChooseNormalMode() { }

    /// <summary>Leaves the first page: a saved game goes to town, a new one to the character screen.</summary>
    public void StartSinglePlayer(bool fromSave)
    {
        mainControls.SetActive(false);
        GUIManager.instance.CurrentGuiState = GUIState.Nothing;
        if (fromSave) GameStandIn.EnterTown();
        else CharacterChoiceManager.Screen.SetActive(true);
    }
}

/// <summary>The character screen: its items hold the heroes to choose from.</summary>
public class CharacterChoiceManager : MonoBehaviour
{
    public static CharacterChoiceManager Instance;
    public bool AcceptedParty;
    private CharacterChoiceItem selectedCharacterChoiceItem;
    internal static GameObject Screen;

    public static bool IsNotNullAndIsActive => Instance && Instance.gameObject.activeInHierarchy;

    private void Awake() { Instance = this; }

    /// <summary>The selected item's hero goes into the party, or out of it.</summary>
    public void ToggleSelectedCharacter(int i)
    {
        var hero = selectedCharacterChoiceItem ? selectedCharacterChoiceItem.Character : null;
        if (!hero) return;
        var party = NetworkingManager.Instance.PartyCharactersUnaccepted;
        if (!party.Remove(hero)) party.Add(hero);
    }

    /// <summary>With someone in the party, the screen closes and the difficulty screen opens.</summary>
    public void AcceptButtonPressed()
    {
        if (NetworkingManager.Instance.PartyCharactersUnaccepted.Count == 0) return;
        AcceptedParty = true;
        gameObject.SetActive(false);
        DifficultySettingManager.Screen.SetActive(true);
    }
}

public class CharacterChoiceItem : MonoBehaviour
{
    /// <summary>The hero this item offers, or null for an empty slot.</summary>
    public Character Character;
}

public class DifficultySettingManager : MonoBehaviour
{
    public static DifficultySettingManager instance;
    internal static GameObject Screen;

    private void Awake() { instance = this; }

    public void AcceptDifficulty()
    {
        gameObject.SetActive(false);
        GameStandIn.EnterTown();
    }
}

/// <summary>The chat window.</summary>
public class MessageWindowManager : MonoBehaviour
{
    public static MessageWindowManager instance;
    /// <summary>Whether the chat's text box has the keyboard.</summary>
    public bool ChatInputFocused;

    private void Awake() { instance = this; }

    public bool TextInputIsFocused { [MethodImpl(MethodImplOptions.NoInlining)] get => ChatInputFocused; }
}

/// <summary>The game camera: it follows the selected hero unless broken from it, from Zoom units away.</summary>
public class CameraController : MonoBehaviour
{
    public static CameraController instance;
    public bool FollowsPlayer = true;
    public float Zoom = 12f;
    public Vector3 Focus;

    private void Awake() { instance = this; }

    private void BreakFromPlayerLock() => FollowsPlayer = false;

    public void SetZoom(float zoom, bool instant)
    {
        Zoom = zoom;
        SnapToPosition(Focus);
    }

    public void SnapToPosition(Vector3 pos)
    {
        Focus = pos;
        transform.position = pos - transform.rotation * Vector3.forward * Zoom;
    }

    public void SnapToCurrentlySelectedCharacter()
    {
        FollowsPlayer = true;
        var hero = NetworkingManager.Instance ? NetworkingManager.Instance.MyPartyCharacters.FirstOrDefault(c => c) : null;
        if (hero) SnapToPosition(hero.transform.position);
    }
}
