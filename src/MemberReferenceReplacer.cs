/*
 * Replaces references to configured members with a qualified reference to the configured target
 * member. ConfigFor looks up a matching rule for a member spec. ApplyReplacement computes the
 * source range to overwrite and the new text, then records one replace edit. It can also request
 * another update round.
 */
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Data;
using APIUpdater.Framework.Util;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpUpdater
{
  internal class MemberReferenceReplacer : MemberReferenceReplacerBase<MemberReferenceReplacementConfig>
  {
    public MemberReferenceReplacer(CSharpUpdateContext context)
        : base (context)
    {}

    protected override MemberReferenceReplacementConfig ConfigFor (MemberReferenceSpec tbf)
    {
      return Configuration.MemberReferencesToReplace.FindMatch (tbf);
    }

    protected override void ApplyReplacement (IMember actual, AstNode nodeToReplace, MemberReferenceReplacementConfig replacement)
    {
      var replacementRange = ReplacementRangeFor(actual, nodeToReplace, replacement);
      var replacementName =  ReplacementFullyQualifiedNameFor(actual, replacement);

      UpdateCollector.Replace (replacementRange, replacementName);
      RequireAnotherPass |= replacement.ForceUpdateRound;
    }

    private static SourceRange ReplacementRangeFor (IMember actual, AstNode nodeToReplace, MemberReferenceReplacementConfig replacement)
    {
      // A method rule whose target is not a method widens the range to the node's grandparent,
      // covering the enclosing call as well as the name.
      if (actual.SymbolKind == SymbolKind.Method && replacement.Target.IsMethod == false) //target is the getter
        return nodeToReplace.Parent.Parent.AsSourceRange ();

      // Specialized members end at the node itself, while others end at the parent's end; both
      // start at the parent's start.
      var endLocation = (actual is SpecializedMember)
          ? nodeToReplace.EndLocation
          : nodeToReplace.Parent.EndLocation;

      return nodeToReplace.Parent.StartLocation.AsSourceRangeEndingAt (endLocation);
    }

    private string ReplacementFullyQualifiedNameFor (IMember resolved, MemberReferenceReplacementConfig replacement)
    {
      var member = replacement.Target.MemberName.NonWildcardOrDefault (resolved.Name);
      // The declaring type name is converted from its IL form and qualified against the file's
      // usings and resolver before ".member" is appended.
      var type = replacement.Target.DeclaringType.TypeQualifiedName.ILToSourceCodeName().
          QualifyAsRequired (replacement.Target.DeclaringType.Namespace, Usings, Resolver);
      return type + "." + member;
    }
  }
}
