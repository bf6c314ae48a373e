using HarmonyLib;
using UnityEngine.InputSystem;

namespace GarneBex;

/// <summary>
///   A key binding with no matching control still shows its key, instead of the game failing on it.
/// </summary>
[HarmonyPatch(typeof(SettingsOption), "SetBindingToCurrentSetting")]
internal static class EmptyKeybindFix
{
    [HarmonyPrefix]
    private static bool Prefix(SettingsOption __instance)
    {
        if (__instance.optionType != SettingsOptionType.ChangeBinding)
        {
            return true;
        }

        var action = __instance.rebindableAction != null ? __instance.rebindableAction.action : null;
        // Actions that resolve to at least one control go to the game's own method.
        if (action == null || action.controls.Count > 0)
        {
            return true;
        }

        if (__instance.currentlyUsedKeyText != null)
        {
            // Shows the first binding without its device name; an action with no bindings shows
            // empty text.
            __instance.currentlyUsedKeyText.text = action.bindings.Count > 0
                ? InputControlPath.ToHumanReadableString(action.bindings[0].effectivePath,
                    InputControlPath.HumanReadableStringOptions.OmitDevice)
                : "";
        }

        // False skips the game's method.
        return false;
    }
}
