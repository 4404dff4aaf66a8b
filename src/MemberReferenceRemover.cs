/*
 * Removes configured member references by recording text edits in the shared UpdateCollector,
 * without changing the syntax tree. Each member reference is resolved and checked against
 * Configuration.MemberReferencesToRemove. On a match, the arguments of the enclosing call are
 * first rewritten as var declarations. Then MemberReferenceRemoverVisitor walks the reference's
 * target to cut the member access. A matching rule can set RequireAnotherPass to ask for another
 * run.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using StringExtensions = APIUpdater.Framework.Util.StringExtensions;

namespace CSharpUpdater
{
  internal class MemberReferenceRemover : ReplacingAstVisitor
  {
    public MemberReferenceRemover (CSharpUpdateContext context)
        : base (context)
    {
    }

    public override void VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
    {
      base.VisitMemberReferenceExpression (memberReferenceExpression);
      ReplaceIfRequired (ResolveMethod (memberReferenceExpression), memberReferenceExpression);
    }

    private void ReplaceIfRequired (IMember member, MemberReferenceExpression mre)
    {
      if (member == null)
        return;

      var other = member.AsMemberReferenceSpec();
      // SingleOrDefault gives null when no rule matches and throws when two or more rules match
      // the same member.
      var matchingCandidate = Configuration.MemberReferencesToRemove.SingleOrDefault (candidate => candidate.Source.Matches (other));
      if (matchingCandidate == null)
        return;

      // Arguments are rewritten before the target is visited, and both steps add edits to the same
      // collector.
      ExpandArgumentsAsNeeded(member, mre);
      mre.Target.AcceptVisitor(new MemberReferenceRemoverVisitor(mre, UpdateCollector));
      RequireAnotherPass |= matchingCandidate.ForceUpdateRound;
    }

    private void ExpandArgumentsAsNeeded (IMember member, MemberReferenceExpression mre)
    {
      var invocationThatUsesTarget = mre.Parent as InvocationExpression;
      // Only a call with at least one argument, such as x.M(a, b), needs expansion; a plain access
      // or x.M() returns here.
      if (invocationThatUsesTarget == null || invocationThatUsesTarget.Arguments.Count == 0)
        return;

      WrapStatementsInBlockIfNeeded(mre);
      AddArgumentsTo(invocationThatUsesTarget.Arguments, member.Name);
    }

    private void WrapStatementsInBlockIfNeeded (MemberReferenceExpression mre)
    {
      // For x.M(a); inside braces the chain is invocation, expression statement, block. Otherwise
      // braces are inserted around the statement so the new declarations stay together under the
      // statement's owner.
      var parentStatementIsContainedInBlock = mre.Parent.Parent.Parent is BlockStatement;
      if (parentStatementIsContainedInBlock)
        return;
      var exprStatement = (ExpressionStatement) mre.Parent.Parent;
      UpdateCollector.Insert (exprStatement.StartLocation.AsSourcePosition (), "{");
      UpdateCollector.Insert (exprStatement.EndLocation.AsSourcePosition (), "}");
    }

    private void AddArgumentsTo (IEnumerable<Expression> arguments, string name)
    {
      foreach (var expression in arguments)
      {
        // The name is built from the member name plus the argument's line and column, so each
        // argument gets its own variable.
        var unique = UniqueNameProvider.Instance.MakeName(name, expression.StartLocation.Line, expression.StartLocation.Column);
        var charBeforeArg = expression.PrevSibling as CSharpTokenNode;
        if (charBeforeArg != null)
          if (charBeforeArg.Role == Roles.Comma || charBeforeArg.Role == Roles.RPar)
          {
            // When the token just before the argument is a comma or has the RPar role, it becomes
            // "; var name = ". In M(a, b), the comma before b ends the declaration for a and
            // starts the one for b.
            UpdateCollector.Replace (charBeforeArg.AsSourceRange (), "; var " + unique + " = ");
            continue;
          }
        // Otherwise, as for the first argument after "(", the declaration prefix is inserted in
        // front of the argument.
        UpdateCollector.Insert (expression.StartLocation.AsSourcePosition (), "var " + unique + " = ");
      }
      // Drops the node that follows the last argument, such as the closing parenthesis of M(a, b).
      UpdateCollector.Remove (arguments.Last ().NextSibling.AsSourceRange());
    }
  }
}
