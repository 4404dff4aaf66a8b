using System.IO;
using Xunit;
using static CSharpUpdater.Tests.UpdaterRun;

namespace CSharpUpdater.Tests
{
    public class ProgramTests
    {
        private const string Script = @"using UnityEngine;
class Player : MonoBehaviour
{
    void Start(GameObject go)
    {
        go.AddComponent(""Rigidbody"");
#if HEAVY
        rigidbody.mass = 10;
#else
        rigidbody.mass = 1;
#endif
    }
}
";

        [Fact]
        public void MainUpdatesTheScriptsInPlaceAsParsedWithTheDefines()
        {
            var script = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, "Player.cs");
            File.WriteAllText(script, Script);
            var rules = RulesFile(
                "StringBasedMethodsToReplace UnityEngine.GameObject::AddComponent(System.String)",
                "PropertiesToReplace UnityEngine.Component::rigidbody -> UnityEngine.Rigidbody");

            var output = CapturingConsole(() => Assert.Equal(0, Program.Main(new[] { rules, "-r:" + EngineStandIn, "-d:HEAVY", script })));

            Assert.Equal(script, output.Trim());
            Assert.Equal(Script.Replace("go.AddComponent(\"Rigidbody\")", "go.AddComponent<Rigidbody>()")
                               .Replace("rigidbody.mass = 10", "GetComponent<Rigidbody>().mass = 10"),
                         File.ReadAllText(script));
        }

        [Fact]
        public void MainStopsWithoutAScriptOrOnARulesLineItCannotRead()
        {
            var rules = RulesFile("# Moved types", "MoveToNamspace Old.Circle -> Shapes.Round");

            var output = CapturingConsole(() =>
            {
                Assert.Equal(1, Program.Main(new[] { rules }));
                Assert.Equal(1, Program.Main(new[] { rules, "Player.cs" }));
            });

            Assert.StartsWith("usage: mono CSharpUpdater.exe <rules file>", output);
            Assert.Contains(rules + "(2): unknown section 'MoveToNamspace'", output);
        }
    }
}
