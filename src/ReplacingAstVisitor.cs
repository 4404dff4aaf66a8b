/*
 * Base depth-first visitor for updaters that rewrite C# source through a shared update context. It
 * resolves AST nodes into members, logging unresolved ones, and gathers the names from using and
 * namespace declarations into Usings as the walk passes them. Subclasses read the resolver,
 * collector and configuration from the context, and set RequireAnotherPass to ask for another run.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using InvocationExpression = ICSharpCode.NRefactory.CSharp.InvocationExpression;

namespace CSharpUpdater
{
    public class ReplacingAstVisitor : DepthFirstAstVisitor
    {
        protected readonly CSharpUpdateContext context;

        public ReplacingAstVisitor(CSharpUpdateContext context)
        {
            this.context = context;
        }

        public bool RequireAnotherPass { get; set; }

        protected ISet<string> Usings = new HashSet<string>();

        protected bool IsMemberReferenceTo(AstNode astNode, string expectedMember)
        {
            var foundMember = ResolveMember(astNode);
            if (foundMember == null) return false;

            // Compares full names, for example "Namespace.Type.Method"; a null from resolution
            // gives false.
            return foundMember.FullName == expectedMember;
        }

        protected IMember ResolveMember(AstNode memberNode)
        {
            var candidateInvocationNode = memberNode.Parent as InvocationExpression;
            // When the node is the target of a call, the whole invocation is resolved so that a
            // single chosen method is obtained instead of a method group.
            if (IsTargetOfInvocation(candidateInvocationNode, memberNode))
                memberNode = candidateInvocationNode;

            var rr = Resolver.Resolve(memberNode);
            var mrr = rr as MemberResolveResult;
            if (mrr != null) return mrr.Member;

            ReportIfResolutionFailed(rr, memberNode, context);

            return null;
        }

        private static bool IsTargetOfInvocation(InvocationExpression candidateInvocationNode, AstNode astNode)
        {
            return candidateInvocationNode != null && candidateInvocationNode.Target == astNode;
        }

        protected IMember ResolveMethod(Expression expression)
        {
            // Falls back to MethodReferenceResolver when direct resolution gives no member.
            return ResolveMember(expression) ?? MethodReferenceResolver.Resolve(expression, context);
        }

        private static void ReportIfResolutionFailed(ResolveResult resolveResult, AstNode astNode, CSharpUpdateContext context)
        {
            var upse = resolveResult as UnknownMemberResolveResult;
            if (upse == null) return;

            // Only unknown-member results are reported, and not when the node references obsolete
            // members.
            if (!ResolutionFailureHelper.HasReferencesToObsoleteMembers(astNode, context))
            {
                context.Listener.Log(LogLevel.Warning, "Failed to resolve '{0}' expression : {1}. This may cause expected updates to not be applied.", astNode, astNode.SourceCodeInformation(context.Resolver.UnresolvedFile));
            }
        }

        public override void VisitUsingDeclaration(UsingDeclaration usingDeclaration)
        {
            Usings.Add(usingDeclaration.Namespace);
            base.VisitUsingDeclaration(usingDeclaration);
        }

        public override void VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration)
        {
            // The enclosing namespace is treated like a using, since its types are reachable
            // without qualification.
            Usings.Add(namespaceDeclaration.Name);
            base.VisitNamespaceDeclaration(namespaceDeclaration);
        }

        protected CSharpAstResolver Resolver { get { return context.Resolver; } }
        protected IUpdateCollector<object> UpdateCollector { get { return context.Collector; } }
        protected IConfigurationProvider Configuration { get { return context.Configuration; } }
    }
}
