// Stand-in for the LethalModDataLib mod (saves plug-ins' [ModData] fields and properties); only what GarneBex uses.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using LethalModDataLib.Attributes;

namespace LethalModDataLib.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ModDataAttribute : Attribute
    {
    }
}

namespace LethalModDataLib.Features
{
    [BepInPlugin("MaxWasUnavailable.LethalModDataLib", "LethalModDataLib", "1.0.0")]
    public class LethalModDataLibPlugin : BaseUnityPlugin
    {
    }

    public static class ModDataAttributeCollector
    {
        // Every registered member, under its plug-in's GUID.
        public static List<(string Guid, MemberInfo Member, object Instance, string KeySuffix)> Registered = new();

        // Stops at the first plug-in whose types can't be read.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterModDataAttributes()
        {
            foreach (var info in Chainloader.PluginInfos.Values)
                foreach (var type in info.Instance.GetType().Assembly.GetTypes())
                    RegisterModDataAttributes(info.Metadata.GUID, type, null, null);
        }

        public static void RegisterModDataAttributes(string guid, Type type, object instance, string keySuffix)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var member in type.GetMembers(all))
                if (member is FieldInfo or PropertyInfo && member.IsDefined(typeof(ModDataAttribute)))
                    Registered.Add((guid, member, instance, keySuffix));
        }
    }
}
