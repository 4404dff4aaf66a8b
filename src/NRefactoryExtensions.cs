/*
 * Extension helpers that turn NRefactory types and members into the updater's TypeReferenceSpec
 * and MemberReferenceSpec descriptions, so resolved code can be compared against configured specs.
 * AsMemberReferenceSpec and IsSameOrSubTypeOf both build on AsTypeReferenceSpec. Method members
 * also carry parameter type names and type parameter names. Two small AST helpers format a node's
 * file and start position and step past token siblings.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;
using ICSharpCode.NRefactory.CSharp;
using NodeType = ICSharpCode.NRefactory.CSharp.NodeType;

namespace CSharpUpdater
{
    internal static class NRefactoryExtensions
    {
        public static string SourceCodeInformation(this AstNode self, IUnresolvedFile file)
        {
            // Produces text such as "Foo.cs (12,5)", using the node's start line and column.
            return string.Format("{0} ({1},{2})", 
                file.FileName, 
                  self.StartLocation.Line, 
                  self.StartLocation.Column);
        }

        public static bool IsSameOrSubTypeOf(this IType type, TypeReferenceSpec candidateBaseType)
        {
            // The type itself is checked first; only if it does not match are all its base type
            // definitions compared.
            if (candidateBaseType.Matches(type.AsTypeReferenceSpec()))
                return true;

            return type.GetAllBaseTypeDefinitions().Any(bt => bt.AsTypeReferenceSpec().Matches(candidateBaseType));
        }

        public static MemberReferenceSpec AsMemberReferenceSpec(this IMember self)
        {
            // A specialized method is described through its underlying definition; the cast throws
            // if that definition is not a DefaultResolvedMethod.
            var interfaceMethod = self as SpecializedMethod;
            if (interfaceMethod != null)
                return MemberReferenceSpecForMethod((DefaultResolvedMethod) interfaceMethod.MemberDefinition);

            var method = self as DefaultResolvedMethod;
            if (method != null)
                return MemberReferenceSpecForMethod(method);

            // Members that are not methods get only declaring type, name and return type.
            return new MemberReferenceSpec(self.DeclaringType.AsTypeReferenceSpec(), self.Name, self.ReturnType.AsTypeReferenceSpec());
        }

        public static TypeReferenceSpec AsTypeReferenceSpec(this IType self)
        {
            var arrayType = self as ArrayType;
            if (arrayType != null)
            {
                // Only one array level is removed, so int[] is described by the spec for int.
                self = arrayType.ElementType;
            }

            var type = self;
            TypeReferenceSpec spec = new TypeReferenceSpec(null, type.Namespace, type.Name) { GenericArguments = GenericArgumentsFor(type) };
            var current = spec;
            // Walks outward through enclosing types, linking each spec to its declaring spec: for
            // Outer.Inner the result is the spec for Inner, whose DeclaringType is the spec for
            // Outer. The innermost spec is returned.
            while (type.DeclaringType != null)
            {
                type = type.DeclaringType;
                var declaringSpec = new TypeReferenceSpec(null, type.Namespace, type.Name) { GenericArguments = GenericArgumentsFor(type) };
                current.DeclaringType = declaringSpec;
                current = declaringSpec;
            }
            return spec;
        }

        /// <summary>
        /// Skips the sequence of token siblings following this node, returning the node that precedes the first
        /// non-token sibling.
        /// 
        /// If there's no other sibling but token nodes, returns last sibling.
        /// </summary>
        public static AstNode NextNonTokenSibling(this AstNode self)
        {
            var start = self.NextSibling;

            //hold on to the last non-null node in the sibling chain; 
            var candidate = start;
            // For siblings self, T1, T2, B where T1 and T2 are tokens, the loop stops at B and
            // B.PrevSibling, which is T2, is returned; if self has no next sibling, null is
            // returned.
            for (; start != null && start.NodeType == NodeType.Token; start = start.NextSibling)
            {
                candidate = start;
            }
            return start == null ? candidate : start.PrevSibling;
        }

        private static IList<string> GenericArgumentsFor(IType type)
        {
            var pt = type as ParameterizedType;
            if (pt == null)
                return null;

            return pt.TypeArguments.Select(ta => ta.ReflectionName.NormalizedAsILInnerClassName()).ToList();
        }

        private static MemberReferenceSpec MemberReferenceSpecForMethod(IMethod m)
        {
            var node = new MemberReferenceSpec(m.DeclaringType.AsTypeReferenceSpec(), m.Name, m.ReturnType.AsTypeReferenceSpec(), true,
                m.Parameters.Select(up => up.Type.FullName).ToArray());
            // Generic arguments here are the method's type parameter names, while parameters are
            // listed by their full type names.
            node.GenericArguments = m.TypeParameters.Select(tp => tp.Name).ToList();
            return node;
        }
    }
}
