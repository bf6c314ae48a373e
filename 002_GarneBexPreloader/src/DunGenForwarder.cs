/*
 * A BepInEx preloader patcher that adds a type-forwarder entry to Assembly-CSharp for each public
 * top-level DunGen type it does not define itself, so that lookups of those types in
 * Assembly-CSharp resolve to DunGen.dll.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Mono.Cecil;
namespace GarneBex.Preloader
{
    public static class DunGenForwarder
    {
        /// <summary>
        /// BepInEx hands Patch only the assemblies named here.
        /// </summary>
        public static IEnumerable<string> TargetDLLs { get; } = new string[] { "Assembly-CSharp.dll" };

        public static void Patch(AssemblyDefinition assembly)
        {
            ModuleDefinition module = assembly.MainModule;
            AssemblyNameReference dungenRef = module.AssemblyReferences.FirstOrDefault(r => r.Name == "DunGen");
            string dungenPath = Path.Combine(Paths.ManagedPath, "DunGen.dll");
            // Forwarders must point at an existing DunGen reference, so without that reference or
            // the file, Assembly-CSharp is left unchanged.
            if(dungenRef == null || !File.Exists(dungenPath))
            {
                Log.LogWarning("DunGen.dll not found or not referenced. Nothing to forward.");
                return;
            }
            int forwarded = 0;
            // DunGen.dll is opened only to list its types; the forwarders name it through
            // dungenRef.
            using (AssemblyDefinition dungen = AssemblyDefinition.ReadAssembly(dungenPath))
            {
                foreach (TypeDefinition type in dungen.MainModule.Types)
                {
                    if(!type.IsPublic)
                        continue;
                    // This one type is never forwarded, even when Assembly-CSharp lacks it.
                    if(type.FullName == KeepUnforwarded)
                        continue;
                    // A forwarder beside a same-named local definition would clash, so locally
                    // defined types are skipped.
                    if(module.GetType(type.FullName) != null)
                        continue;
                    module.ExportedTypes.Add(new ExportedType(
                        type.Namespace, type.Name, module, dungenRef)
                    { IsForwarder = true });
                    forwarded++;
                }
            }
            Log.LogInfo($"Forwarding {forwarded} DunGen types from Assembly-CSharp to DunGen.dll");
        }
        private const string KeepUnforwarded = "DunGen.TileConnectionRule";
        private static readonly ManualLogSource Log = Logger.CreateLogSource("GarneBex.Preloader");
    }
}
