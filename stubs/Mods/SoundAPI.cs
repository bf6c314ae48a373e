// Stand-in for the loaforcsSoundAPI mod (sound packs that replace the game's and other mods' sounds); only what GarneBex uses.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx;

namespace loaforcsSoundAPI.SoundPacks;

[BepInPlugin("me.loaforc.soundapi", "loaforcsSoundAPI", "1.0.0")]
public class SoundAPIPlugin : BaseUnityPlugin
{
    void Awake() => SoundPackLoadPipeline.LoadMappings();
}

public class SoundPack(string name, string folder)
{
    public string Name { get; } = name;
    public string PackFolder { get; } = folder;
    // The sounds its replacers replace, by their mapped names.
    public List<string> ReplacedSounds { get; } = new();
}

public static class SoundPackLoadPipeline
{
    // "Mod:key" names a pack can use, each with the sounds it stands for.
    static Dictionary<string, List<string>> mappings;

    internal static void LoadMappings() => mappings = new()
    {
        ["Game:ship_horn"] = new() { "ShipHorn" },
        ["Game:door_open"] = new() { "DoorOpen1", "DoorOpen2" },
        ["Game:outside_music"] = new() { "DaytimeMusic", "EveningMusic" },
    };

    // Reads every replacer of the pack; a "#name" without a mapping throws KeyNotFoundException.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadSoundReplacementCollections(SoundPack pack)
    {
        string folder = Path.Combine(pack.PackFolder, "replacers");
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories))
            foreach (Match match in Regex.Matches(File.ReadAllText(file), "\"#([^\"\\\\]+)\""))
                pack.ReplacedSounds.AddRange(mappings[match.Groups[1].Value]);
    }
}
