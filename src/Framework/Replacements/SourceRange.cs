namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The characters from Start up to and including the one at End.
    /// </summary>
    public struct SourceRange
    {
        public SourceRange(SourcePosition start, SourcePosition end)
        {
            Start = start;
            End = end;
        }

        public SourceRange(int startLine, int startColumn, int endLine, int endColumn)
            : this(new SourcePosition(startLine, startColumn), new SourcePosition(endLine, endColumn))
        {
        }

        public SourcePosition Start { get; private set; }

        public SourcePosition End { get; private set; }
    }
}
