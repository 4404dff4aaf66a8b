using System.Collections.Generic;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Names a type by its namespace, its name and the chain of its declaring types.
    /// </summary>
    public class TypeReferenceSpec
    {
        public const string Wildcard = "*";

        public TypeReferenceSpec(TypeReferenceSpec declaringType, string @namespace, string name)
        {
            DeclaringType = declaringType;
            Namespace = @namespace;
            Name = name;
        }

        public TypeReferenceSpec DeclaringType { get; set; }

        public string Namespace { get; private set; }

        public string Name { get; private set; }

        public IList<string> GenericArguments { get; set; }

        /// <summary>
        /// The name as written in C# within its namespace, e.g. "Outer.Inner".
        /// </summary>
        public string EntityName
        {
            get { return TypeQualifiedName.ILToSourceCodeName(); }
        }

        /// <summary>
        /// The name with its declaring types in IL form, e.g. "Outer/Inner".
        /// </summary>
        public string TypeQualifiedName
        {
            get { return DeclaringType == null ? Name : DeclaringType.TypeQualifiedName + "/" + Name; }
        }

        public string FullyQualifiedName
        {
            get { return string.IsNullOrEmpty(Namespace) ? TypeQualifiedName : Namespace + "." + TypeQualifiedName; }
        }

        /// <summary>
        /// Namespace, name and declaring types must agree; a "*" on either side matches any one of
        /// them.
        /// </summary>
        public bool Matches(TypeReferenceSpec other)
        {
            if (!PartMatches(Namespace, other.Namespace) || !PartMatches(Name, other.Name))
                return false;
            if (DeclaringType == null || other.DeclaringType == null)
                return DeclaringType == other.DeclaringType;
            return DeclaringType.Matches(other.DeclaringType);
        }

        internal static bool PartMatches(string part, string otherPart)
        {
            return part == Wildcard || otherPart == Wildcard || part == otherPart;
        }

        public override string ToString()
        {
            return FullyQualifiedName;
        }
    }
}
