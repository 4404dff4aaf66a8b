/*
 * Visits the target of a member reference that is being removed and records the edits that cut the
 * member access out of the enclosing call. A plain identifier target is removed together with the
 * reference, up to the end location computed for the call. For a constructor call or another call,
 * only the member name part is cut. The remaining target expression is then kept as a var
 * declaration named after the member. Where that end location lies depends on whether the call has
 * arguments.
 */
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using APIUpdater.Framework.Data;
using APIUpdater.Framework.Configuration;
using System.Linq;
using System;

namespace CSharpUpdater
{
  internal class MemberReferenceRemoverVisitor : DepthFirstAstVisitor
  {
    private readonly MemberReferenceExpression toBeRemoved;
    private readonly IUpdateCollector<object> updateCollector;

    public MemberReferenceRemoverVisitor (MemberReferenceExpression toBeRemoved, IUpdateCollector<object> updateCollector)
    {
      this.toBeRemoved = toBeRemoved;
      this.updateCollector = updateCollector;
    }

    public override void VisitIdentifierExpression (IdentifierExpression identifierExpression)
    {
      var endLocation = InvocationExpressionEndLocationFor(toBeRemoved.Parent);
      updateCollector.Remove(new SourceRange(toBeRemoved.StartLocation.AsSourcePosition(), endLocation.AsSourcePosition()));
    }

    public override void VisitObjectCreateExpression (ObjectCreateExpression objectCreateExpression)
    {
      RemoveAndAssignTargetExpression(objectCreateExpression);
    }

    public override void VisitInvocationExpression (InvocationExpression invocationExpression)
    {
      RemoveAndAssignTargetExpression(invocationExpression);
    }

    private void RemoveAndAssignTargetExpression (AstNode rhs)
    {
      bool parametersArePresent;

      // The span starts one column before the member name, taking the dot in target.M().
      var leftStart = toBeRemoved.MemberNameToken.StartLocation;
      var leftEnd = InvocationExpressionEndLocationFor(toBeRemoved.Parent, out parametersArePresent);

      // With arguments the span is replaced by "; " so the target declaration ends before the
      // argument declarations begin.
      var line = parametersArePresent ? "; " : string.Empty;
      updateCollector.Replace(new SourceRange(leftStart.Line, leftStart.Column -1, leftEnd.Line, leftEnd.Column), line);

      // The same name scheme as for arguments, keyed on the reference's own position, keeps the
      // variable distinct.
      var unique = UniqueNameProvider.Instance.MakeName (toBeRemoved.MemberName, toBeRemoved.StartLocation.Line, toBeRemoved.StartLocation.Column);
      updateCollector.Insert (rhs.StartLocation.AsSourcePosition (), "var " + unique + " = ");
    }

    private TextLocation InvocationExpressionEndLocationFor (AstNode node)
    {
      bool parentInvocationHasParams;
      return InvocationExpressionEndLocationFor(node, out parentInvocationHasParams);
    }

    private TextLocation InvocationExpressionEndLocationFor (AstNode node, out bool parentInvocationHasParams)
    {
      // The node passed in is always cast to an invocation, so the reference must be the target of
      // a call.
      var invocationExpression = (InvocationExpression) node;
      // With arguments the span stops where the node after the reference starts, leaving the
      // argument list to the argument rewriting.
      if (invocationExpression.Arguments.Any())
      {
        parentInvocationHasParams = true;
        return toBeRemoved.NextSibling.StartLocation;
      }

      parentInvocationHasParams = false;
      // Without arguments the end is the start of the second node after the reference, moving
      // further past any whitespace nodes.
      var lastNode = toBeRemoved.NextSibling.NextSibling;
      while (lastNode.NodeType == NodeType.Whitespace)
      {
        lastNode = lastNode.NextSibling;
      }

      return lastNode.StartLocation;
    }
  }
}
