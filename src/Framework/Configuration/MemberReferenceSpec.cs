/*
 * Describes a member so that a resolved reference can be tested against a rule with Matches.
 * ToString renders it back in the rules-file form. Apart from the settable GenericArguments, its
 * values are fixed by the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Names a field, property or method by its declaring type and name; a method also by the full
    /// names of its parameter types.
    /// </summary>
    public class MemberReferenceSpec
    {
        public enum ReferenceSubcomponent
        {
            MemberName
        }

        public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec returnType)
            : this(declaringType, memberName, returnType, false, new string[0])
        {
        }

        public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec returnType,
                                   bool isMethod, string[] parameterTypes)
        {
            DeclaringType = declaringType;
            MemberName = memberName;
            IsMethod = isMethod;
            ParameterTypes = parameterTypes;
        }

        public TypeReferenceSpec DeclaringType { get; private set; }

        public string MemberName { get; private set; }

        public bool IsMethod { get; private set; }

        public IEnumerable<string> ParameterTypes { get; private set; }

        public IList<string> GenericArguments { get; set; }

        /// <summary>
        /// Only the member-name part can be a wildcard here, and only when the name equals
        /// TypeReferenceSpec.Wildcard.
        /// </summary>
        public bool IsWildcard(ReferenceSubcomponent subcomponent)
        {
            return subcomponent == ReferenceSubcomponent.MemberName && MemberName == TypeReferenceSpec.Wildcard;
        }

        public bool Matches(MemberReferenceSpec other)
        {
            // All four conditions must hold: the declaring type matches, the names match through
            // PartMatches, both or neither are methods, and for methods the parameter lists are
            // equal in count and order. So a two-int Move rule doesn't match a one-int Move, and a
            // property rule never matches a method.
            return DeclaringType.Matches(other.DeclaringType)
                && TypeReferenceSpec.PartMatches(MemberName, other.MemberName)
                && IsMethod == other.IsMethod
                && (!IsMethod || SourceNames(ParameterTypes).SequenceEqual(SourceNames(other.ParameterTypes)));
        }

        /// <summary>
        /// Nested parameter types compare alike whether written "Outer/Inner" or "Outer.Inner".
        /// </summary>
        private static IEnumerable<string> SourceNames(IEnumerable<string> typeNames)
        {
            return typeNames.Select(typeName => typeName.ILToSourceCodeName());
        }

        public override string ToString()
        {
            // A non-method prints as DeclaringType + "::size". A method adds its parameters joined
            // by commas with no spaces, as in "::Move(System.Int32,System.Int32)"; a method with
            // no parameters adds "()".
            var parameters = IsMethod ? "(" + string.Join(",", ParameterTypes) + ")" : string.Empty;
            return DeclaringType + "::" + MemberName + parameters;
        }
    }
}
