/*
 * Converts NRefactory locations and node spans into the updater's source positions and ranges.
 */
using APIUpdater.Framework.Core.Replacements;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;


namespace CSharpUpdater
{
    internal static class TextLocationExtensions
    {
        internal static SourcePosition AsSourcePosition(this TextLocation location)
        {
            return new SourcePosition(location.Line, location.Column);
        }

        internal static SourceRange AsSourceRange(this AstNode self)
        {
            // The end column is reduced by one, so a node whose end location is column 10 yields a
            // range ending at column 9; AsSourceRangeEndingAt does the same.
            return new SourceRange(self.StartLocation.Line, self.StartLocation.Column, self.EndLocation.Line,
                self.EndLocation.Column - 1);
        }

        internal static SourceRange AsSourceRangeEndingAt(this TextLocation start, TextLocation end)
        {
            return new SourceRange(start.Line, start.Column, end.Line, end.Column - 1);
        }
    }
}
