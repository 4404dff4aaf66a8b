using System;
using System.IO;
using System.Linq;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSharpUpdater.Tests
{
    /// <summary>
    /// Runs the updater as the program does: rules read from a file, the scripts beside an API
    /// source, and the engine stand-in as the reference.
    /// </summary>
    internal static class UpdaterRun
    {
        public const string Api = @"
namespace Shapes
{
    public class Canvas { public void Add(Shape shape) {} public void Add(string shape) {} }
    public class Factory { public static Shape Create() { return null; } }
    public class Square {}
    public class Rectangle {}
    public class Shape
    {
        public static Shape Create() { return null; }
        public int size { get { return 0; } }
        public int GetSize() { return 0; }
        public void Paint(int color) {}
        public void Draw(int color) {}
        public void Render(int color) {}
        public void AttachTo(Canvas canvas) {}
        public void Refresh() {}
        public void Move(int x) {}
        public void Move(int x, int y) {}
    }
}
namespace Shapes.Round { public class Circle {} }
namespace Old { public class Legacy {} }
";

        public static readonly string EngineStandIn = typeof(UnityEngine.GameObject).Assembly.Location;

        /// <summary>
        /// The statements are placed one a line from line 8, column 9, in a method where s is a
        /// Shape, canvas a Canvas, go a GameObject and other a Script.
        /// </summary>
        public static string InMethod(params string[] statements)
        {
            return @"using Shapes;
using UnityEngine;
class Script : MonoBehaviour
{
    int Next() { return 0; }
    void Run(Shape s, Canvas canvas, GameObject go, Script other)
    {
        " + string.Join("\n        ", statements) + @"
    }
}
";
        }

        public static string RulesFile(params string[] rules)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, rules);
            return path;
        }

        /// <summary>
        /// The scripts' contents after the update, in the order given.
        /// </summary>
        public static string[] Update(string[] rules, params string[] scripts)
        {
            var sourceFiles = scripts.Select((contents, i) => new SourceFile { FileName = "Script" + i + ".cs", Contents = contents }).ToArray();
            var configuration = new RulesFileConfigurationProvider(RulesFile(rules));
            var inputs = sourceFiles.Concat(new[] { new SourceFile { FileName = "Api.cs", Contents = Api } }).ToArray();
            new CSharpUpdater(configuration).Update(inputs, new string[0], new[] { EngineStandIn });
            return sourceFiles.Select(sourceFile => sourceFile.Contents).ToArray();
        }

        public static void AssertUpdated(string[] rules, string[] before, params string[] after)
        {
            Assert.Equal(InMethod(after), Update(rules, InMethod(before)).Single());
        }

        public static string CapturingConsole(Action action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }
    }
}
