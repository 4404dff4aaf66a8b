/*
 * Command-line entry point. Arguments not starting with "-" are positional: the first names the
 * rules file and the rest name the scripts. The "-r:" and "-d:" values lose their prefix and are
 * passed as references and defines. Every script is read before a single Update call over all of
 * them, and only the files it returns are written back.
 */
using System;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Data;

namespace CSharpUpdater
{
    /// <summary>
    /// mono CSharpUpdater.exe &lt;rules file&gt; [-r:&lt;assembly&gt;]... [-d:&lt;symbol&gt;]... &lt;script.cs&gt;...
    /// Updates the scripts in place and prints the path of each one it changed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other argument starting with "-" is ignored.
            var paths = args.Where(arg => !arg.StartsWith("-")).ToArray();
            // At least a rules file and one script are needed, otherwise the program prints the
            // usage text and exits with 1.
            if (paths.Length < 2)
            {
                Console.WriteLine("usage: mono CSharpUpdater.exe <rules file> [-r:<assembly>]... [-d:<symbol>]... <script.cs>...");
                return 1;
            }

            RulesFileConfigurationProvider rules;
            try
            {
                rules = new RulesFileConfigurationProvider(paths[0]);
            }
            catch (FormatException e)
            {
                // An unreadable rules line ends the run with exit code 1 and prints "path(line):
                // message"; other exceptions are not caught.
                Console.WriteLine(e.Message);
                return 1;
            }

            var scripts = paths.Skip(1).Select(path => new SourceFile { FileName = path, Contents = File.ReadAllText(path) }).ToArray();
            foreach (var changed in new CSharpUpdater(rules).Update(scripts, OptionValues(args, "-d:"), OptionValues(args, "-r:")))
            {
                File.WriteAllText(changed.FileName, changed.Contents);
                Console.WriteLine(changed.FileName);
            }
            return 0;
        }

        private static string[] OptionValues(string[] args, string prefix)
        {
            // For example, "-d:HEAVY" yields "HEAVY".
            return args.Where(arg => arg.StartsWith(prefix)).Select(arg => arg.Substring(prefix.Length)).ToArray();
        }
    }
}
