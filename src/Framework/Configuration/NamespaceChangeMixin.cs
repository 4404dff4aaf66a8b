using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Finds the namespace change for a type name as written, simple ("Circle") or qualified
    /// ("Old.Circle").
    /// </summary>
    public class NamespaceChangeMixin
    {
        public NamespaceChangeMixin(string typeName, IList<NamespaceChangeConfig> configs)
        {
            Config = configs.FirstOrDefault(config => config.Source.EntityName == typeName ||
                                                      config.Source.FullyQualifiedName.ILToSourceCodeName() == typeName);
        }

        /// <summary>
        /// Null when no change is configured for the name.
        /// </summary>
        public NamespaceChangeConfig Config { get; private set; }

        /// <summary>
        /// The type's name qualified with its new namespace.
        /// </summary>
        public string Replacement
        {
            get { return Config.Target + "." + Config.Source.EntityName; }
        }
    }
}
