namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Collects edits measured on the original text; they are applied together afterwards.
    /// </summary>
    public interface IUpdateCollector<T>
    {
        SourceUpdate Insert(SourcePosition position, string text);

        SourceUpdate Replace(SourceRange range, string text);

        SourceUpdate Remove(SourceRange range);

        /// <summary>
        /// Takes the range, with the edits made inside it, to the destination.
        /// </summary>
        SourceUpdate Move(SourceRange range, SourcePosition destination);
    }
}
