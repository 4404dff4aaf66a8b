/*
 * Finds references that resolve to a member matching a PropertiesToFixCasing rule and upper-cases
 * the first character of the name token. It works like the GetComponent replacer, but only the
 * identifier is rewritten, so "go." and any other target stay as they are. ForceUpdateRound is
 * ORed into RequireAnotherPass the same way.
 */
using System.Linq;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
    /// <summary>
    /// Upper-cases the first letter of references to the configured properties, e.g. "go.name"
    /// becomes "go.Name".
    /// </summary>
    internal class PropertyUpperCaser : ReplacingAstVisitor
    {
        public PropertyUpperCaser(CSharpUpdateContext context)
            : base(context)
        {
        }

        public override void VisitIdentifierExpression(IdentifierExpression identifierExpression)
        {
            base.VisitIdentifierExpression(identifierExpression);
            // Only the identifier token is replaced, not the whole expression, so a bare "name"
            // becomes "Name" in place.
            ReplaceIfRequired(identifierExpression, identifierExpression.IdentifierToken);
        }

        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            base.VisitMemberReferenceExpression(memberReferenceExpression);
            ReplaceIfRequired(memberReferenceExpression, memberReferenceExpression.MemberNameToken);
        }

        private void ReplaceIfRequired(AstNode reference, Identifier name)
        {
            var member = ResolveMember(reference);
            if (member == null)
                return;
            var other = member.AsMemberReferenceSpec();
            // At most one casing rule may match a member, because SingleOrDefault throws when two
            // do.
            var casingFix = Configuration.PropertiesToFixCasing.SingleOrDefault(candidate => candidate.Source.Matches(other));
            if (casingFix == null)
                return;
            // ToUpperInvariant makes the result independent of the current culture; a name that
            // already starts upper-case is replaced by the same text.
            UpdateCollector.Replace(name.AsSourceRange(), char.ToUpperInvariant(name.Name[0]) + name.Name.Substring(1));
            RequireAnotherPass |= casingFix.ForceUpdateRound;
        }
    }
}
