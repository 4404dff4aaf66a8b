/*
 * Writes single rule lines that don't fit their section to a real rules file. It then checks that
 * the FormatException message starts with "path(line): " followed by the specific complaint: a
 * retarget without its index, a non-numeric index, or a method rule without parentheses.
 */
using System;
using APIUpdater.Framework.Data;
using Xunit;
using static CSharpUpdater.Tests.UpdaterRun;

namespace CSharpUpdater.Tests
{
    public class RulesFileTests
    {
        [Theory]
        [InlineData("MethodRetargets Shapes.Shape::AttachTo(Shapes.Canvas) -> Shapes.Canvas::Add(Shapes.Shape)",
                    "expected 'MethodRetargets <method> -> <method> <argument index> [ForceUpdateRound]'")]
        [InlineData("MethodSignatureChanges Shapes.Shape::Move(System.Int32,System.Int32) first",
                    "'first' is not an argument index")]
        [InlineData("StringBasedMethodsToReplace UnityEngine.GameObject::AddComponent",
                    "'UnityEngine.GameObject::AddComponent' is not a method")]
        public void ARuleThatDoesNotFitItsSectionIsRefusedWithItsLine(string rule, string message)
        {
            var rules = RulesFile(string.Empty, rule);

            var error = Assert.Throws<FormatException>(() => new RulesFileConfigurationProvider(rules));

            Assert.StartsWith(rules + "(2): " + message, error.Message);
        }
    }
}
