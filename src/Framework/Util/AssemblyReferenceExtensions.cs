/*
 * Builds the set of Mono.Cecil assembly definitions for a list of reference paths. Each path is
 * made absolute and read. Collect then recurses into each dependency that exists as "<name>.dll"
 * in the same folder. Entries are keyed by simple assembly name, so every name appears once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace APIUpdater.Framework.Util
{
    public static class AssemblyReferenceExtensions
    {
        /// <summary>
        /// Reads each referenced assembly, and the assemblies it references that lie beside it, once
        /// per assembly name.
        /// </summary>
        public static IEnumerable<T> CollectAssemblyReferencesAndDependencies<T>(this IEnumerable<string> references)
        {
            var collected = new Dictionary<string, AssemblyDefinition>();
            foreach (var reference in references)
                Collect(Path.GetFullPath(reference), collected);
            // Cast<T> is lazy, so a T that AssemblyDefinition can't be cast to fails only when the
            // result is enumerated.
            return collected.Values.Cast<T>();
        }

        private static void Collect(string path, IDictionary<string, AssemblyDefinition> collected)
        {
            var assembly = AssemblyDefinition.ReadAssembly(path);
            // The name is checked after reading, so a second file with a name already collected is
            // read and then dropped; the first file wins.
            if (collected.ContainsKey(assembly.Name.Name))
                return;
            // The entry is added before the recursion, so cyclic references stop at the checks
            // above.
            collected.Add(assembly.Name.Name, assembly);

            foreach (var dependency in assembly.MainModule.AssemblyReferences)
            {
                // Dependencies are looked for only beside the referencing file, by name plus
                // ".dll"; those not found there are skipped without error.
                var dependencyPath = Path.Combine(Path.GetDirectoryName(path), dependency.Name + ".dll");
                if (!collected.ContainsKey(dependency.Name) && File.Exists(dependencyPath))
                    Collect(dependencyPath, collected);
            }
        }
    }
}
