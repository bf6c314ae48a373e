using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace GarneBex
{
    // Caches the results of AccessTools.TypeByName, which otherwise searches every loaded
    // assembly on each call.
    internal static class TypeByNameFix
    {
        private static readonly Dictionary<string, Type> Cache = new Dictionary<string, Type>();
        private static readonly object Lock = new object();

        internal static void Apply(Harmony h)
        {
            MethodInfo original = AccessTools.Method(typeof(AccessTools), nameof(AccessTools.TypeByName), new[] { typeof(string) });
            if (original == null) return;

            // Priority.First runs this prefix before prefixes of normal priority, so a cache hit
            // skips them and the original.
            h.Patch(original, prefix: new HarmonyMethod(typeof(TypeByNameFix), nameof(Prefix)) { priority = Priority.First },
                postfix: new HarmonyMethod(typeof(TypeByNameFix), nameof(Postfix)));
            Plugin.Log.LogInfo("TypeByNameFix: AccessTools.TypeByName is now cached");
        }

        // The equivalent of looking the name up in every loaded assembly.
        internal static Type Find(string name)
        {
            // Type.GetType is tried first; it finds types in the calling and core assemblies, or
            // by assembly-qualified name.
            Type t = Type.GetType(name, false);
            if (t != null) return t;

            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // An assembly that throws while being searched is skipped instead of ending the
                // lookup.
                try { t = asm.GetType(name, false); }
                catch { t = null; }
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>
        /// __state tells the postfix whether the result still has to be cached; null or empty names
        /// are never cached.
        /// </summary>
        private static bool Prefix(string name, ref Type __result, out bool __state)
        {
            __state = false;
            if (string.IsNullOrEmpty(name)) return true;

            lock (Lock)
            {
                // Only found types are cached, so a type whose assembly loads later is still found.
                if (Cache.TryGetValue(name, out Type cached))
                {
                    __result = cached;
                    return false;
                }
            }

            Type t = Find(name);
            // Found types are cached and names with a namespace are answered right away; other
            // names fall through to the original lookup, whose result the postfix caches if found.
            if (t != null || name.IndexOf('.') >= 0)
            {
                if (t != null) lock (Lock) Cache[name] = t;
                __result = t;
                return false;
            }

            // The original lookup runs and the postfix caches the type it finds.
            __state = true;
            return true;
        }

        private static void Postfix(string name, Type __result, bool __state)
        {
            if (!__state || string.IsNullOrEmpty(name) || __result == null) return;
            lock (Lock) Cache[name] = __result;
        }
    }
}
