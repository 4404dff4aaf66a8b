using System.Collections.Generic;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Core
{
    public abstract class APIUpdaterBase
    {
        protected APIUpdaterBase(IConfigurationProvider configuration)
        {
            Configuration = configuration;
        }

        protected IConfigurationProvider Configuration { get; private set; }

        /// <summary>
        /// Set during a pass when its updates need another pass over the updated contents.
        /// </summary>
        protected bool RequiresMorePasses { get; set; }

        /// <summary>
        /// Updates the inputs' Contents in place and returns the files it changed.
        /// </summary>
        protected abstract IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, IEnumerable<string> defines,
                                                              IEnumerable<string> references);

        /// <summary>
        /// Runs passes until one asks for no other, and returns every file changed in any pass, with
        /// its final contents.
        /// </summary>
        public IEnumerable<SourceFile> Update(SourceFile[] inputs, IEnumerable<string> defines, IEnumerable<string> references)
        {
            var changed = new List<SourceFile>();
            do
            {
                RequiresMorePasses = false;
                foreach (var sourceFile in RunUpdater(inputs, defines, references))
                {
                    if (!changed.Contains(sourceFile))
                        changed.Add(sourceFile);
                }
            } while (RequiresMorePasses);
            return changed;
        }
    }
}
