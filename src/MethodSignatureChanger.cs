/*
 * Removes the configured argument positions from calls to methods whose signature has changed.
 * Side-effect-free arguments are deleted in place, and any other argument is hoisted into a "var"
 * declaration before the enclosing statement so its evaluation is kept. Unbraced statements are
 * first wrapped in braces so that the hoisted declaration stays in the same branch.
 * ProcessInvocation stores the current call and a start index in two properties, and the removal
 * helpers read them, so those helpers depend on it having run first for the same call. References
 * to such methods that are not called are only logged.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using System.Linq;
using APIUpdater.Framework.Util;


namespace CSharpUpdater
{
	class MethodSignatureChanger: ReplacingAstVisitor
	{
        /// <summary>
        /// Read by HasNoSeparatorLeftToRemove; it is recomputed for each processed call.
        /// </summary>
        public int RemovingAllArgsStartingAt { get; private set; }
        public InvocationExpression Inv { get; set; }
		
		public MethodSignatureChanger (CSharpUpdateContext context) : base (context) { }
		
		public override void VisitInvocationExpression (InvocationExpression invocationExpression)
		{
			// Visiting children first means calls nested in the arguments are processed before the
			// outer call.
			base.VisitInvocationExpression(invocationExpression);
			IMember resolvedMethod;
			var signatureChange = ConfiguredUpdateFor(invocationExpression.Target, out resolvedMethod);
			if(signatureChange == null)
				return;
			ProcessInvocation(invocationExpression, resolvedMethod.Name, signatureChange.Removals);
			RequireAnotherPass |= signatureChange.ForceUpdateRound;
		}

		public override void VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
		{
			base.VisitMemberReferenceExpression(memberReferenceExpression);
			// Called methods are handled by VisitInvocationExpression; what reaches the log below
			// is a method reference used without a call, such as a delegate.
			if (memberReferenceExpression.Parent is InvocationExpression)
				return;
			IMember resolvedMethod;
			var signatureChange = ConfiguredUpdateFor(memberReferenceExpression, out resolvedMethod);
			if(signatureChange == null)
				return;
			context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Warning, "{0} ({1}, {2}): delegates to method '{3}' cannot be automatically updated (signature change). Please, fix this manually.", Resolver.UnresolvedFile.FileName, memberReferenceExpression.StartLocation.Line, memberReferenceExpression.StartLocation.Column, resolvedMethod);
		}

		private MethodSignatureChangeConfig ConfiguredUpdateFor (Expression expression, out IMember resolvedMethod)
		{
			resolvedMethod = MethodReferenceResolver.Resolve(expression, context);
			if (resolvedMethod == null)
				return null;
			var candidate = resolvedMethod.AsMemberReferenceSpec ();
			// SingleOrDefault throws if several signature-change configs match the method.
			return Configuration.MethodSignatureChanges.SingleOrDefault (signatureChange => signatureChange.Source.Matches (candidate));
		}

		private void ProcessInvocation (InvocationExpression invocation, string methodName, IEnumerable<int> removals)
		{
			// Computed by a helper from the argument count and the removal indices.
			RemovingAllArgsStartingAt = Utils.StartIndexForSequentialArgumentsRemoval(invocation.Arguments.Count, removals);
            Inv = invocation;
            WrapStatementsInBlockIfNeeded(invocation.Target);
			// The nearest enclosing statement that can hold temporaries, so a call inside a lambda keeps its
			// temporaries inside the lambda's body; a lambda with an expression body has none.
			var stat = (Statement) invocation.Ancestors.TakeWhile(node => !(node is LambdaExpression)).FirstOrDefault(IsStatementForTemporaries);
			// Without a statement to hoist into, the call is left entirely unchanged, unless every
			// removed argument is free of side effects.
			if (stat == null && !removals.All(index => HasNonSideEffect(invocation.Arguments.ElementAt(index)))) {
				context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Warning, "{0} ({1}, {2}): calls to method '{3}' outside of a statement cannot be automatically updated (signature change). Please, fix this manually.", Resolver.UnresolvedFile.FileName, invocation.StartLocation.Line, invocation.StartLocation.Column, methodName);
				return;
			}
			// Every hoisted argument goes to the same statement start, and all indices refer to
			// the argument list as it was before any removal.
			var insertLocation = stat == null ? default(SourcePosition) : stat.StartLocation.AsSourcePosition ();
			var argumentCount = invocation.Arguments.Count;
			foreach (var index in removals) {
				var argument = invocation.Arguments.ElementAt (index);
				RemoveArgument (insertLocation, argument, argumentCount, index, methodName);
			}
		}

      private void WrapStatementsInBlockIfNeeded(AstNode mre)
        { 
            AstNode stat = mre;
            while (stat != null && !IsStatementForTemporaries(stat)) 
            { 
                stat = stat.Parent;
            }
            // Statements already inside a block or a switch section need no braces, nor does a call
            // outside of any such statement.
            if (stat == null || stat.Parent is BlockStatement || stat.Parent is SwitchSection)
                    return;
            // For example, "if (c) Foo(x, Bar());" becomes "if (c) { Foo(x, Bar()); }", with the
            // braces placed after the sibling before the statement and after the statement's end.
            UpdateCollector.Insert(stat.PrevSibling.EndLocation.AsSourcePosition(), " {");
            UpdateCollector.Insert(stat.EndLocation.AsSourcePosition(), " }");
            
        }

        /// <summary>
        /// Statement kinds not listed here, such as loops other than foreach, are climbed past when
        /// looking for where temporaries go.
        /// </summary>
        static bool IsStatementForTemporaries(AstNode stat)
        {
            return (stat is ExpressionStatement) || (stat is VariableDeclarationStatement) ||
                   (stat is IfElseStatement) || (stat is ReturnStatement) || (stat is ForeachStatement) ||
                   (stat is SwitchStatement) || (stat is YieldReturnStatement);
        }

		private void RemoveArgument (SourcePosition insertLocation, Expression argument, int argumentCount, int index, string name)
		{
			if (HasNonSideEffect (argument))
			{
				RemoveSideEffectFreeArgument(argument, index, argumentCount);
				return;
			}
			RemoveArgumentKeepingPossibleSideEffects(argument, argumentCount, index, name, insertLocation);
		}

		private void RemoveSideEffectFreeArgument (Expression argument, int index, int argumentCount)
		{
			// Except at index 0, removal starts at the preceding comma: removing index 1 of "f(a,
			// b)" deletes ", b", and removing index 0 deletes "a, ".
			var removalStartLocation = index != 0 ? 
				argument.PrevSibling.StartLocation.AsSourcePosition() : 
				argument.StartLocation.AsSourcePosition();
			// With index 0 and more than one argument, the removal runs to one column before the
			// next argument to drop the following comma; in every other case it stops at the
			// argument's end.
			var removalEndLocation = index != 0 || index == (argumentCount - 1) ? 
				argument.AsSourceRange().End : 
				new SourcePosition (Inv.Arguments.ElementAt (index + 1).StartLocation.Line, Inv.Arguments.ElementAt (index + 1).StartLocation.Column - 1);
			UpdateCollector.Remove(new SourceRange(removalStartLocation, removalEndLocation));
		}

		private void RemoveArgumentKeepingPossibleSideEffects (Expression argument, int argumentCount, int index, string name, SourcePosition position)
		{
			var tmpVar = UniqueNameProvider.Instance.MakeName(name, argument.StartLocation.Line, argument.StartLocation.Column);
			var expRange = new SourceRange (argument.StartLocation.AsSourcePosition(), 
				new SourcePosition (argument.EndLocation.Line, argument.EndLocation.Column));
			// The argument text moves to the statement start, and the two inserts at its old
			// bounds turn it into "var <name> = <expr>; ".
			var update = UpdateCollector.Move (expRange, position);
			update.InclusiveRange = false;
			UpdateCollector.Insert(argument.StartLocation.AsSourcePosition(), "var " + tmpVar + " = ");
			UpdateCollector.Insert(argument.EndLocation.AsSourcePosition(), "; ");
			RemoveArgumentSeparator(argument, argumentCount, index);
		}

		private void RemoveArgumentSeparator (Expression argument, int argumentCount, int index)
		{
			if (HasNoSeparatorLeftToRemove(argumentCount, index))
				return;
			var removalRange = ExtraSourceCodeRangeToCleanup (argument, argumentCount, index);
			UpdateCollector.Remove(removalRange);
		}

		bool HasNoSeparatorLeftToRemove (int argumentCount, int index)
		{
			// True for a single argument, or for index 0 when it equals the start index; && binds
			// before ||.
			return argumentCount == 1 || index == RemovingAllArgsStartingAt && index == 0;
		}

		SourceRange ExtraSourceCodeRangeToCleanup (Expression argument, int argumentCount, int index)
		{
			// For a later argument, the cleanup spans from the end of the previous argument to
			// just before this one, which is the ", " between them.
			if (index > 0) {
				return RangeFromPreviousParameterTo (argument, index);
			}
			// At index 0, the cleanup runs from the sibling after the argument up to one column
			// before the next argument, which removes the comma that followed the hoisted text.
			var location = index + 1 >= argumentCount ? argument.NextNonTokenSibling().EndLocation :
				Inv.Arguments.ElementAt(index + 1).StartLocation;
			var argumentSeparatorRange = new SourcePosition(location.Line, location.Column - 1);
			return new SourceRange(argument.NextSibling.StartLocation.AsSourcePosition(), argumentSeparatorRange);
		}

		SourceRange RangeFromPreviousParameterTo (Expression argument, int index)
		{
			var startPos = Inv.Arguments.ElementAt (index - 1).EndLocation.AsSourcePosition ();
			var location = argument.StartLocation;
			var endPos = new SourcePosition (location.Line, location.Column - 1);
			return new SourceRange (startPos, endPos);
		}

		bool HasNonSideEffect (Expression argument)
		{
			var resolveResult = Resolver.Resolve (argument);
			// A field read through other fields is judged by the first of its targets that is no field, so a field
			// read from a call's or a property's result is hoisted too.
			while (resolveResult is MemberResolveResult && ((MemberResolveResult)resolveResult).Member.MemberDefinition.SymbolKind == SymbolKind.Field &&
				((MemberResolveResult)resolveResult).TargetResult is MemberResolveResult)
				resolveResult = ((MemberResolveResult)resolveResult).TargetResult;
			if (resolveResult is MemberResolveResult)
				return ((MemberResolveResult)resolveResult).Member.MemberDefinition.SymbolKind == SymbolKind.Field;		
			// Only constants, locals and fields count as free of side effects; properties, calls
			// and everything else get hoisted, so "GetObj().f" is hoisted while "this.a.b" is not.
			return resolveResult is ConstantResolveResult || resolveResult is LocalResolveResult;
		}
	}
}
