/*
 * Collects source updates into a single list; UpdatesFor ignores the id it is given, so every
 * update lands in the list whose size Count reports.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Core.Replacements;


namespace CSharpUpdater
{
    public class ReplacementCollector : UpdateCollectorBase<object>
    {
        private readonly IList<SourceUpdate> _replacements = new List<SourceUpdate>();

        public int Count
        {
            get { return _replacements.Count; }
        }

        protected override IList<SourceUpdate> UpdatesFor(object updateId)
        {
            return _replacements;
        }
    }
}
