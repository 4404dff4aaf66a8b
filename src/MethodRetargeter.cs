/*
 * Turns calls on configured methods into calls where the receiver and one argument trade places
 * and the method gets its new name. It only receives references that the base class could not
 * handle with a simple rename.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.CSharp;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	class MethodRetargeter: MemberReferenceReplacerBase<MethodRetargetConfig>
	{
		public MethodRetargeter (CSharpUpdateContext context) : base (context) { }
		protected override void ApplyReplacement (IMember resolved, AstNode nodeToReplace, MethodRetargetConfig replacement)
		{
			// The node is a member name token, so its grandparent must be the call; anything else
			// is logged and left unchanged.
			var invocation = nodeToReplace.Parent.Parent as InvocationExpression;
			if (invocation == null) {
				context.Listener.LogInvalidExpressionInMethodRetargeting (nodeToReplace.Parent.ToString (), nodeToReplace.SourceCodeInformation(Resolver.UnresolvedFile), replacement.ToString ());
				return;
			}
			var target = (MemberReferenceExpression)invocation.Target;
			var argumentToReplace = invocation.Arguments.ElementAt (replacement.ArgumentToReplace);
			// The two moves swap the receiver and the chosen argument: "obj.M(a, b)" with
			// ArgumentToReplace 1 and target N becomes "b.N(a, obj)".
			UpdateCollector.Move (target.Target.AsSourceRange (), argumentToReplace.StartLocation.AsSourcePosition());
			UpdateCollector.Move (argumentToReplace.AsSourceRange (), target.Target.StartLocation.AsSourcePosition());
			UpdateCollector.Replace (nodeToReplace.AsSourceRange (), replacement.Target.MemberName);
			RequireAnotherPass |= replacement.ForceUpdateRound;
		}

		protected override MethodRetargetConfig ConfigFor (MemberReferenceSpec tbf)
		{
			// SingleOrDefault throws if more than one retarget config matches the same member.
			return Configuration.MethodRetargets.SingleOrDefault (candidate => candidate.Source.Matches (tbf));
		}
	}
}
