using System;
using System.IO;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using Xunit;

namespace GarneBex.Tests;

// Loads GarneBex once through the chainloader with the stand-in mods, as BepInEx would, and keeps the
// console log. Harmony patches are process-wide, so every test shares this and none runs in parallel.
public sealed class Loaded
{
    static readonly StringBuilder Console = new();

    public Loaded()
    {
        var root = Directory.CreateTempSubdirectory("garnebex-tests").FullName;
        Paths.ConfigPath = Path.Combine(root, "config");
        UnityEngine.Application.persistentDataPath = Path.Combine(root, "saves");
        Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
        System.Console.SetOut(new Tee(System.Console.Out));
        Chainloader.Start(new[] { typeof(Plugin).Assembly, typeof(MrovLib.ContentType.Route).Assembly });
        LoadLog = Since(0);
    }

    public string LoadLog { get; }

    public static int Mark()
    {
        lock (Console) return Console.Length;
    }

    public static string Since(int mark)
    {
        lock (Console) return Console.ToString(mark, Console.Length - mark);
    }

    sealed class Tee(TextWriter inner) : TextWriter
    {
        public override Encoding Encoding => inner.Encoding;

        public override void Write(char value)
        {
            lock (Console) Console.Append(value);
            inner.Write(value);
        }

        public override void Write(string value)
        {
            lock (Console) Console.Append(value);
            inner.Write(value);
        }
    }
}

[CollectionDefinition("GarneBex")]
public sealed class GarneBexCollection : ICollectionFixture<Loaded>;
