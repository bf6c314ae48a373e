// Stand-in for the game's menus, settings rows, save slots and GameNetworkManager (Assembly-CSharp); only what GarneBex uses.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public bool isHostingGame;
    public int saveFileNum;
    public string currentSaveFileName = "SaveFile1";

    public void Awake() => Instance = this;
}

public class MenuManager : MonoBehaviour
{
    public GameObject HostSettingsScreen;
    public TMP_InputField lobbyNameInputField;

    // The menu opens on its main page, with the host settings hidden.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (HostSettingsScreen != null) HostSettingsScreen.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ClickHostButton() => HostSettingsScreen.SetActive(true);
}

public class QuickMenuManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }
}

// fileNum is zero-based; file 0 is saved as "SaveFile1".
public class SaveFileUISlot : MonoBehaviour
{
    public int fileNum;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFileToThis()
    {
        GameNetworkManager.Instance.saveFileNum = fileNum;
        GameNetworkManager.Instance.currentSaveFileName = $"SaveFile{fileNum + 1}";
    }
}

public enum SettingsOptionType { Boolean, Slider, ChangeBinding }

public class SettingsOption : MonoBehaviour
{
    public SettingsOptionType optionType;
    public InputActionReference rebindableAction;
    public TextMeshProUGUI currentlyUsedKeyText;

    // Shows the key of the action's first control; fails on an action with none, as the game does.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBindingToCurrentSetting() =>
        currentlyUsedKeyText.text = InputControlPath.ToHumanReadableString(rebindableAction.action.controls[0].path, InputControlPath.HumanReadableStringOptions.OmitDevice);
}
