// Stand-in for Unity's Input System (UnityEngine.InputSystem): actions with bindings and the controls they resolved to; there are no devices.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem;

public class InputControl
{
    public string path;
}

public struct InputBinding
{
    public string path;
    public InputBinding(string path) => this.path = path;
    public string effectivePath => path;
}

public class InputAction
{
    readonly List<InputBinding> m_Bindings = new();
    // Set by whoever plays the game, since no device resolves the bindings.
    public ReadOnlyArray<InputControl> controls;

    public InputAction(string name = null, string binding = null)
    {
        if (binding != null) AddBinding(binding);
    }

    public ReadOnlyArray<InputBinding> bindings => new(m_Bindings.ToArray());
    public void AddBinding(string path) => m_Bindings.Add(new InputBinding(path));
}

public class InputActionReference : ScriptableObject
{
    public InputAction action { get; private set; }
    public static InputActionReference Create(InputAction action)
    {
        var reference = CreateInstance<InputActionReference>();
        reference.action = action;
        return reference;
    }
}

public static class InputControlPath
{
    [System.Flags]
    public enum HumanReadableStringOptions { None = 0, OmitDevice = 2 }

    // "<Keyboard>/f" reads "F [Keyboard]", or "F" without the device.
    public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
    {
        if (string.IsNullOrEmpty(path)) return "";
        var parts = path.Split('/');
        var device = parts[0].Trim('<', '>');
        var name = string.Join("/", parts.Skip(1).Select(p => p.Length > 0 ? char.ToUpperInvariant(p[0]) + p[1..] : p));
        return (options & HumanReadableStringOptions.OmitDevice) != 0 || device == "" ? name : $"{name} [{device}]";
    }
}
