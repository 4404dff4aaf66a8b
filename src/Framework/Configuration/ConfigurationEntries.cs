using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    // One class for each section of IConfigurationProvider. ForceUpdateRound asks for another pass
    // over the updated scripts once the entry was applied.

    public class NamespaceChangeConfig
    {
        public TypeReferenceSpec Source { get; set; }

        /// <summary>
        /// The namespace the type now lives in.
        /// </summary>
        public string Target { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class TypeReplacementConfig
    {
        public TypeReferenceSpec Source { get; set; }

        public TypeReferenceSpec Target { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class MemberReferenceReplacementConfig
    {
        public MemberReferenceSpec Source { get; set; }

        public MemberReferenceSpec Target { get; set; }

        public bool ForceUpdateRound { get; set; }

        /// <summary>
        /// True when the target keeps the source's declaring type, so renaming the member is enough.
        /// </summary>
        public bool IsSimpleNameReplacement()
        {
            return Source.DeclaringType.Matches(Target.DeclaringType);
        }

        public override string ToString()
        {
            return Source + " -> " + Target;
        }
    }

    public class MethodRetargetConfig : MemberReferenceReplacementConfig
    {
        /// <summary>
        /// Index of the argument that becomes the target of the call, the old target taking its
        /// place.
        /// </summary>
        public int ArgumentToReplace { get; set; }
    }

    public class MemberReferenceRemovalConfig
    {
        public MemberReferenceSpec Source { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class MethodSignatureChangeConfig
    {
        public MemberReferenceSpec Source { get; set; }

        /// <summary>
        /// Indexes of the arguments to remove.
        /// </summary>
        public IEnumerable<int> Removals { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class StringBasedMethodReplacerConfig
    {
        public MemberReferenceSpec Source { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class PropertyReplacementConfig
    {
        public MemberReferenceSpec Source { get; set; }

        /// <summary>
        /// The component type that GetComponent is called with instead.
        /// </summary>
        public TypeReferenceSpec Target { get; set; }

        public bool ForceUpdateRound { get; set; }
    }

    public class PropertyCasingFixConfig
    {
        public MemberReferenceSpec Source { get; set; }

        public bool ForceUpdateRound { get; set; }
    }
}
