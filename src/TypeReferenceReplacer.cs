/*
 * Replaces references to types listed in the configuration with their configured target names.
 * Each overridden visit first walks its children and then resolves the node itself, so simple
 * types, qualified member types, type parameter declarations, identifiers and member accesses are
 * all checked. A node that resolves to a non-parameter type matching a configured source has its
 * whole source range replaced by the target name, qualified only as needed. Such a replacement may
 * also request another update pass.
 */
using System.Linq;
using APIUpdater.Framework.Util;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
    internal class TypeReferenceReplacer : ReplacingAstVisitor
    {
        public TypeReferenceReplacer(CSharpUpdateContext context)
            : base(context)
        {
        }

        public override void VisitSimpleType(SimpleType simpleType)
        {
            base.VisitSimpleType(simpleType);
            ReplaceIfTypeReferencesMatches(simpleType);
        }

        public override void VisitTypeParameterDeclaration(TypeParameterDeclaration typeParameterDeclaration)
        {
            base.VisitTypeParameterDeclaration(typeParameterDeclaration);
            ReplaceIfTypeReferencesMatches(typeParameterDeclaration);
        }

        public override void VisitMemberType(MemberType memberType)
        {
            base.VisitMemberType(memberType);
            ReplaceIfTypeReferencesMatches(memberType);
        }

        public override void VisitIdentifierExpression(IdentifierExpression identifierExpression)
        {
            base.VisitIdentifierExpression(identifierExpression);
            ReplaceIfTypeReferencesMatches(identifierExpression);
        }

        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            base.VisitMemberReferenceExpression(memberReferenceExpression);
            ReplaceIfTypeReferencesMatches(memberReferenceExpression);
        }

        private void ReplaceIfTypeReferencesMatches(AstNode node)
        {
            var resolveResult = Resolver.Resolve(node) as ICSharpCode.NRefactory.Semantics.TypeResolveResult;
            // Type parameters are skipped, so a parameter named like a configured type is not
            // rewritten.
            if (resolveResult == null || resolveResult.Type.Kind == ICSharpCode.NRefactory.TypeSystem.TypeKind.TypeParameter)
                return;
            var other = resolveResult.Type.AsTypeReferenceSpec();
            // At most one configured replacement may match; SingleOrDefault throws if several do.
            var replacementType = Configuration.TypesToReplace.SingleOrDefault(candidate => candidate.Source.Matches(other));
            if (replacementType == null)
                return;
            // The target name is qualified only when its namespace is out of scope or clashes with
            // another in-scope type.
            var replacementTypeName = replacementType.Target.EntityName.QualifyAsRequired(
                    replacementType.Target.Namespace,
                    Usings,
                    context.Resolver);
            UpdateCollector.Replace(node.AsSourceRange(), replacementTypeName);
            RequireAnotherPass |= replacementType.ForceUpdateRound;
        }
    }
}
