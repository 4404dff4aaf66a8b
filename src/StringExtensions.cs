/*
 * Chooses how to spell a type name in generated source: bare when its namespace is in scope and
 * unambiguous, qualified otherwise. For example, Rigidbody in UnityEngine, with UnityEngine among
 * the usings, stays Rigidbody unless another in-scope or global type is also named Rigidbody.
 */
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    public static class StringExtensions
    {
        public static string QualifyAsRequired(
            this string unqualifiedTypeName,
            string @namespace,
            ISet<string> namespacesInScope,
            CSharpAstResolver resolver)
        {
            // A type in the global namespace is never qualified.
            if (string.IsNullOrWhiteSpace(@namespace))
                return unqualifiedTypeName;
            if (!namespacesInScope.Contains(@namespace))
                return @namespace + "." + unqualifiedTypeName;
            // We need to also qualify types with namespaces which are in scope but
            // which produce ambiguities.
            if (HasNameClashWith(resolver, namespacesInScope, @namespace, unqualifiedTypeName))
                return @namespace + "." + unqualifiedTypeName;
            return unqualifiedTypeName;
        }

        private static bool HasNameClashWith(
            CSharpAstResolver resolver,
            ISet<string> namespacesInScope,
            string candidateNamespace,
            string unqualifiedTypeName)
        {
            return resolver
                .Compilation
                .GetAllTypeDefinitions()
                .Any(t => NameClashChecker(t, candidateNamespace, unqualifiedTypeName, namespacesInScope));
        }

        private static bool NameClashChecker(
            ITypeDefinition t,
            string candidateNamespace,
            string unqualifiedTypeName,
            ISet<string> namespacesInScope)
        {
            // A clash is a same-named type from a different namespace that is itself in scope or
            // global; every type definition in the compilation is scanned.
            return t.Name == unqualifiedTypeName
                && t.Namespace != candidateNamespace
                && (namespacesInScope.Contains(t.Namespace) || string.IsNullOrWhiteSpace(t.Namespace));
        }
    }
}
