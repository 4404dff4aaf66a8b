/*
 * Parses C# source files into syntax trees and unresolved type-system files, then builds a
 * resolvable compilation from them plus referenced assemblies. SourceFilesDataFor runs first, and
 * its SourceFileData list feeds ProjectFor, which registers each UnresolvedFile. Parse errors are
 * logged as warnings and do not stop processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.TypeSystem;
using ICSharpCode.NRefactory.Editor;
using ICSharpCode.NRefactory.TypeSystem;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using Mono.Cecil;
using Document = APIUpdater.Framework.Core.Replacements.Document;
using APIUpdater.Framework.Util;
using Error = ICSharpCode.NRefactory.TypeSystem.Error;

namespace CSharpUpdater.Core
{
    public class CSharpProjectHelper
    {
        /// <summary>
        /// A fresh parser is made per file with every define added as a conditional symbol. Each
        /// source file yields one entry, in input order.
        /// </summary>
        public static List<SourceFileData> SourceFilesDataFor(IEnumerable<SourceFile> sourceFiles, IEnumerable<string> defines, IAPIUpdaterListener logger)
        {
            var result = new List<SourceFileData>();
            foreach (var sourceFile in sourceFiles)
            {
                // Lone CR characters become LF before parsing, so "a\rb\r\nc" turns into
                // "a\nb\r\nc".
                var document = new ReadOnlyDocument(FixCROnlyNewLines(sourceFile.Contents));

                var parser = new CSharpParser();
                foreach (var define in defines)
                    parser.CompilerSettings.ConditionalSymbols.Add(define);
                var syntaxTree = parser.Parse(document, sourceFile.FileName);
                // Files with errors still produce a syntax tree and are still added to the result.
                ReportCompilerErrors(sourceFile.FileName, syntaxTree.Errors, logger);

                var file = syntaxTree.ToTypeSystem();

                result.Add(new SourceFileData { Document = new CSharpDocument(document), SyntaxTree = syntaxTree, UnresolvedFile = file, SourceFile = sourceFile });
            }

            return result;
        }

        private static string FixCROnlyNewLines(string contents)
        {
            return CRLineEndingRegex.Replace(contents, "\n");
        }

        /// <summary>
        /// The negative lookahead leaves CRLF pairs untouched and matches only a CR with no LF
        /// after it.
        /// </summary>
        private static readonly Regex CRLineEndingRegex = new Regex("\r(?!\n)", RegexOptions.Compiled);

        /// <summary>
        /// AddAssemblyReferences and AddOrUpdateFiles return new project content, so each result is
        /// reassigned before the compilation is created.
        /// </summary>
        public static ICompilation ProjectFor(List<SourceFileData> sources, IEnumerable<string> references)
        {
            IProjectContent project = new CSharpProjectContent();

            var cecilLoader = new CecilLoader { LazyLoad = true };

            foreach (var referenceAssembly in references.CollectAssemblyReferencesAndDependencies<AssemblyDefinition>())
                project = project.AddAssemblyReferences(cecilLoader.LoadAssembly(referenceAssembly));

            // The running process's core library and LINQ assembly are added regardless of the
            // references passed in.
            project = project.AddAssemblyReferences(cecilLoader.LoadAssemblyFile(typeof(object).Assembly.Location));
            project = project.AddAssemblyReferences(cecilLoader.LoadAssemblyFile(typeof(Enumerable).Assembly.Location));

            project = AddSourceFilesToProject(sources, project);
            var compilation = project.CreateCompilation();
            return compilation;
        }

        private static IProjectContent AddSourceFilesToProject(IEnumerable<SourceFileData> sourceFilesData, IProjectContent project)
        {
            foreach (var sourceFileData in sourceFilesData)
                project = project.AddOrUpdateFiles(sourceFileData.UnresolvedFile);
            return project;
        }

        private static void ReportCompilerErrors(string fileName, IEnumerable<Error> errors, IAPIUpdaterListener logger)
        {
            // Errors whose message contains "(UnityUpgradable)" are excluded; if none remain,
            // nothing is logged. This deferred query is evaluated once by Any and again by the
            // loop.
            var actualSyntaxErrors = errors.Where(err => !err.Message.Contains("(UnityUpgradable)"));
            if (!actualSyntaxErrors.Any())
                return;

            logger.Log(LogLevel.Warning,
                "Script '{0}' has compiler errors. This may cause some updates to not be applied as expected.",
                fileName);

            foreach (var error in actualSyntaxErrors)
            {
                logger.Log(
                    LogLevel.Warning,
                    "({0}, {1}) : {2}",
                    error.Region.
                        BeginLine,
                    error.Region.BeginColumn,
                    error.Message);
            }
        }
    }

    /// <summary>
    /// Holds one file's parse results: the ReadOnlyDocument wrapped in a CSharpDocument, its syntax
    /// tree, its unresolved file and the original source.
    /// </summary>
    public class SourceFileData
    {
        public SyntaxTree SyntaxTree;
        public CSharpUnresolvedFile UnresolvedFile;
        public Document Document;
        public SourceFile SourceFile;
    }
}
