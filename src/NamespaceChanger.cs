/*
 * Rewrites references to types that configuration moves to another namespace, then deletes using
 * declarations made unnecessary by the move. During the depth-first walk, every using declaration
 * is recorded by namespace, and a namespace is dropped from that record as soon as any visited
 * type node resolves into it. Simple type names get the target namespace inserted in front,
 * qualified names are replaced whole, and the source namespace of each move is remembered. After
 * the whole tree is walked, using declarations whose namespace was moved from and never seen in
 * use are removed.
 */
using APIUpdater.Framework.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
    /// <summary>
    /// Moves type references to their configured target namespaces and removes using declarations that are no longer needed.
    /// </summary>
    internal class NamespaceChanger : ReplacingAstVisitor
    {
        /// <summary>
        /// Maps a namespace to all using declarations naming it; an entry leaves the map once a
        /// reference resolving into that namespace is seen.
        /// </summary>
        private IDictionary<string, IList<UsingDeclaration>> unusedNamespace = new
            Dictionary<string, IList<UsingDeclaration>>();

        private IList<string> movedFromNamespaces = new List<string>();

        public NamespaceChanger(CSharpUpdateContext updateContext) : base(updateContext)
        {
        }

        public override void VisitUsingDeclaration(UsingDeclaration usingDeclaration)
        {
            IList<UsingDeclaration> entries;
            // Repeated usings of the same namespace are kept together so all of them can be
            // removed.
            if (!unusedNamespace.TryGetValue(usingDeclaration.Namespace, out entries))
            {
                entries = new List<UsingDeclaration>();
                unusedNamespace.Add(usingDeclaration.Namespace, entries);
            }
            entries.Add(usingDeclaration);
            base.VisitUsingDeclaration(usingDeclaration);
        }


        public override void VisitSyntaxTree(SyntaxTree syntaxTree)
        {
            // The base walk runs first so that usage collection and moves are complete before any
            // using is removed.
            base.VisitSyntaxTree(syntaxTree);

            var usings = unusedNamespace.Where(nsPair => movedFromNamespaces.Contains(nsPair.Key))
                .SelectMany(pair => pair.Value);

            foreach (UsingDeclaration unused in usings)
            {
                UpdateCollector.Remove(unused.AsSourceRange());
            }
        }

        public override void VisitSimpleType(SimpleType simpleType)
        {
            MoveToNamespaceIfNeeded(simpleType, simpleType.Identifier, true);
            base.VisitSimpleType(simpleType);
        }

        public override void VisitMemberType(MemberType memberType)
        {
            MoveToNamespaceIfNeeded(memberType, memberType.Target + "." + memberType.MemberName, false);
            base.VisitMemberType(memberType);
        }

        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            // Only the target expression is checked here, in its text form; the member name itself
            // is not.
            MoveToNamespaceIfNeeded(memberReferenceExpression.Target, memberReferenceExpression.Target + "", false);
            base.VisitMemberReferenceExpression(memberReferenceExpression);
        }

        private void CollectNamespaceUsage(AstNode type)
        {
            var r = context.Resolver.Resolve(type);
            if (r.IsError) return;

            CollectNamespaceUsage(r.Type);
        }

         private void CollectNamespaceUsage(ICSharpCode.NRefactory.TypeSystem.IType type)
        {
            if (unusedNamespace.ContainsKey(type.Namespace))
                unusedNamespace.Remove(type.Namespace);
        }

        private void MoveToNamespaceIfNeeded(AstNode typeNode, string typeName, bool isSimpleTypeName)
        {
            CollectNamespaceUsage(typeNode);

            // Config is null when no configured move matches typeName, and then nothing is
            // changed.
            var nsc = new NamespaceChangeMixin(typeName, context.Configuration.MoveToNamespace.ToList());
            if (nsc.Config == null)
                return;

            // A move goes ahead only when the reference does not resolve; a reference that
            // resolves, whether already in the target namespace or not, is left untouched.
            if (ResolveAndReportPossibleNameClash(typeNode, nsc.Config.Target))
                return;

            if (isSimpleTypeName)
                UpdateCollector.Insert(typeNode.AsSourceRange().Start, nsc.Config.Target + ".");
            else
                UpdateCollector.Replace(typeNode.AsSourceRange(), nsc.Replacement);

            movedFromNamespaces.Add(nsc.Config.Source.Namespace);

            RequireAnotherPass |= nsc.Config.ForceUpdateRound;
            context.State |= APIUpdaterState.SourceChanged;
        }

        private bool ResolveAndReportPossibleNameClash(AstNode toBeResolved, string targetNamespace)
        {
            var r = Resolver.Resolve(toBeResolved);
            // Unresolved references, including arrays of unknown element type, count as no clash.
            if (r.IsError) return false;

            var type = r.Type;
            var arrayType = r.Type as ICSharpCode.NRefactory.TypeSystem.ArrayType;
            if (arrayType != null) {
                if (arrayType.ElementType.Kind == ICSharpCode.NRefactory.TypeSystem.TypeKind.Unknown) return false;
                type = arrayType.ElementType;
            }
            
            // Already in the target namespace: skipped without a warning.
            if (type.Namespace == targetNamespace) return true;

            var fullName = !string.IsNullOrEmpty(type.Namespace) ? type.Namespace + "." + type.Name : type.Name;
            context.Listener.Log(LogLevel.Warning, "Skipping update because type '{0}' (configured to be moved to '{1}.{0}') clashes with '{2}' in '{3}' ({4}, {5}).", type.Name, targetNamespace, fullName, context.Resolver.UnresolvedFile.FileName, toBeResolved.StartLocation.Line, toBeResolved.StartLocation.Column);

            return true;
        }
    }
}
