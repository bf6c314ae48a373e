/*
 * Lets the player choose how large the terminal's high-resolution screen texture is while the
 * terminal is in use, through a config entry and a dropdown added to the game's settings menus.
 * The first time the terminal is used, the texture's current size is recorded as the normal size.
 * Entering the terminal resizes the texture by the chosen scale, and quitting or starting a
 * terminal puts it back to the normal size. Apply must run first, because it binds the config
 * entry that the other methods read and registers the patches.
 */
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GarneBex
{
    /// <summary>
    /// The declaration order is also the dropdown's option order, because the dropdown index is
    /// cast straight to this enum and back.
    /// </summary>
    internal enum TerminalQualityLevel { Normal, High, Max }

    internal static class TerminalQuality
    {
        // Label of the added settings row.
        private const string Caption = "Terminal quality:";

        // High is 1.5 times Normal, capped at what fills the screen height.
        private const float HighScale = 1.5f;

        // Vertical offset of the added row from the row it is copied from.
        private const float RowBelowMotionBlur = -145f;

        /// <summary>
        /// Bound in Apply, and read each time the terminal is entered and whenever the dropdown is
        /// built or changed.
        /// </summary>
        private static ConfigEntry<TerminalQualityLevel> _level;
        /// <summary>
        /// These stay zero until the terminal is first used; a zero height means the normal size is
        /// not known yet.
        /// </summary>
        private static int _normalWidth, _normalHeight;

        internal static void Apply(Harmony h, ConfigFile config)
        {
            _level = config.Bind("Terminal", "Quality", TerminalQualityLevel.Normal,
                "How sharp the terminal is drawn. Normal is the game's own size, High is 1.5 times that, and Max matches your screen's height. Higher costs more frames while the terminal is open. It's also in the game's Settings menu.");
            h.PatchAll(typeof(TerminalQuality));
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.BeginUsingTerminal))]
        private static void Sharpen(Terminal __instance)
        {
            var screen = __instance.playerScreenTexHighRes;
            // The size is recorded only once, so a later call never takes an already scaled
            // texture as the normal size.
            if (_normalHeight == 0)
            {
                _normalWidth = screen.width;
                _normalHeight = screen.height;
            }
            // A new choice takes effect the next time the terminal is entered.
            SetSize(screen, ChosenScale());
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.QuitTerminal))]
        private static void PutBackOnQuit(Terminal __instance) => PutBack(__instance);

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.Start))]
        private static void PutBackOnStart(Terminal __instance) => PutBack(__instance);

        // Restores the game's own size once it is known.
        private static void PutBack(Terminal terminal)
        {
            // Before the normal size is known there is nothing to restore, so the texture is left
            // as it is.
            if (_normalHeight != 0) SetSize(terminal.playerScreenTexHighRes, 1f);
        }

        private static float ChosenScale()
        {
            // For example, with a 1080-pixel screen and a normal height of 540, this gives 2; High
            // then gives min(1.5, 2) = 1.5. A screen shorter than the normal texture is clamped to
            // 1, so no level ever shrinks the texture.
            float toFillScreen = Mathf.Max(1f, (float)Screen.height / _normalHeight);
            switch (_level.Value)
            {
                case TerminalQualityLevel.High: return Mathf.Min(HighScale, toFillScreen);
                case TerminalQualityLevel.Max: return toFillScreen;
                default: return 1f;
            }
        }

        // The texture is released before its size changes.
        private static void SetSize(RenderTexture texture, float scale)
        {
            int width = Mathf.RoundToInt(_normalWidth * scale);
            int height = Mathf.RoundToInt(_normalHeight * scale);
            // When the size is already right, the texture is not released, which saves recreating
            // it.
            if (texture.width == width && texture.height == height) return;
            // Unity does not allow the size of a render texture to change while it is created;
            // after release it is created again at the new size the next time it is used.
            texture.Release();
            texture.width = width;
            texture.height = height;
        }

        // The setting is added to both the main menu and the pause menu.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(MenuManager), nameof(MenuManager.Start))]
        private static void AddToMainMenu() => AddToSettings();

        [HarmonyPostfix]
        [HarmonyPatch(typeof(QuickMenuManager), nameof(QuickMenuManager.Start))]
        private static void AddToPauseMenu() => AddToSettings();

        private static void AddToSettings()
        {
            // The true argument includes inactive objects, so the template is found even while the
            // settings panel is hidden. The first boolean option is used as the template for the
            // new row.
            var model = Object.FindObjectsOfType<SettingsOption>(true)
                .FirstOrDefault(option => option.optionType == SettingsOptionType.Boolean);
            // Without a template the row is not added.
            if (model == null) return;

            var row = Object.Instantiate(model.gameObject, model.transform.parent);
            row.name = "GarneBex Terminal Quality";
            // Removes the copied SettingsOption so the new row does not act as one of the game's
            // own settings.
            Object.DestroyImmediate(row.GetComponent<SettingsOption>());

            // One row below the row it was copied from.
            ((RectTransform)row.transform).anchoredPosition += new Vector2(0f, RowBelowMotionBlur);
            // The new row is placed right after its template among its siblings.
            row.transform.SetSiblingIndex(model.transform.GetSiblingIndex() + 1);

            var label = row.transform.Find("Label2")?.GetComponent<TMP_Text>();
            if (label != null) label.text = Caption;

            var dropdown = row.GetComponent<TMP_Dropdown>();
            // A fresh event drops the listeners copied from the template, so changing this
            // dropdown only sets the config value.
            dropdown.onValueChanged = new TMP_Dropdown.DropdownEvent();
            dropdown.ClearOptions();
            dropdown.AddOptions(System.Enum.GetNames(typeof(TerminalQualityLevel)).ToList());
            // Shows the saved level without firing any listener.
            dropdown.SetValueWithoutNotify((int)_level.Value);
            dropdown.onValueChanged.AddListener(value => _level.Value = (TerminalQualityLevel)value);
        }
    }
}
