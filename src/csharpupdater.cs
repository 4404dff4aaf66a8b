/*
 * Drives the C# update. All input files are parsed into one compilation, and each file is run
 * through a pipeline of visitors chosen by which configuration sections have entries. The visitors
 * for a file share one CSharpUpdateContext, whose ReplacementCollector gathers text edits while
 * the syntax tree stays unchanged. At the end the edits are applied to the file's document. Only
 * files with at least one edit are returned, with their contents replaced. RequiresMorePasses
 * becomes true when any visitor asks for another round.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Data;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Util;
using CSharpUpdater.Core;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.CSharp.TypeSystem;
using ICSharpCode.NRefactory.Editor;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;
using Mono.Cecil;
using ICSharpCode.NRefactory;

namespace CSharpUpdater
{
  public class CSharpUpdateContext : APIUpdaterContext
  {
    public CSharpUpdateContext (CSharpAstResolver resolver, IConfigurationProvider configuration)
        : base (configuration)
    {
      Resolver = resolver;
      // Each context gets its own collector, so edits from one file never mix with another's.
      Collector = new ReplacementCollector ();
    }

    internal CSharpAstResolver Resolver { get; private set; }

    public ReplacementCollector Collector { get; set; }
  }

  /// <summary>
  /// Wraps a ReadOnlyDocument, forwarding its text and its line and column to offset conversion.
  /// </summary>
  public class CSharpDocument : Document
  {
    private readonly ReadOnlyDocument document;

    public CSharpDocument (ReadOnlyDocument document)
    {
      this.document = document;
    }

    public override string Text
    {
      get { return document.Text;  }
    }

    public override int GetOffset (int line, int column)
    {
      return this.document.GetOffset (line, column);
    }
  }

  public class CSharpUpdater : APIUpdaterBase
  {
    public CSharpUpdater (IConfigurationProvider configurationProvider)
        : base (configurationProvider)
    {
    }

    protected override IEnumerable<SourceFile> RunUpdater (SourceFile[] inputs, IEnumerable<string> defines,
                                                           IEnumerable<string> references)
    {
      var results = new List<SourceFile>();
      // One console logger is shared by every file and every context.
      var logger = new ConsoleUpdateListener (LogLevel.All, "Script Updater");
      var sourceFiles = CSharpProjectHelper.SourceFilesDataFor (inputs, defines, logger);
      // The compilation is built from all files together, so references between input files can
      // resolve.
      ICompilation compiledProject = CSharpProjectHelper.ProjectFor (sourceFiles, references);

      foreach (SourceFileData sourceFile in sourceFiles)
      {
        CSharpUpdateContext updateContext = UpdateContextFor (compiledProject, sourceFile, logger);

        foreach (ReplacingAstVisitor visitor in BuildPipeline (updateContext))
        {
          // Every visitor walks the same unmodified tree, and their edits accumulate in the shared
          // collector.
          sourceFile.SyntaxTree.AcceptVisitor (visitor);
          RequiresMorePasses |= visitor.RequireAnotherPass;

          // After an exception the remaining visitors for this file are skipped, but edits already
          // collected are still applied below.
          if (updateContext.State == APIUpdaterState.CaughtException)
            break;
        }

        // A file with no edits is left out of the results.
        if (updateContext.Collector.Count == 0) //no replacements to apply
          continue;

        sourceFile.SourceFile.Contents = updateContext.Collector.ApplyOn (sourceFile.Document);
        results.Add (sourceFile.SourceFile);
      }

      return results;
    }

    private CSharpUpdateContext UpdateContextFor (ICompilation compilation,
                                                   SourceFileData sourceFile,
                                                   ConsoleUpdateListener logger)
    {
      var resolver = new CSharpAstResolver (compilation, sourceFile.SyntaxTree, sourceFile.UnresolvedFile);
      var updateContext = new CSharpUpdateContext (resolver, Configuration);
      updateContext.Listener = logger;
      return updateContext;
    }

    /// <summary>
    /// The order here fixes the order in which visitors run and record edits. A section with no
    /// entries adds no visitor, so an empty configuration yields no visitors and no changed files.
    /// </summary>
    private IEnumerable<ReplacingAstVisitor> BuildPipeline (CSharpUpdateContext updateContext)
    {
      if (Configuration.MoveToNamespace.Any ())
        yield return new NamespaceChanger (updateContext);
      if (Configuration.MethodRetargets.Any ())
        yield return new MethodRetargeter(updateContext);
      if (Configuration.MemberReferencesToReplace.Any ())
        yield return new MemberReferenceReplacer (updateContext);
      if (Configuration.TypesToReplace.Any ())
        yield return new TypeReferenceReplacer (updateContext);
      if (Configuration.PropertiesToReplace.Any ())
        yield return new DepricatedComponentPropertyGetterReplacer (updateContext);
      if (Configuration.PropertiesToFixCasing.Any ())
        yield return new PropertyUpperCaser(updateContext);
      if (Configuration.StringBasedMethodsToReplace.Any ())
        yield return new StringBasedAddComponentReplacer (updateContext);
      if (Configuration.MemberReferencesToRemove.Any ())
        yield return new MemberReferenceRemover (updateContext);
      if (Configuration.MethodSignatureChanges.Any ())
        yield return new MethodSignatureChanger (updateContext);
    }
  }
}
