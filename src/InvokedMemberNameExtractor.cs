/*
 * Returns the member name that an invocation calls through a member reference, so for x.Foo(1) the
 * target x.Foo is visited and "Foo" comes back.
 */
using ICSharpCode.NRefactory.CSharp;

namespace CSharpUpdater
{
  internal class InvokedMemberNameExtractor : DepthFirstAstVisitor<string>
  {
    public InvokedMemberNameExtractor()
    {
    }

    public override string VisitInvocationExpression (InvocationExpression invocationExpression)
    {
      return invocationExpression.Target.AcceptVisitor (this);
    }

    public override string VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
    {
      return memberReferenceExpression.MemberName;
    }
  }
}
