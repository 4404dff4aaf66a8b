using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// "Namespace.Outer+Inner", as reflection names nested types.
        /// </summary>
        public static string ReflectionFullName(this TypeReferenceSpec self)
        {
            return self.FullyQualifiedName.Replace('/', '+');
        }

        /// <summary>
        /// The first entry whose source matches the member, or null.
        /// </summary>
        public static T FindMatch<T>(this IEnumerable<T> configs, MemberReferenceSpec member)
            where T : MemberReferenceReplacementConfig
        {
            return configs.FirstOrDefault(config => config.Source.Matches(member));
        }
    }
}
