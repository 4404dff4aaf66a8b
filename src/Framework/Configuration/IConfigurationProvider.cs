/*
 * Exposes the update rules as nine separate sequences, one for each kind of change. Every entry
 * carries its own ForceUpdateRound flag, and each visitor reads only the section it handles.
 */
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// The rules of an update, one section for each kind of change.
    /// </summary>
    public interface IConfigurationProvider
    {
        IEnumerable<NamespaceChangeConfig> MoveToNamespace { get; }

        IEnumerable<TypeReplacementConfig> TypesToReplace { get; }

        IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; }

        IEnumerable<MethodRetargetConfig> MethodRetargets { get; }

        IEnumerable<MemberReferenceRemovalConfig> MemberReferencesToRemove { get; }

        IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges { get; }

        IEnumerable<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; }

        /// <summary>
        /// Each entry pairs a member Source with a component type Target, and at most one entry may
        /// match a given member because its reader uses SingleOrDefault.
        /// </summary>
        IEnumerable<PropertyReplacementConfig> PropertiesToReplace { get; }

        IEnumerable<PropertyCasingFixConfig> PropertiesToFixCasing { get; }
    }
}
