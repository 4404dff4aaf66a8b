/*
 * Rewrites references to configured members, reached from identifiers, member accesses and named
 * initializer expressions, after the visitor's base has walked each node's children. Each
 * reference is resolved to a member, turned into a member spec and matched against the subclass's
 * configuration through ConfigFor. When a plain rename is enough, the member name is replaced in
 * the source here. A clashing name in an initializer instead causes the whole named expression to
 * be commented out. All other cases go to the subclass's ApplyReplacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.CSharp;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;

namespace CSharpUpdater
{
	abstract class MemberReferenceReplacerBase<T>: ReplacingAstVisitor where T : MemberReferenceReplacementConfig {	
		protected MemberReferenceReplacerBase (CSharpUpdateContext context) : base(context)  { }

		protected abstract T ConfigFor (MemberReferenceSpec tbf);
		protected abstract void ApplyReplacement (IMember resolved, AstNode nodeToReplace, T replacement);

		/// <summary>
		/// The base call runs first, so replacements inside nested expressions are recorded before
		/// this node's own.
		/// </summary>
		public override void VisitIdentifierExpression (IdentifierExpression identifierExpression)
		{
			base.VisitIdentifierExpression(identifierExpression);
			ReplaceIfRequired(ResolveMember(identifierExpression), identifierExpression);
		}

		public override void VisitMemberReferenceExpression (MemberReferenceExpression memberReferenceExpression)
		{
			base.VisitMemberReferenceExpression (memberReferenceExpression);
			// Only the member name token is handed on as the node to rewrite, so the receiver
			// expression keeps its text.
			ReplaceIfRequired(ResolveMethod(memberReferenceExpression), memberReferenceExpression.MemberNameToken);
		}

		public override void VisitNamedExpression(NamedExpression namedExpression)
		{
			base.VisitNamedExpression(namedExpression);
			// The named expression is passed as well so its sibling initializer names can be
			// checked for a clash with the new name.
			ReplaceIfRequired(ResolveMember(namedExpression), namedExpression.NameToken, namedExpression);
		}

		/// <summary>
		/// Unresolved members and members without a configuration are left alone; a rename handled
		/// here keeps ApplyReplacement from running.
		/// </summary>
		void ReplaceIfRequired (IMember resolvedMember, AstNode nodeToReplace, NamedExpression namedExpression = null)
		{
			if (resolvedMember == null)
				return;
			var resolved = resolvedMember.AsMemberReferenceSpec();
			var replacement = ConfigFor(resolved);
			if(replacement == null)
				return;
			if (ApplySimpleNameReplacement(nodeToReplace, resolvedMember, namedExpression, replacement))
				return;
			ApplyReplacement (resolvedMember, nodeToReplace, replacement);
		}

		protected bool ApplySimpleNameReplacement (AstNode nodeToReplace, IMember member, NamedExpression namedExpression, T replacement)
		{
			if (!IsSimpleNameReplacement (member, replacement))
				return false;
			// Set even when the rename is later replaced by commenting out a clashing expression.
			RequireAnotherPass |= replacement.ForceUpdateRound;
			// Returns true when a clash was commented out, in which case no rename is recorded,
			// yet the method still reports the reference as handled.
			if (!CommentedOutClashingNamedExpression (namedExpression, replacement.Target.MemberName)) {
				var replacementRange = ReplacementRangeForSimpleReplacement (nodeToReplace, member, replacement);
				UpdateCollector.Replace (replacementRange, ReplacementFor (member, replacement));
			}
			return true;
		}

		static SourceRange ReplacementRangeForSimpleReplacement (AstNode nodeToReplace, IMember member, T replacement)
		{
			// When a method becomes a non-method, the range runs to the end of the enclosing call,
			// so "Foo()" becomes "Bar" without its parentheses.
			var isDelegateInvocation = member.SymbolKind == SymbolKind.Method && !replacement.Target.IsMethod;
			if (isDelegateInvocation) //workaround for NRefactory bug
				return nodeToReplace.StartLocation.AsSourceRangeEndingAt(nodeToReplace.GetParent<InvocationExpression>().EndLocation);
			return nodeToReplace.AsSourceRange();
		}

		bool IsSimpleNameReplacement (IMember member, T replacement)
		{
			// A rename is enough when the config says so, when the target is an extension method,
			// or when the member's declaring type already is, or derives from, the target's
			// declaring type.
			if (replacement.IsSimpleNameReplacement() || 
				IsReplacementWithExtensionMethod(replacement) ||
				member.DeclaringType.IsSameOrSubTypeOf (replacement.Target.DeclaringType))
				return true;
			// Failing that, a rename is only valid when the source type is itself configured to
			// become the target type; SingleOrDefault throws if several type replacements match.
			var matchingChange = Configuration.TypesToReplace.SingleOrDefault (t => replacement.Source.DeclaringType.Matches (t.Source));
			return matchingChange != null && replacement.Target.DeclaringType.Matches (matchingChange.Target);
		}

		protected bool IsReplacementWithExtensionMethod (MemberReferenceReplacementConfig replacement)
		{
			var replacementMethod = ResolveMethod (replacement.Target);
			return replacementMethod != null && replacementMethod.IsExtensionMethod;
		}

		static string ReplacementFor (IMember original, T replacement)
		{
			// For example, property Count retargeted to method GetCount yields "GetCount()", and a
			// wildcard target name keeps the original member name.
			var suffix = original.SymbolKind == SymbolKind.Property && replacement.Target.IsMethod ? "()" : string.Empty;
			string member = replacement.Target.IsWildcard(MemberReferenceSpec.ReferenceSubcomponent.MemberName)?
				original.Name:
				replacement.Target.MemberName;
			return member + suffix;
		}

		IMethod ResolveMethod(MemberReferenceSpec methodSpec)
		{
			if (!methodSpec.IsMethod)
				return null;
			var type = Resolver.Compilation.FindType (new FullTypeName (methodSpec.DeclaringType.FullyQualifiedName));
			// An unknown compilation type falls back to parsing the spec's reflection name.
			if (type.Kind == TypeKind.Unknown)
				type = TryToResolveTypeThroughReflection (methodSpec.DeclaringType);
			if (type != null) {
				// Among the type's methods, only one whose name, parameter count and positional
				// parameter types all match is returned; null if none does.
				return type.GetMethods (candidate => SignatureMatches(candidate, methodSpec)).SingleOrDefault ();
			}
			context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Warning, "Fail to resolve target of replacement ({0}) because type {1} could not be resolved.", methodSpec, methodSpec.DeclaringType);
			return null;
		}

		IType TryToResolveTypeThroughReflection (TypeReferenceSpec typeSpec)
		{
			var typeReference = ReflectionHelper.ParseReflectionName (typeSpec.ReflectionFullName());
			return typeReference.Resolve (Resolver.TypeResolveContext);
		}

		private bool SignatureMatches(IUnresolvedMethod candidate, MemberReferenceSpec methodSpec)
		{
			if(candidate.Name != methodSpec.MemberName)
				return false;
			if(candidate.Parameters.Count != methodSpec.ParameterTypes.Count())
				return false;
			for (int i = 0; i < candidate.Parameters.Count; i++)
			{
				var parameter = candidate.Parameters [i].CreateResolvedParameter (Resolver.TypeResolveContext);
				var paramType = methodSpec.ParameterTypes.ElementAt(i);
				if (!parameter.Type.AsTypeReferenceSpec().Matches(paramType.ParseType ()))
					return false;
			}
			return true;
		}

		bool CommentedOutClashingNamedExpression (NamedExpression namedExpression, string replacement)
		{
			if (namedExpression == null)
				return false;

			// The parent is cast without a check, so a named expression outside an initializer
			// makes this throw.
			var arrayInit = (ArrayInitializerExpression) namedExpression.Parent;
			bool hasClashingExpression;
			var rangeToCommentOut = RangeToCommentOutDueToClashing(arrayInit.Elements.OfType<NamedExpression>(), namedExpression, replacement, out hasClashingExpression);
			if (!hasClashingExpression)
				return false;
			// The two inserts wrap the computed range in a block comment rather than deleting it.
			UpdateCollector.Insert(rangeToCommentOut.Start, "/*");
			UpdateCollector.Insert(rangeToCommentOut.End, "*/");
			context.Listener.Log(
				APIUpdater.Framework.Log.LogLevel.Warning, 
				"warning: Expression '{0}' in '{1}' ({2}:{3}) has been commented out due to member '{4}' being replaced with '{5}'.",
				namedExpression, 
				Resolver.UnresolvedFile.FileName, 
				rangeToCommentOut.Start, 
				rangeToCommentOut.End,
				namedExpression.Name, 
				replacement);
			return true;
		}

		private SourceRange RangeToCommentOutDueToClashing (IEnumerable<NamedExpression> elements, NamedExpression namedExpression, string replacementName, out bool hasClashingExpression)
		{
			hasClashingExpression = elements.Any (ne => ne.Name == replacementName);
			if (!hasClashingExpression)
				return default(SourceRange);
			// The range takes in one neighbouring comma: renaming A to B in "{ A = 1, B = 2 }"
			// comments out "A = 1,", while renaming B to A comments out ", B = 2".
			return namedExpression != elements.Last()?
				new SourceRange (namedExpression.StartLocation.AsSourcePosition (), namedExpression.NextSibling.EndLocation.AsSourcePosition ()) :
				new SourceRange (namedExpression.PrevSibling.StartLocation.AsSourcePosition (), namedExpression.EndLocation.AsSourcePosition ());
		}
	}
}
