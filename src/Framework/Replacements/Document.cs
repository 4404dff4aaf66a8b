namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The text that collected updates are applied on, with lines and columns counted from 1.
    /// </summary>
    public abstract class Document
    {
        public abstract string Text { get; }

        public abstract int GetOffset(int line, int column);
    }
}
