using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Collects edits and applies them in one go on the text they were measured on. Edits at one
    /// position apply in the order they were collected, insertions before a replacement that starts
    /// there; an edit that overlaps one already applied is dropped, except a removal, which
    /// still removes what is left of its range.
    /// </summary>
    public abstract class UpdateCollectorBase<T> : IUpdateCollector<T>
    {
        protected abstract IList<SourceUpdate> UpdatesFor(T updateId);

        public SourceUpdate Insert(SourcePosition position, string text)
        {
            return Add(new SourceUpdate(position, null, text, null));
        }

        public SourceUpdate Replace(SourceRange range, string text)
        {
            return Add(new SourceUpdate(range.Start, range.End, text, null));
        }

        public SourceUpdate Remove(SourceRange range)
        {
            return Replace(range, string.Empty);
        }

        public SourceUpdate Move(SourceRange range, SourcePosition destination)
        {
            return Add(new SourceUpdate(range.Start, range.End, null, destination));
        }

        /// <summary>
        /// A moved range takes with it the edits inside it (for the innermost of nested moves) and
        /// leaves behind the insertions at its ends, unless its range is not inclusive.
        /// </summary>
        public string ApplyOn(Document document)
        {
            var edits = new List<Edit>();
            var order = 0;
            foreach (var update in UpdatesFor(default(T)))
                edits.AddRange(EditsFor(update, document, order++));

            var moves = edits.Where(edit => edit.IsMove).ToList();
            var topLevel = new List<Edit>();
            foreach (var edit in edits)
            {
                var carrier = moves.Where(move => Carries(move, edit))
                                   .OrderBy(move => move.End - move.Start)
                                   .FirstOrDefault();
                (carrier == null ? topLevel : carrier.Carried).Add(edit);
            }
            return Render(document.Text, 0, document.Text.Length, topLevel);
        }

        private SourceUpdate Add(SourceUpdate update)
        {
            UpdatesFor(default(T)).Add(update);
            return update;
        }

        private static IEnumerable<Edit> EditsFor(SourceUpdate update, Document document, int order)
        {
            var start = document.GetOffset(update.Start.Line, update.Start.Column);
            if (!update.End.HasValue)
                return new[] { new Edit(start, start, update.Text, order) };

            var end = document.GetOffset(update.End.Value.Line, update.End.Value.Column) + (update.InclusiveRange ? 1 : 0);
            if (!update.Destination.HasValue)
                return new[] { new Edit(start, end, update.Text, order) };

            var destination = document.GetOffset(update.Destination.Value.Line, update.Destination.Value.Column);
            var removal = new Edit(start, end, string.Empty, order) { IsMove = true, CarriesEnds = !update.InclusiveRange };
            return new[] { removal, new Edit(destination, destination, null, order) { MovedFrom = removal } };
        }

        private static bool Carries(Edit move, Edit edit)
        {
            if (edit == move || edit.MovedFrom == move)
                return false;
            if (edit.Start != edit.End)
                return move.Start <= edit.Start && edit.End <= move.End &&
                       !(edit.IsMove && edit.Start == move.Start && edit.End == move.End);
            if (move.CarriesEnds)
                return move.Start <= edit.Start && edit.Start <= move.End;
            return move.Start < edit.Start && edit.Start < move.End;
        }

        private static string Render(string text, int from, int to, IEnumerable<Edit> edits)
        {
            var result = new StringBuilder();
            var cursor = from;
            foreach (var edit in edits.OrderBy(e => e.Start).ThenBy(e => e.Start == e.End ? 0 : 1).ThenBy(e => e.Order))
            {
                if (edit.Start < cursor)
                {
                    // Overlapping removals remove both their ranges.
                    if (edit.Text == string.Empty)
                        cursor = Math.Max(cursor, edit.End);
                    continue;
                }
                result.Append(text, cursor, edit.Start - cursor);
                result.Append(edit.MovedFrom == null
                    ? edit.Text
                    : Render(text, edit.MovedFrom.Start, edit.MovedFrom.End, edit.MovedFrom.Carried));
                cursor = edit.End;
            }
            return result.Append(text, cursor, to - cursor).ToString();
        }

        /// <summary>
        /// An update as offsets into the text; a move becomes the removal of its range and an
        /// arrival at its destination that renders what the removal carries.
        /// </summary>
        private class Edit
        {
            public Edit(int start, int end, string text, int order)
            {
                Start = start;
                End = end;
                Text = text;
                Order = order;
                Carried = new List<Edit>();
            }

            public int Start { get; private set; }
            public int End { get; private set; }
            public string Text { get; private set; }
            public int Order { get; private set; }
            public bool IsMove { get; set; }
            public bool CarriesEnds { get; set; }
            public Edit MovedFrom { get; set; }
            public List<Edit> Carried { get; private set; }
        }
    }
}
