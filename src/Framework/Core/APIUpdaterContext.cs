using System;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;

namespace APIUpdater.Framework.Core
{
    [Flags]
    public enum APIUpdaterState
    {
        None = 0,
        SourceChanged = 1,
        CaughtException = 2
    }

    /// <summary>
    /// What the visitors of one file share: the rules, where to log and the file's update state.
    /// </summary>
    public class APIUpdaterContext
    {
        public APIUpdaterContext(IConfigurationProvider configuration)
        {
            Configuration = configuration;
        }

        public IConfigurationProvider Configuration { get; private set; }

        public IAPIUpdaterListener Listener { get; set; }

        public APIUpdaterState State { get; set; }
    }
}
