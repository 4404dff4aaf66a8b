/*
 * Decides whether an expression reaches a member or type marked obsolete with an upgradable note,
 * walking from invocations and member accesses into their targets. The static entry point builds a
 * visitor around the shared context and runs it on the given node. Each visit checks its own
 * target before recursing, so a hit anywhere along the chain returns true. MethodReferenceResolver
 * skips logging a failed overload resolution when this returns true.
 */
using System;
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpUpdater
{
    internal class ResolutionFailureHelper : DepthFirstAstVisitor<bool>
    {
        private readonly CSharpUpdateContext context;

        private ResolutionFailureHelper(CSharpUpdateContext context)
        {
            this.context = context;
        }

        public static bool HasReferencesToObsoleteMembers(
            AstNode astNode,
            CSharpUpdateContext context)
        {
            return astNode.AcceptVisitor(new ResolutionFailureHelper(context));
        }

        public override bool VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            // Only the call's target is checked and walked; its arguments are not visited.
            return IsMemberMarkedAsObsolete(invocationExpression.Target) ||
                invocationExpression.Target.AcceptVisitor(this);
        }

        public override bool VisitMemberReferenceExpression(MemberReferenceExpression mre)
        {
            if (IsMemberMarkedAsObsolete(mre.Target))
                return true;
            // The member name token is resolved separately, so an obsolete member is found even
            // when its target is not obsolete.
            if (IsMemberMarkedAsObsolete(mre.MemberNameToken))
                return true;
            if (mre.Target.AcceptVisitor(this))
                return true;
            return false;
        }

        private bool IsMemberMarkedAsObsolete(AstNode expression)
        {
            var result = context.Resolver.Resolve(expression);
            // Nodes that fail to resolve or have an unknown type count as not obsolete.
            if (result.IsError || result.Type.Kind == TypeKind.Unknown)
                return false;

            var memberResolveResult = result as MemberResolveResult;
            // Members are judged by their own attributes, not by those of their type.
            if (memberResolveResult != null)
                return ContainsAttribute<ObsoleteAttribute>(memberResolveResult.Member.Attributes);

            var typeResolveResult = result as TypeResolveResult;
            if (typeResolveResult == null || typeResolveResult.Type.Kind == TypeKind.Unknown)
                return false;

            // A constructed generic type is checked through its definition; arrays and type
            // parameters have none and count as not obsolete.
            var entityDeclaration = typeResolveResult.Type.GetDefinition();
            return entityDeclaration != null && ContainsAttribute<ObsoleteAttribute>(entityDeclaration.Attributes);
        }

        private static bool ContainsAttribute<T>(System.Collections.Generic.IEnumerable<IAttribute> attributes)
        {
            var type = typeof(T);
            // Matches by full name and requires exactly two positional arguments, as in
            // ObsoleteAttribute's message-and-error constructor, with the first argument's text
            // containing "(UnityUpgradable)"; a message-only Obsolete never counts.
            return attributes.Any(attr =>
                attr.AttributeType.FullName == type.FullName
                && attr.PositionalArguments.Count == 2
                && attr.PositionalArguments[0].ToString().Contains("(UnityUpgradable)"));
        }
    }
}
