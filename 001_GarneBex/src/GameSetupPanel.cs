/*
 * Builds a per-save game rules panel inside the host settings screen and keeps it in sync with the
 * selected save. It has two parts: a small bar with a one-line summary and an EDIT RULES button,
 * and a shaded window with preset buttons, stepper rows and help text. Build must run first,
 * because it creates both objects and clears the cached preset buttons and row callbacks. Open and
 * Close toggle the window and then call Refresh, which rereads the slot's settings and repaints
 * every label and button. Every edit goes through Current, so the panel follows whichever save
 * file the network manager has selected.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace GarneBex;

// How the game rules panel looks. Its bar sits at the bottom right of the host settings screen.
static class GameSetupPanel
{
    /// <summary>
    /// Only the left column's width is fixed here; BuildWindow derives the right column from
    /// WindowWidth minus the padding, the gap and RulesWidth.
    /// </summary>
    const float WindowWidth = 730f, ColumnGap = 18f, RulesWidth = 400f;
    const float ButtonHeight = 14f, StepperWidth = 15f, ValueWidth = 78f, PresetWidth = 62f;
    const float TitleSize = 13f, HeadingSize = 10f, TextSize = 9f, SmallSize = 7.5f;

    /// <summary>
    /// Orange is used for text and for selected buttons, and Fill is both the frame background and
    /// the label colour of a selected button, so the label stays readable on orange.
    /// </summary>
    static readonly Color Orange = new(1f, 0.42f, 0.13f);
    static readonly Color Dim = new(1f, 0.55f, 0.32f, 0.85f);
    static readonly Color Fill = new(0.085f, 0.012f, 0.01f, 0.98f);
    static readonly Color Border = new(0.72f, 0.05f, 0.04f);
    static readonly Color Shade = new(0f, 0f, 0f, 0.6f);
    /// <summary>
    /// Both keep Orange's RGB and change only the alpha, so unselected buttons are a faint tint
    /// that strengthens on hover.
    /// </summary>
    static readonly Color ButtonOff = new(1f, 0.42f, 0.13f, 0.14f);
    static readonly Color ButtonHover = new(1f, 0.42f, 0.13f, 0.38f);

    /// <summary>
    /// These are replaced on every Build, and Unity's null check treats destroyed objects as null,
    /// so the guards in Open and Refresh also catch a menu that has been torn down.
    /// </summary>
    static GameObject _window, _bar;
    static TMPro.TMP_FontAsset _font;
    static TMPro.TextMeshProUGUI _title, _summary, _note, _moons;
    /// <summary>
    /// Both collections are cleared in Build; without that, Refresh would keep iterating buttons
    /// and rows from an earlier build.
    /// </summary>
    static readonly Dictionary<Difficulty, UnityEngine.UI.Button> PresetButtons = new();
    static readonly List<System.Action<SlotSetup>> RowUpdates = new();

    /// <summary>
    /// This is re-evaluated on every read, so each handler acts on the save selected at click time;
    /// -1 is passed when there is no network manager.
    /// </summary>
    static SlotSetup Current => GameSetup.ForSlot(GameNetworkManager.Instance != null ? GameNetworkManager.Instance.saveFileNum : -1);

    internal static void Build(MenuManager menu)
    {
        // The screen is the parent of everything and the input field supplies the font, so nothing
        // is built without both.
        if (menu.HostSettingsScreen == null || menu.lobbyNameInputField == null)
        {
            return;
        }
        PresetButtons.Clear();
        RowUpdates.Clear();
        _font = menu.lobbyNameInputField.textComponent.font;
        BuildBar(menu.HostSettingsScreen.transform);
        BuildWindow(menu.HostSettingsScreen.transform);
        // Close also runs Refresh, which fills in the bar's summary straight after building.
        Close();
    }

    internal static void Open()
    {
        // With no slot this falls back to Close, whose Refresh then hides the bar as well.
        if (_window == null || Current == null)
        {
            Close();
            return;
        }
        _window.SetActive(true);
        // UI draws in sibling order, so moving the window last puts it and its shade over the rest
        // of the host settings screen.
        _window.transform.SetAsLastSibling();
        Refresh();
    }

    internal static void Close()
    {
        if (_window != null)
        {
            _window.SetActive(false);
        }
        Refresh();
    }

    static void Refresh()
    {
        if (_bar == null)
        {
            return;
        }
        SlotSetup slot = Current;
        _bar.SetActive(slot != null);
        if (slot == null)
        {
            return;
        }
        // saveFileNum is zero-based and is shown one-based, so save 0 reads "FILE 1".
        int file = GameNetworkManager.Instance.saveFileNum + 1;
        _summary.text = $"FILE {file} RULES: {slot.Preset.Value.ToString().ToUpperInvariant()}   ${slot.Credits.Value}   Quota ${slot.Quota.Value}   {slot.DaysPerQuota.Value} days   Day {DayLengthText(slot.DayLengthPercent.Value)}";
        _title.text = $"GAME RULES: FILE {file}";

        foreach (KeyValuePair<Difficulty, UnityEngine.UI.Button> pair in PresetButtons)
        {
            // Only the preset equal to the slot's stored preset is painted selected, and the rest
            // are reset to the unselected look.
            Paint(pair.Value, pair.Key == slot.Preset.Value);
        }
        foreach (System.Action<SlotSetup> row in RowUpdates)
        {
            row(slot);
        }
        _moons.text = LevelLoaderDetails.Installed ? LevelLoaderDetails.MoonClocks(slot.DayLengthPercent.Value) : "Needs LethalLevelLoader to list them.";

        // A save counts as started when its file exists under persistentDataPath, and that choice
        // picks which note is shown.
        bool started = System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, GameNetworkManager.Instance.currentSaveFileName));
        _note.text = started
            ? "THIS SAVE HAS STARTED. Day length, scrap and enemies apply right away, and quota growth and days from its next quota. Starting credits and quota only apply if the crew gets fired."
            : "NEW SAVE. All of these apply when you host it. You can change them again each time you host.";
    }

    static void BuildBar(Transform parent)
    {
        _bar = NewObject("GarneBex Rules Bar", parent);
        RectTransform rect = (RectTransform)_bar.transform;
        // Pivot and anchors sit at the bottom-right corner, so the (-36, 6) offset is measured
        // from that corner and the bar grows left and up as its size fitter resizes it.
        rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(1f, 0f);
        rect.anchoredPosition = new Vector2(-36f, 6f);
        MakeFrame(_bar);
        HorizontalLayoutGroup layout = _bar.AddComponent<HorizontalLayoutGroup>();
        layout.padding = new RectOffset(8, 6, 4, 4);
        layout.spacing = 10f;
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        ContentSizeFitter fitter = _bar.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        _summary = NewText(_bar.transform, "", 8f, Orange);
        NewButton(_bar.transform, "EDIT RULES", 66f, Open);
    }

    static void BuildWindow(Transform parent)
    {
        _window = NewObject("GarneBex Game Rules", parent);
        RectTransform rect = (RectTransform)_window.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // Offsets of 100 push the shade past the parent on every side, so it covers the screen
        // even slightly beyond the parent's edges.
        rect.offsetMin = new Vector2(-100f, -100f);
        rect.offsetMax = new Vector2(100f, 100f);
        _window.AddComponent<UnityEngine.UI.Image>().color = Shade;

        GameObject box = NewObject("Window", _window.transform);
        RectTransform boxRect = (RectTransform)box.transform;
        boxRect.pivot = boxRect.anchorMin = boxRect.anchorMax = new Vector2(0.5f, 0.5f);
        // The width is fixed and the height starts at 0; the vertical ContentSizeFitter then sets
        // the height to fit the rows.
        boxRect.sizeDelta = new Vector2(WindowWidth, 0f);
        MakeFrame(box);
        VerticalLayoutGroup outer = NewVertical(box, 7f);
        outer.padding = new RectOffset(14, 14, 10, 10);
        box.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        Transform header = NewRow(box.transform, 4f);
        _title = NewText(header, "GAME RULES", TitleSize, Orange);
        _title.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
        foreach (Difficulty value in System.Enum.GetValues(typeof(Difficulty)))
        {
            // Each button's closure captures its own preset through choice, then calls Refresh so
            // the highlight and the values follow the new preset.
            Difficulty choice = value;
            PresetButtons[value] = NewButton(header, value.ToString().ToUpperInvariant(), PresetWidth, () =>
            {
                Current?.Choose(choice);
                Refresh();
            });
        }

        Transform columns = NewRow(box.transform, ColumnGap);
        columns.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.UpperLeft;
        // With the defaults this is 730 - 28 (14 + 14 padding) - 18 - 400 = 284.
        float rightWidth = WindowWidth - outer.padding.horizontal - ColumnGap - RulesWidth;
        Transform leftColumn = NewColumn(columns, RulesWidth, 4f);
        Transform rightColumn = NewColumn(columns, rightWidth, 5f);

        // Each row passes a getter for its setting plus a step, bounds and a formatter; for
        // example, Day length moves in steps of 10 between -50 and 200.
        AddRule(leftColumn, "Starting credits", "Credits a new save starts with.", setup => setup.Credits, 20, 0, 100000, value => $"${value}");
        AddRule(leftColumn, "Starting quota", "The first quota on a new save.", setup => setup.Quota, 20, 20, 100000, value => $"${value}");
        AddRule(leftColumn, "Quota growth", "How fast the quota rises after each deadline.", setup => setup.GrowthPercent, 5, 25, 500, value => $"{value}%");
        AddRule(leftColumn, "Days per quota", "Days you get to reach each quota before the deadline.", setup => setup.DaysPerQuota, 1, 1, 10, value => $"{value}");
        AddRule(leftColumn, "Day length", "How long each day lasts in real time. See how time works.", setup => setup.DayLengthPercent, 10, -50, 200, DayLengthText);
        AddRule(leftColumn, "Scrap amount", "How much scrap spawns, on top of weather bonuses.", setup => setup.ScrapAmountPercent, 10, 10, 500, value => $"{value}%");
        AddRule(leftColumn, "Scrap value", "What scrap sells for, on top of weather bonuses.", setup => setup.ScrapValuePercent, 10, 10, 500, value => $"{value}%");
        AddRule(leftColumn, "Enemies", "How many enemies a moon can hold at once.", setup => setup.EnemyPercent, 25, 25, 400, value => $"{value}%");

        NewText(rightColumn, "HOW TIME WORKS", HeadingSize, Orange);
        NewWrappedText(rightColumn, "A normal day is " + Minutes(0) + " minutes from landing to midnight at +0%. Day length makes the clock run slower or faster, and the ship still leaves at the same clock time.");
        NewWrappedText(rightColumn, "Scrap doesn't change, and enemies still arrive by clock time. So a longer day is more real time to loot, not more enemies, and a shorter day is the opposite.");
        NewText(rightColumn, "MOONS WITH THEIR OWN CLOCK", HeadingSize, Orange);
        _moons = NewWrappedText(rightColumn, "");
        NewText(rightColumn, "THIS SAVE", HeadingSize, Orange);
        _note = NewWrappedText(rightColumn, "");

        Transform footer = NewRow(box.transform, 4f);
        footer.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleRight;
        NewObject("Space", footer).AddComponent<LayoutElement>().flexibleWidth = 1f;
        NewButton(footer, "DONE", 80f, Close);
    }

    /// <summary>
    /// The three format sections cover positive, negative and zero values, so 0 shows as "+0%"
    /// rather than "0%", and -50 shows as "-50%".
    /// </summary>
    static string DayLengthText(int percent) => $"{percent:+0;-0;+0}% ({Minutes(percent)} min)";

    /// <summary>
    /// Scales the normal day by (100 + percent) / 100 and converts it to minutes with at most one
    /// decimal; at -50 this is half the +0 length. Invariant culture keeps a dot as the decimal
    /// separator.
    /// </summary>
    static string Minutes(int percent) => (GameSetup.NormalDaySeconds * (100 + percent) / 100f / 60f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

    // One row in the left column: a label, a - value + stepper and a line of what it does.
    static void AddRule(Transform parent, string label, string description, System.Func<SlotSetup, ConfigEntry<int>> entry, int step, int min, int max, System.Func<int, string> format)
    {
        GameObject rule = NewObject("Rule", parent);
        NewVertical(rule, 0f);

        Transform row = NewRow(rule.transform, 3f);
        NewText(row, label, TextSize, Orange).gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
        NewButton(row, "-", StepperWidth, () =>
        {
            SlotSetup setup = Current;
            if (setup == null)
            {
                return;
            }
            // The step is applied and then clamped to the row's range; for example, a starting
            // quota of 30 minus 20 gives 10, which clamps up to 20.
            entry(setup).Value = Mathf.Clamp(entry(setup).Value - step, min, max);
            // Any manual edit switches the preset to Custom, so Refresh stops highlighting a named
            // preset.
            setup.Preset.Value = Difficulty.Custom;
            Refresh();
        });
        TMPro.TextMeshProUGUI value = NewText(row, "", TextSize, Orange);
        value.alignment = TMPro.TextAlignmentOptions.Center;
        LayoutElement box = value.gameObject.AddComponent<LayoutElement>();
        box.preferredWidth = box.minWidth = ValueWidth;
        NewButton(row, "+", StepperWidth, () =>
        {
            SlotSetup setup = Current;
            if (setup == null)
            {
                return;
            }
            entry(setup).Value = Mathf.Clamp(entry(setup).Value + step, min, max);
            setup.Preset.Value = Difficulty.Custom;
            Refresh();
        });
        // The closure captures this row's value label, getter and formatter, and Refresh calls it
        // with the current slot to redraw the number.
        RowUpdates.Add(setup => value.text = format(entry(setup).Value));

        NewText(rule.transform, description, SmallSize, Dim);
    }

    // MENU UI PLUMBING

    static GameObject NewObject(string name, Transform parent)
    {
        // The new object takes its parent's layer, so it shares the layer of the menu it is placed
        // under.
        GameObject target = new(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        // Passing false keeps local values instead of world position, so the RectTransform is laid
        // out relative to its new parent.
        target.transform.SetParent(parent, false);
        return target;
    }

    static void MakeFrame(GameObject target)
    {
        target.AddComponent<UnityEngine.UI.Image>().color = Fill;
        UnityEngine.UI.Outline outline = target.AddComponent<UnityEngine.UI.Outline>();
        outline.effectColor = Border;
        // The (1, -1) distance draws the outline shifted one unit right and down.
        outline.effectDistance = new Vector2(1f, -1f);
    }

    static VerticalLayoutGroup NewVertical(GameObject target, float spacing)
    {
        VerticalLayoutGroup layout = target.AddComponent<VerticalLayoutGroup>();
        layout.spacing = spacing;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;
        return layout;
    }

    static Transform NewColumn(Transform parent, float width, float spacing)
    {
        GameObject column = NewObject("Column", parent);
        NewVertical(column, spacing);
        LayoutElement box = column.AddComponent<LayoutElement>();
        box.preferredWidth = box.minWidth = width;
        return column.transform;
    }

    static Transform NewRow(Transform parent, float spacing)
    {
        GameObject row = NewObject("Row", parent);
        HorizontalLayoutGroup layout = row.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = spacing;
        layout.childAlignment = TextAnchor.MiddleLeft;
        layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = layout.childForceExpandHeight = false;
        return row.transform;
    }

    static TMPro.TextMeshProUGUI NewText(Transform parent, string text, float size, Color color)
    {
        TMPro.TextMeshProUGUI target = NewObject("Text", parent).AddComponent<TMPro.TextMeshProUGUI>();
        target.font = _font;
        target.fontSize = size;
        target.color = color;
        target.text = text;
        // Turning off raycasts stops text, including button labels, from catching clicks meant for
        // the buttons under it.
        target.raycastTarget = false;
        target.enableWordWrapping = false;
        return target;
    }

    static TMPro.TextMeshProUGUI NewWrappedText(Transform parent, string text)
    {
        TMPro.TextMeshProUGUI target = NewText(parent, text, SmallSize, Dim);
        target.enableWordWrapping = true;
        return target;
    }

    static UnityEngine.UI.Button NewButton(Transform parent, string text, float width, System.Action onClick)
    {
        GameObject item = NewObject("Button", parent);
        UnityEngine.UI.Button control = item.AddComponent<UnityEngine.UI.Button>();
        control.targetGraphic = item.AddComponent<UnityEngine.UI.Image>();
        // The supplied action is wrapped in a lambda and added as the click listener.
        control.onClick.AddListener(() => { onClick(); });
        LayoutElement box = item.AddComponent<LayoutElement>();
        box.preferredHeight = box.minHeight = ButtonHeight;
        box.preferredWidth = box.minWidth = width;
        TMPro.TextMeshProUGUI label = NewText(item.transform, text, TextSize, Orange);
        label.alignment = TMPro.TextAlignmentOptions.Center;
        RectTransform r = (RectTransform)label.transform;
        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        r.offsetMin = r.offsetMax = Vector2.zero;
        // Buttons start unselected; preset buttons are corrected on the next Refresh.
        Paint(control, false);
        return control;
    }

    static void Paint(UnityEngine.UI.Button button, bool selected)
    {
        UnityEngine.UI.ColorBlock colors = button.colors;
        colors.normalColor = selected ? Orange : ButtonOff;
        colors.highlightedColor = colors.selectedColor = selected ? Orange : ButtonHover;
        colors.pressedColor = Orange;
        colors.colorMultiplier = 1f;
        button.colors = colors;
        // This finds the label that NewButton created, even when it is inactive, and gives it dark
        // text on a selected button and orange otherwise.
        button.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).color = selected ? Fill : Orange;
    }
}
