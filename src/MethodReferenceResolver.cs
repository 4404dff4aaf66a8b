/*
 * Works out which method a method-group expression refers to, such as a method name passed as a
 * delegate argument or assigned to a delegate-typed target. Resolve first treats the expression as
 * an argument of its parent invocation. Failing that, it visits the parent node, where the
 * invocation and assignment visits turn argument resolve results or delegate type arguments into
 * overload resolution. Those paths end in the same overload step, which returns null and may log
 * at debug level when no applicable candidate is found. The context supplies the resolver,
 * compilation, source file name and log listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Util;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpUpdater
{
    // This class makes a best effort to resolve delegates.
    internal class MethodReferenceResolver : DepthFirstAstVisitor<IMember>
    {
        private readonly CSharpUpdateContext context;

        private MethodReferenceResolver(CSharpUpdateContext context)
        {
            this.context = context;
        }

        public static IMember Resolve(Expression expression, CSharpUpdateContext context)
        {
            // Each Resolve call builds its own visitor around the given context.
            var finder = new MethodReferenceResolver(context);
            // Argument position is tried first because the parameter type of the called overload
            // tells which delegate, and so which overload of the referenced method, is expected; a
            // non-null hit ends the search.
            var argResult = finder.ResolveMethodReferenceAsArgumentOf(expression.Parent, expression);
            if (argResult != null)
                return argResult;
            // Otherwise the parent node decides: invocations and assignments are handled below,
            // and other node kinds fall to the base visitor.
            return expression.Parent.AcceptVisitor(finder);
        }

        public override IMember VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            var resolveResult = context.Resolver.Resolve(invocationExpression.Target);
            var methodGroup = resolveResult as MethodGroupResolveResult;
            // Only a call whose target resolves to a method group is handled; any other target
            // yields null.
            if (methodGroup == null)
                return null;
            // Arguments are resolved lazily; ResolveOverload materialises them into the array
            // handed to overload resolution.
            var arguments = invocationExpression.Arguments.Select(arg => context.Resolver.Resolve(arg));
            return ResolveOverload(invocationExpression.Target, methodGroup, arguments);
        }

        public override IMember VisitAssignmentExpression(AssignmentExpression assignmentExpression)
        {
            // The left side's type is the delegate type the right-hand method group must fit, e.g.
            // the type of a Func<int, bool> field.
            var delegateType = context.Resolver.Resolve(assignmentExpression.Left).Type;
            return ResolveOverload(assignmentExpression.Right, delegateType);
        }

        private IMember ResolveOverload(Expression expression, IType paramTypeProvider)
        {
            var resolveResult = context.Resolver.Resolve(expression);
            var methodGroup = resolveResult as MethodGroupResolveResult;
            if (methodGroup == null)
                return null;
            // A group with a single method needs no overload resolution, so in that case the
            // delegate type is not checked at all.
            if (methodGroup.Methods.Count() == 1)
                return methodGroup.Methods.ElementAt(0);
            return ResolveOverloadDelegateType(expression, paramTypeProvider, methodGroup);
        }

        private IMember ResolveOverloadDelegateType(
            Expression expression,
            IType paramTypeProvider,
            MethodGroupResolveResult methodGroup)
        {
            // Func is listed first, so a result of 0 means Func and 1 means Action.
            int whichDelegateType = IsDelegateOfGenericType(
                paramTypeProvider,
                new[] { typeof(Func<>), typeof(Action<>) });
            if (whichDelegateType == -1)
            {
                context.Listener.Log(
                    LogLevel.Debug,
                    "{2} ({3}, {4}) Invalid delegate type ({1}) found in expression {0}. Only Func<> and Action<> delegates are supported. This may cause expected updates to not be applied.",
                    expression,
                    paramTypeProvider,
                    context.Resolver.UnresolvedFile.FileName,
                    expression.StartLocation.Line,
                    expression.StartLocation.Column);
                return null;
            }
            // Precondition: the delegate type here is a constructed generic type, whose type
            // arguments stand in for call arguments.
            var specificDelegateType = (ParameterizedType)paramTypeProvider;
            // For Func the last type argument is the return type and is dropped: Func<int, string,
            // bool> has three type parameters, so Take(2) yields int and string; for Action all
            // type arguments are kept.
            var args = specificDelegateType.TypeArguments
                                           .Take(specificDelegateType.TypeParameterCount - (whichDelegateType != 0 ? 0 : 1))
                                           .Select(a => new ResolveResult(a));
            return ResolveOverload(expression, methodGroup, args);
        }

        private IMember ResolveOverload(Expression expression, MethodGroupResolveResult methodGroup, IEnumerable<ResolveResult> args)
        {
            // Each argument is given only as a resolve result carrying a type, so resolution works
            // from argument types alone.
            var overloadResolution = methodGroup.PerformOverloadResolution(
                context.Resolver.Compilation,
                arguments: args.ToArray());

            var candidate = overloadResolution.BestCandidate;
            // An extension-method invocation also returns the best candidate, even when it was not
            // flagged as applicable.
            if (overloadResolution.FoundApplicableCandidate || overloadResolution.IsExtensionMethodInvocation)
                return candidate;

            // Failures caused by members marked for upgrade, or by unknown members on Component or
            // GameObject, are not logged; both still return null.
            if (!HasReferencesToObsoleteMembers(expression, overloadResolution))
            {
                context.Listener.Log(
                    LogLevel.Debug,
                    "{2} ({3}, {4}) Could not find the best candidate for '{0}' expression (Error: {1}). This may cause expected updates to not be applied.",
                    expression + "(" + string.Join(", ", args.Select(a => a.Type.FullName)) + ")",
                    overloadResolution.BestCandidateErrors,
                    context.Resolver.UnresolvedFile.FileName,
                    expression.StartLocation.Line,
                    expression.StartLocation.Column);
            }
            return null;
        }

        private bool HasReferencesToObsoleteMembers(AstNode expression, OverloadResolution overloadResolution)
        {
            // Upgradable obsolete members anywhere along the expression's call or member-access
            // target chain are checked first.
            if (ResolutionFailureHelper.HasReferencesToObsoleteMembers(expression, context))
                return true;
            foreach (var resolveResult in overloadResolution.Arguments)
            {
                var unknownMemberResolveResult = resolveResult as UnknownMemberResolveResult;
                if (unknownMemberResolveResult == null)
                    continue;
                // Only unknown members whose target type is exactly one of these two Unity types
                // qualify, matched by full type name.
                if (unknownMemberResolveResult.TargetType.FullName == "UnityEngine.Component" ||
                    unknownMemberResolveResult.TargetType.FullName == "UnityEngine.GameObject")
                    return true;
            }
            return false;
        }

        // -1 or index of first match.
        private static int IsDelegateOfGenericType(IType varType, params Type[] delegateTypes)
        {
            // Non-delegate types and non-generic delegates are rejected before any name
            // comparison.
            if (varType.Kind != TypeKind.Delegate || varType.TypeParameterCount == 0)
                return -1;
            string reflectionName = varType.ReflectionName.RemoveRankInformation();
            for (int i = 0; i < delegateTypes.Length; i++)
            {
                // A match means the reflection name, after RemoveRankInformation, occurs as a
                // substring of the candidate's FullName; the first match in parameter order wins.
                if (delegateTypes[i].FullName.Contains(reflectionName))
                    return i;
            }
            return -1;
        }

        // For a method invocation argument expression (e.g. GameObject.AddComponent(M)), M should be context sensitive.
        // In the case it isn't, we can still check what's expected as an argument to this method and resolve.
        // This lets us do very common cases like,
        //     this.Invoke("M", delay);
        //     void M() {}
        //
        private IMethod ResolveMethodReferenceAsArgumentOf(AstNode parent, Expression expression)
        {
            var invocationExpression = parent as InvocationExpression;
            if (invocationExpression == null)
                return null;
            // Finds the position of this exact node among the invocation's arguments; null means
            // the expression is not a direct argument.
            var argIndex = invocationExpression.Arguments.Select((arg, i) => new { Index = i, Expression = arg })
                                               .SingleOrDefault(item => item.Expression == expression);
            if (argIndex == null)
                return null;
            var target = context.Resolver.Resolve(invocationExpression.Target) as MethodGroupResolveResult;
            // The call itself must resolve to a method group, otherwise there is no parameter list
            // to consult.
            if (target == null)
                return null;
            var args = invocationExpression.Arguments.Select(arg => context.Resolver.Resolve(arg));
            // The call's overload is chosen from all its resolved arguments, including the
            // reference being resolved.
            var overload = ResolveOverload(expression, target, args) as IMethod;
            if (overload == null)
                return null;
            // The matching parameter's type, e.g. Action<int> for the first argument of
            // Foo(Action<int> a, float d), then acts as the delegate type that picks the
            // referenced method's overload.
            var param = overload.Parameters[argIndex.Index];
            return ResolveOverload(expression, param.Type) as IMethod;
        }
    }
}
