using System.Text.RegularExpressions;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Names the variables that updates introduce after a member and the position they replace,
    /// e.g. "Move_12_27", so two updates never declare the same name.
    /// </summary>
    public class UniqueNameProvider
    {
        public static readonly UniqueNameProvider Instance = new UniqueNameProvider();

        private static readonly Regex NonIdentifierCharacters = new Regex(@"\W");

        public string MakeName(string name, int line, int column)
        {
            return string.Format("{0}_{1}_{2}", NonIdentifierCharacters.Replace(name, "_"), line, column);
        }
    }
}
