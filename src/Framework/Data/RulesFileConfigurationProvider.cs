/*
 * Parses the whole file eagerly in the constructor and hands each line to AddRule. AddRule checks
 * the line against its section's shape in Syntax and appends a config object to that section's
 * list, so the interface properties only hand out lists that are already built. Member texts go
 * through ParseMember and type texts through ParseType. Each complaint about a line is a
 * FormatException, so the constructor can put the file and line in front of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Data
{
    /// <summary>
    /// Reads the rules from a file, one a line: "Section Source [-> Target] [number...] [ForceUpdateRound]".
    /// Blank lines and lines starting with '#' are skipped. A line that can't be read throws a
    /// FormatException whose message names the file and the line.
    /// </summary>
    public class RulesFileConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Must be the last word of a line to count, and is never allowed as the source.
        /// </summary>
        private const string ForceUpdateRound = "ForceUpdateRound";

        /// <summary>
        /// What follows the section name in each kind of rule.
        /// </summary>
        private static readonly IDictionary<string, string> Syntax = new Dictionary<string, string>
        {
            { "MoveToNamespace", "<type> -> <namespace>" },
            { "TypesToReplace", "<type> -> <type>" },
            { "MemberReferencesToReplace", "<member> -> <member>" },
            { "MethodRetargets", "<method> -> <method> <argument index>" },
            { "MemberReferencesToRemove", "<member>" },
            { "MethodSignatureChanges", "<method> <removed argument index>..." },
            { "StringBasedMethodsToReplace", "<method>" },
            { "PropertiesToReplace", "<property> -> <component type>" },
            { "PropertiesToFixCasing", "<property>" }
        };

        /// <summary>
        /// Each section keeps its rules in file order, and duplicates are kept; readers that use
        /// SingleOrDefault fail when two of them match the same member.
        /// </summary>
        private readonly List<NamespaceChangeConfig> moveToNamespace = new List<NamespaceChangeConfig>();
        private readonly List<TypeReplacementConfig> typesToReplace = new List<TypeReplacementConfig>();
        private readonly List<MemberReferenceReplacementConfig> memberReferencesToReplace = new List<MemberReferenceReplacementConfig>();
        private readonly List<MethodRetargetConfig> methodRetargets = new List<MethodRetargetConfig>();
        private readonly List<MemberReferenceRemovalConfig> memberReferencesToRemove = new List<MemberReferenceRemovalConfig>();
        private readonly List<MethodSignatureChangeConfig> methodSignatureChanges = new List<MethodSignatureChangeConfig>();
        private readonly List<StringBasedMethodReplacerConfig> stringBasedMethodsToReplace = new List<StringBasedMethodReplacerConfig>();
        private readonly List<PropertyReplacementConfig> propertiesToReplace = new List<PropertyReplacementConfig>();
        private readonly List<PropertyCasingFixConfig> propertiesToFixCasing = new List<PropertyCasingFixConfig>();

        public RulesFileConfigurationProvider(string path)
        {
            // The file is read whole; a missing file raises the IO exception unchanged, since only
            // FormatException is rewrapped.
            var lines = File.ReadAllLines(path);
            for (var i = 0; i < lines.Length; i++)
            {
                // Trimming first lets indented comments and lines of only whitespace be skipped
                // too.
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    // Runs of spaces and tabs count as one separator, so the columns need not line
                    // up.
                    AddRule(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (FormatException e)
                {
                    // The line number is 1-based (i + 1), so the first line of the file is
                    // reported as "(1)".
                    throw new FormatException(string.Format("{0}({1}): {2}", path, i + 1, e.Message));
                }
            }
        }

        public IEnumerable<NamespaceChangeConfig> MoveToNamespace { get { return moveToNamespace; } }
        public IEnumerable<TypeReplacementConfig> TypesToReplace { get { return typesToReplace; } }
        public IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace { get { return memberReferencesToReplace; } }
        public IEnumerable<MethodRetargetConfig> MethodRetargets { get { return methodRetargets; } }
        public IEnumerable<MemberReferenceRemovalConfig> MemberReferencesToRemove { get { return memberReferencesToRemove; } }
        public IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges { get { return methodSignatureChanges; } }
        public IEnumerable<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get { return stringBasedMethodsToReplace; } }
        public IEnumerable<PropertyReplacementConfig> PropertiesToReplace { get { return propertiesToReplace; } }
        public IEnumerable<PropertyCasingFixConfig> PropertiesToFixCasing { get { return propertiesToFixCasing; } }

        /// <summary>
        /// words always has at least one entry, because empty lines were skipped before splitting.
        /// </summary>
        private void AddRule(string[] words)
        {
            var section = words[0];
            string syntax;
            if (!Syntax.TryGetValue(section, out syntax))
                throw new FormatException("unknown section '" + section + "'");

            // The flag is taken from the last word before any other check; the check at the end
            // then refuses a ForceUpdateRound in the source position.
            var force = words.Last() == ForceUpdateRound;
            // A target needs "->" as the third word and something after it, so "A B ->" with
            // nothing following has no target and fails below in a section that needs one.
            var hasTarget = words.Length > 3 && words[2] == "->";
            var numbersStart = hasTarget ? 4 : 2;
            // Numbers are the words between the source or target and the optional flag. Example:
            // "MethodRetargets X -> Y 0 ForceUpdateRound" has 6 words, so it skips 4 and takes 6 -
            // 4 - 1 = 1, giving [0]. For a one-word line the count is negative and Take returns
            // nothing. A non-numeric word here fails in ParseIndex, before the shape check.
            var numbers = words.Skip(numbersStart).Take(words.Length - numbersStart - (force ? 1 : 0)).Select(ParseIndex).ToArray();
            // A "..." section needs at least one number. A section whose syntax ends in "index>"
            // needs exactly one. Every other section needs none, so a MethodRetargets line without
            // its index fails here.
            var expectedNumbers = syntax.EndsWith("...") ? numbers.Length > 0 : numbers.Length == (syntax.EndsWith("index>") ? 1 : 0);
            // On failure the message shows the section's full expected shape, e.g. "expected
            // 'MethodRetargets <method> -> <method> <argument index> [ForceUpdateRound]'".
            if (words.Length < 2 || words[1] == ForceUpdateRound || hasTarget != syntax.Contains("->") || !expectedNumbers)
                throw new FormatException(string.Format("expected '{0} {1} [{2}]'", section, syntax, ForceUpdateRound));

            var source = words[1];
            // Target is null only in sections whose syntax has no "->", and those cases never read
            // it.
            var target = hasTarget ? words[3] : null;
            // The section was already checked against Syntax, so exactly one case applies.
            switch (section)
            {
                case "MoveToNamespace":
                    moveToNamespace.Add(new NamespaceChangeConfig { Source = source.ParseType(), Target = target, ForceUpdateRound = force });
                    break;
                case "TypesToReplace":
                    typesToReplace.Add(new TypeReplacementConfig { Source = source.ParseType(), Target = target.ParseType(), ForceUpdateRound = force });
                    break;
                case "MemberReferencesToReplace":
                    memberReferencesToReplace.Add(new MemberReferenceReplacementConfig { Source = ParseMember(source, false), Target = ParseMember(target, false), ForceUpdateRound = force });
                    break;
                case "MethodRetargets":
                    // numbers holds exactly one index here, as the check above required.
                    methodRetargets.Add(new MethodRetargetConfig { Source = ParseMember(source, true), Target = ParseMember(target, true), ArgumentToReplace = numbers[0], ForceUpdateRound = force });
                    break;
                case "MemberReferencesToRemove":
                    memberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = ParseMember(source, false), ForceUpdateRound = force });
                    break;
                case "MethodSignatureChanges":
                    methodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = ParseMember(source, true), Removals = numbers, ForceUpdateRound = force });
                    break;
                case "StringBasedMethodsToReplace":
                    stringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = ParseMember(source, true), ForceUpdateRound = force });
                    break;
                case "PropertiesToReplace":
                    propertiesToReplace.Add(new PropertyReplacementConfig { Source = ParseMember(source, false), Target = target.ParseType(), ForceUpdateRound = force });
                    break;
                case "PropertiesToFixCasing":
                    propertiesToFixCasing.Add(new PropertyCasingFixConfig { Source = ParseMember(source, false), ForceUpdateRound = force });
                    break;
            }
        }

        /// <summary>
        /// Only non-negative integers are accepted; the upper bound is not checked against the
        /// method's parameter count.
        /// </summary>
        private static int ParseIndex(string word)
        {
            int index;
            if (!int.TryParse(word, out index) || index < 0)
                throw new FormatException("'" + word + "' is not an argument index");
            return index;
        }

        /// <summary>
        /// Reads "Type::Name", or "Type::Name(ParamType,ParamType)" for a method.
        /// </summary>
        private static MemberReferenceSpec ParseMember(string text, bool mustBeMethod)
        {
            // Ordinal search, so the result doesn't depend on the current culture.
            var separator = text.IndexOf("::", StringComparison.Ordinal);
            var parenthesis = text.IndexOf('(');
            // A parenthesis only makes a method when it comes after "::" and the text ends with
            // ")".
            var isMethod = parenthesis > separator && text.EndsWith(")");
            // A separator at index 0 means an empty type, and -1 means none. A "(" that doesn't
            // form a method is refused even where a plain member is allowed.
            if (separator <= 0 || (mustBeMethod && !isMethod) || (parenthesis >= 0 && !isMethod))
                throw new FormatException("'" + text + "' is not a " + (mustBeMethod ? "method" : "member") + " (Type::Name" + (mustBeMethod ? "(ParamType,...))" : ")"));

            var nameEnd = isMethod ? parenthesis : text.Length;
            // The substring drops the "(" and the final ")". Example:
            // "Shapes.Shape::Move(System.Int32,System.Int32)" has the parenthesis at 18 and length
            // 45, giving "System.Int32,System.Int32" and two parameters. "Type::Name()" gives an
            // empty string, which RemoveEmptyEntries turns into zero parameters.
            var parameters = isMethod
                ? text.Substring(parenthesis + 1, text.Length - parenthesis - 2).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];
            // The name lies between "::" and the parenthesis or the end, "Move" in the example.
            // The return type is left null.
            return new MemberReferenceSpec(text.Substring(0, separator).ParseType(),
                                           text.Substring(separator + 2, nameEnd - separator - 2), null, isMethod, parameters);
        }
    }
}
