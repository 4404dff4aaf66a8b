namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The place before the character at Line and Column, both counted from 1.
    /// </summary>
    public struct SourcePosition
    {
        public SourcePosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }

        public int Column { get; private set; }

        public override string ToString()
        {
            return Line + "," + Column;
        }
    }
}
