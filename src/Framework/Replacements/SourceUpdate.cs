namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// One collected edit. An insertion has no range; a move has a destination instead of a text.
    /// </summary>
    public class SourceUpdate
    {
        internal SourceUpdate(SourcePosition start, SourcePosition? end, string text, SourcePosition? destination)
        {
            Start = start;
            End = end;
            Text = text;
            Destination = destination;
            InclusiveRange = true;
        }

        internal SourcePosition Start { get; private set; }

        internal SourcePosition? End { get; private set; }

        internal string Text { get; private set; }

        internal SourcePosition? Destination { get; private set; }

        /// <summary>
        /// True when End is the range's last character. When false, End is the position just past
        /// the range, and a moved range also carries the insertions made at its two ends.
        /// </summary>
        public bool InclusiveRange { get; set; }
    }
}
