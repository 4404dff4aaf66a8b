/*
 * Resolves every bare identifier and member access to the member it names, and if that member
 * matches a PropertiesToReplace rule, records a text edit that swaps the property name for a
 * generic GetComponent call. The edits go to the shared UpdateCollector. The matching rule's
 * ForceUpdateRound flag is ORed into RequireAnotherPass, so the updater runs another round over
 * the edited text.
 */
using System.Linq;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
    /// <summary>
    /// Turns a reference to a deprecated component property into a GetComponent call of the
    /// configured component type, e.g. "rigidbody" into "GetComponent&lt;Rigidbody&gt;()".
    /// </summary>
    internal class DepricatedComponentPropertyGetterReplacer : ReplacingAstVisitor
    {
        public DepricatedComponentPropertyGetterReplacer(CSharpUpdateContext context)
            : base(context)
        {
        }

        public override void VisitIdentifierExpression(IdentifierExpression identifierExpression)
        {
            // The base call visits child nodes before this one.
            base.VisitIdentifierExpression(identifierExpression);
            // A bare identifier is the whole name, so the expression itself is replaced:
            // "rigidbody.mass = 1" becomes "GetComponent<Rigidbody>().mass = 1".
            ReplaceIfRequired(identifierExpression, identifierExpression);
        }

        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            base.VisitMemberReferenceExpression(memberReferenceExpression);
            // Only the member name is replaced, so "other.rigidbody" keeps its target.
            ReplaceIfRequired(memberReferenceExpression, memberReferenceExpression.MemberNameToken);
        }

        private void ReplaceIfRequired(AstNode reference, AstNode nodeToReplace)
        {
            // References that don't resolve to a member are left as written.
            var member = ResolveMember(reference);
            if (member == null)
                return;
            var other = member.AsMemberReferenceSpec();
            // SingleOrDefault throws InvalidOperationException when two rules match the same
            // member, so rules in this section must not overlap.
            var replacement = Configuration.PropertiesToReplace.SingleOrDefault(candidate => candidate.Source.Matches(other));
            if (replacement == null)
                return;
            var componentType = replacement.Target.EntityName.QualifyAsRequired(replacement.Target.Namespace, Usings, Resolver);
            UpdateCollector.Replace(nodeToReplace.AsSourceRange(), "GetComponent<" + componentType + ">()");
            // The |= keeps a round that an earlier match requested; a rule without
            // ForceUpdateRound never clears it.
            RequireAnotherPass |= replacement.ForceUpdateRound;
        }
    }
}
