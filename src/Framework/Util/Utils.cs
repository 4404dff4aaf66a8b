using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Util
{
    public static class Utils
    {
        /// <summary>
        /// The index from which every argument up to the last is removed; argumentCount when the
        /// last argument stays. E.g. 3 arguments with removals 0, 1 and 2 give 0, with removal 1
        /// give 3.
        /// </summary>
        public static int StartIndexForSequentialArgumentsRemoval(int argumentCount, IEnumerable<int> removals)
        {
            var start = argumentCount;
            while (start > 0 && removals.Contains(start - 1))
                start--;
            return start;
        }
    }
}
