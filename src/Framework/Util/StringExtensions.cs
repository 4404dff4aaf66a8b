using System.Text.RegularExpressions;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
    public static class StringExtensions
    {
        private static readonly Regex GenericArity = new Regex(@"`\d+");

        /// <summary>
        /// "Outer`1/Inner" becomes "Outer.Inner".
        /// </summary>
        public static string ILToSourceCodeName(this string self)
        {
            return GenericArity.Replace(self, string.Empty).Replace('/', '.');
        }

        public static string NonWildcardOrDefault(this string self, string defaultValue)
        {
            return self == TypeReferenceSpec.Wildcard ? defaultValue : self;
        }

        /// <summary>
        /// Drops the generic arity and the type arguments of a reflection name:
        /// "System.Func`2[[System.Int32],[System.String]]" becomes "System.Func".
        /// </summary>
        public static string RemoveRankInformation(this string self)
        {
            var arity = self.IndexOf('`');
            return arity < 0 ? self : self.Substring(0, arity);
        }

        /// <summary>
        /// "Outer+Inner" becomes "Outer/Inner".
        /// </summary>
        public static string NormalizedAsILInnerClassName(this string self)
        {
            return self.Replace('+', '/');
        }

        /// <summary>
        /// Reads "Namespace.Outer/Inner" into a spec of Inner declared in Outer.
        /// </summary>
        public static TypeReferenceSpec ParseType(this string self)
        {
            var names = self.Split('/');
            var lastDot = names[0].LastIndexOf('.');
            var @namespace = lastDot < 0 ? string.Empty : names[0].Substring(0, lastDot);
            names[0] = names[0].Substring(lastDot + 1);

            TypeReferenceSpec spec = null;
            foreach (var name in names)
                spec = new TypeReferenceSpec(spec, @namespace, name);
            return spec;
        }
    }
}
