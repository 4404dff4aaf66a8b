/*
 * Rewrites calls that match a configured string-based method entry, where the component is named
 * by a single string argument. When that argument is a compile-time constant naming a type found
 * in the compilation, the argument is deleted and the type is inserted as a generic argument. A
 * call such as go.AddComponent("Foo") thus becomes go.AddComponent<Foo>() when Foo resolves and
 * needs no qualification. Otherwise the call is redirected to the runtime helper class with the
 * original receiver, a source-location string and the argument. All edits go to the shared update
 * collector, and only the resolved rewrite may request another pass.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpUpdater
{
    internal class StringBasedAddComponentReplacer : ReplacingAstVisitor
    {
        public StringBasedAddComponentReplacer(CSharpUpdateContext context)
            : base(context)
        {
        }

        public override void VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            // Children are visited first, so nested calls inside the argument get their own edits
            // before this call is handled.
            base.VisitInvocationExpression(invocationExpression);
            var replacerConfig = AddComponentReplacementConfigFor(invocationExpression);
            if (replacerConfig == null)
                return;
            // Matched calls must have exactly one argument; Single throws otherwise.
            var componentArg = invocationExpression.Arguments.Single();
            var literalComponentName = TryResolveLiteralComponentName(componentArg);
            IType resolvedComponentType;
            // A non-constant argument and a name that no lookup finds both take the runtime helper
            // path.
            if (literalComponentName == null ||
                (resolvedComponentType = ResolveComponentType(literalComponentName)).Kind == TypeKind.Unknown)
            {
                UpdateUnresolvableComponentType(invocationExpression, componentArg);
                return;
            }
            UpdateResolvedComponentType(invocationExpression, resolvedComponentType);
            // Only the resolved rewrite consults ForceUpdateRound; the helper path never requests
            // another pass.
            RequireAnotherPass |= replacerConfig.ForceUpdateRound;
        }

        private void UpdateResolvedComponentType(InvocationExpression invocationExpression, IType resolvedComponentType)
        {
            var resolvedComponentTypeName = resolvedComponentType.Name
                                                                 .QualifyAsRequired(
                                                                     resolvedComponentType.Namespace,
                                                                     Usings,
                                                                     Resolver);
            // Removing the argument text and inserting before the opening parenthesis turns
            // X.M("Foo") into X.M<Foo>().
            UpdateCollector.Replace(invocationExpression.Arguments.Single().AsSourceRange(), "");
            UpdateCollector.Insert(invocationExpression.LParToken.StartLocation.AsSourcePosition(), "<" + resolvedComponentTypeName + ">");
        }

        private void UpdateUnresolvableComponentType(InvocationExpression invocationExpression, AstNode componentArg)
        {
            var mre = invocationExpression.Target as MemberReferenceExpression;
            var targetExpression = mre == null ? invocationExpression.Target : mre.Target;
            // A call without a member-access target is an unqualified call inside the class, so
            // the enclosing instance is passed as this.
            var isInParentClass = mre == null;
            // Prefixes the target with the helper class name; for an unqualified call a dot is
            // added because the target is the method name itself.
            UpdateCollector.Insert(
                targetExpression.StartLocation.AsSourcePosition(),
                ScriptUpdatingConstants.RuntimeHelperClass.FullName + (isInParentClass ? "." : ""));
            if (isInParentClass)
            {
                UpdateCollector.Insert(componentArg.StartLocation.AsSourcePosition(), "this");
            }
            else
            {
                // For a qualified call the original receiver moves into the argument list,
                // becoming the helper's first argument.
                UpdateCollector.Move(
                    targetExpression.AsSourceRange(),
                    componentArg.StartLocation.AsSourcePosition());
            }
            // The quoted source-location text and a comma follow, leaving the original argument
            // last.
            UpdateCollector.Insert(
                componentArg.StartLocation.AsSourcePosition(),
                ", \"" + invocationExpression.SourceCodeInformation(Resolver.UnresolvedFile) + "\", ");
        }

        private IType ResolveComponentType(string literalComponentName)
        {
            // Lookup order is the literal as a full name, then under UnityEngine, then under each
            // namespace in scope; the first hit wins.
            var resolvedType = Resolver.Compilation.FindType(new FullTypeName(literalComponentName));
            if (resolvedType.Kind != TypeKind.Unknown)
                return resolvedType;

            resolvedType = Resolver.Compilation.FindType(new FullTypeName("UnityEngine." + literalComponentName));
            if (resolvedType.Kind != TypeKind.Unknown)
                return resolvedType;

            var fallbackNs = Usings.Select(ns => Resolver.Compilation.FindType(new FullTypeName(ns + "." + literalComponentName)))
                .FirstOrDefault(r => r.Kind != TypeKind.Unknown);
            if (fallbackNs != null)
                return fallbackNs;

            // The unknown result makes the caller fall back to the helper path.
            return new UnknownType(new FullTypeName(literalComponentName));
        }

        private string TryResolveLiteralComponentName(Expression componentArg)
        {
            var resolveResult = Resolver.Resolve(componentArg);
            // Only compile-time constants give a name; variables or computed strings return null.
            if (resolveResult == null || !resolveResult.IsCompileTimeConstant)
                return null;
            return (string)resolveResult.ConstantValue;
        }

        private StringBasedMethodReplacerConfig AddComponentReplacementConfigFor(InvocationExpression invocationExpression)
        {
            var memberToReplace = ResolveMethod(invocationExpression);
            // Calls whose method cannot be resolved are left unchanged.
            if (memberToReplace == null)
                return null;
            var other = memberToReplace.AsMemberReferenceSpec();
            // At most one configuration entry may match a method; SingleOrDefault throws if
            // several do.
            return Configuration.StringBasedMethodsToReplace
                .SingleOrDefault(c => c.Source.Matches(other));
        }
    }
}
