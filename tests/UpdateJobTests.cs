/*
 * Runs the whole updater over script snippets through the UpdaterRun helpers. Each test gives rule
 * lines in the rules-file syntax plus snippets and compares the rewritten text. The line_column
 * suffixes of generated variables and the "(9,9)" location follow from where those helpers place
 * each snippet.
 */
using System;
using Xunit;
using static CSharpUpdater.Tests.UpdaterRun;

namespace CSharpUpdater.Tests
{
    public class UpdateJobTests
    {
        [Fact]
        public void MemberReferencesAreRenamedMovedToAnotherTypeOrMadeMethods()
        {
            // Shows three rules at once: Paint is renamed, Shape.Create moves to Factory and keeps
            // its name through the "*" target, and the non-method size becomes the call GetSize().
            // The Create on List<int> has another declaring type, so it stays.
            AssertUpdated(
                new[]
                {
                    "MemberReferencesToReplace Shapes.Shape::Paint(System.Int32) -> Shapes.Shape::Draw(System.Int32)",
                    "MemberReferencesToReplace Shapes.Shape::Create() -> Shapes.Factory::*()",
                    "MemberReferencesToReplace Shapes.Shape::size -> Shapes.Shape::GetSize()"
                },
                new[] { "s.Paint(1);", "Shape.Create();", "int n = s.size;", "System.Collections.Generic.List<int>.Create();" },
                "s.Draw(1);", "Factory.Create();", "int n = s.GetSize();", "System.Collections.Generic.List<int>.Create();");
        }

        [Fact]
        public void MethodGroupsAreMatchedByTheDelegateTheyAreAssignedTo()
        {
            // The method group is resolved through the delegate it is assigned to. Only the
            // Action<int, int> assignment picks the two-int Move that the rule names; the
            // Action<int> one is kept.
            AssertUpdated(
                new[] { "MemberReferencesToReplace Shapes.Shape::Move(System.Int32,System.Int32) -> Shapes.Shape::Place(System.Int32,System.Int32)" },
                new[] { "System.Action<int, int> a = null; a = s.Move;", "System.Action<int> b = null; b = s.Move;" },
                "System.Action<int, int> a = null; a = s.Place;", "System.Action<int> b = null; b = s.Move;");
        }

        [Fact]
        public void TypesAreReplaced()
        {
            // Both the declared type and the constructed type are replaced.
            AssertUpdated(
                new[] { "TypesToReplace Shapes.Square -> Shapes.Rectangle" },
                new[] { "Square q = new Square();" },
                "Rectangle q = new Rectangle();");
        }

        [Fact]
        public void TypesMovedToAnotherNamespaceAreQualifiedAndUnusedUsingsDropped()
        {
            // Each script is updated separately.
            var updated = Update(
                new[] { "MoveToNamespace Old.Circle -> Shapes.Round" },
                "using Old;\nclass A { Circle c; }\n",
                "using Old;\nclass B { Old.Circle c; Legacy l; }\n");

            // Circle is written fully qualified, and A's using is removed while the line break
            // after it stays.
            Assert.Equal("\nclass A { Shapes.Round.Circle c; }\n", updated[0]);
            // B's already-qualified Old.Circle is rewritten too, and B keeps its using.
            Assert.Equal("using Old;\nclass B { Shapes.Round.Circle c; Legacy l; }\n", updated[1]);
        }

        [Fact]
        public void MethodsAreRetargetedToAnArgument()
        {
            // Index 0 names the argument that becomes the new target, and the old target takes its
            // place as the argument: s.AttachTo(canvas) becomes canvas.Add(s).
            AssertUpdated(
                new[] { "MethodRetargets Shapes.Shape::AttachTo(Shapes.Canvas) -> Shapes.Canvas::Add(Shapes.Shape) 0" },
                new[] { "s.AttachTo(canvas);" },
                "canvas.Add(s);");
        }

        [Fact]
        public void RemovedCallsKeepTheSideEffectsOfTheirTarget()
        {
            // Removing a call leaves ";" when nothing needs to be kept. A target or arguments that
            // run code are kept as variables named after the method plus the line and column of
            // each kept expression; the literal 1 is kept here too. The argument text is copied as
            // written, including the space after the comma.
            AssertUpdated(
                new[] { "MemberReferencesToRemove Shapes.*::Refresh()", "MemberReferencesToRemove Shapes.Shape::Move(System.Int32,System.Int32)" },
                new[] { "s.Refresh();", "new Shape().Refresh();", "s.Move(1, Next());" },
                ";", "var Refresh_9_9 = new Shape();", "var Move_10_16 = 1; var Move_10_19 =  Next();");
        }

        [Fact]
        public void RemovedArgumentsKeepTheirSideEffectsBeforeTheStatement()
        {
            // Index 1 is removed only from two-int Move and Max calls. A removed literal simply
            // disappears, and a removed Next() is hoisted into a variable before the statement;
            // under an if, the pair is wrapped in braces, and in a block lambda it goes before the
            // return. The expected texts leave a while condition and an expression lambda with
            // Next() unchanged. "s.Move(3)" has one argument, so it doesn't match.
            AssertUpdated(
                new[] { "MethodSignatureChanges Shapes.Shape::Move(System.Int32,System.Int32) 1", "MethodSignatureChanges System.Math::Max(System.Int32,System.Int32) 1" },
                new[] { "s.Move(1, 2);", "s.Move(1, Next());", "if (s != null) s.Move(1, Next());", "s.Move(3);",
                        "System.Func<int> f = null; f = () => { return System.Math.Max(1, Next()); };", "while (System.Math.Max(1, Next()) > 0) {}",
                        "f = () => System.Math.Max(1, Next());", "f = () => System.Math.Max(1, 2);" },
                "s.Move(1);", "var Move_9_19 = Next(); s.Move(1);", "if (s != null) { var Move_10_34 = Next(); s.Move(1); }", "s.Move(3);",
                "System.Func<int> f = null; f = () => { var Max_12_74 = Next(); return System.Math.Max(1); };", "while (System.Math.Max(1, Next()) > 0) {}",
                "f = () => System.Math.Max(1, Next());", "f = () => System.Math.Max(1);");
        }

        [Fact]
        public void RemovingTheFirstArgumentDropsItsSeparatorOnly()
        {
            // With or without a space after the comma, only the first argument and its separator
            // go, and "2" moves up directly after "(".
            AssertUpdated(
                new[] { "MethodSignatureChanges Shapes.Shape::Move(System.Int32,System.Int32) 0" },
                new[] { "s.Move(1,2);", "s.Move(1, 2);" },
                "s.Move(2);", "s.Move(2);");
        }

        [Fact]
        public void RemovingEveryArgumentLeavesAnEmptyArgumentList()
        {
            // Removing both indexes leaves "()". Both Next() calls are hoisted in argument order,
            // each named by its own column.
            AssertUpdated(
                new[] { "MethodSignatureChanges Shapes.Shape::Move(System.Int32,System.Int32) 0 1" },
                new[] { "s.Move(1, 2);", "s.Move(Next(), Next());" },
                "s.Move();", "var Move_9_16 = Next(); var Move_9_24 = Next(); s.Move();");
        }

        [Fact]
        public void StringBasedComponentLookupsBecomeGenericOrGoThroughTheRuntimeHelper()
        {
            // A literal type name becomes a generic type argument. Any other argument is passed to
            // the runtime helper along with the target and a "file (line,column)" location string.
            AssertUpdated(
                new[] { "StringBasedMethodsToReplace UnityEngine.GameObject::AddComponent(System.String)" },
                new[] { "go.AddComponent(\"Rigidbody\");", "go.AddComponent(name);" },
                "go.AddComponent<Rigidbody>();",
                "UnityEngine.ScriptUpdaterRuntimeHelper.AddComponent(go, \"Script0.cs (9,9)\", name);");
        }

        [Fact]
        public void DeprecatedComponentPropertiesBecomeGetComponentCalls()
        {
            // "rigidbody" alone and "other.rigidbody" resolve to the Component property and are
            // replaced. "go.rigidbody" resolves to a member of another declaring type, so the rule
            // doesn't match and it stays.
            AssertUpdated(
                new[] { "PropertiesToReplace UnityEngine.Component::rigidbody -> UnityEngine.Rigidbody" },
                new[] { "rigidbody.mass = 1;", "other.rigidbody.mass = 2;", "go.rigidbody.mass = 3;" },
                "GetComponent<Rigidbody>().mass = 1;", "other.GetComponent<Rigidbody>().mass = 2;", "go.rigidbody.mass = 3;");
        }

        [Fact]
        public void PropertyNamesAreUpperCased()
        {
            // The member access "go.name" and the bare identifier "name" both resolve to the
            // configured property, so both are upper-cased.
            AssertUpdated(
                new[] { "PropertiesToFixCasing UnityEngine.Object::name" },
                new[] { "go.name = name;" },
                "go.Name = Name;");
        }

        /// <summary>
        /// The rule that forces another round matches first; a later match of a rule that forces
        /// none does not cancel that round.
        /// </summary>
        [Theory]
        [InlineData(new[] { "MemberReferencesToReplace Shapes.Shape::Paint(System.Int32) -> Shapes.Shape::Draw(System.Int32) ForceUpdateRound",
                            "MemberReferencesToReplace Shapes.Shape::Draw(System.Int32) -> Shapes.Shape::Render(System.Int32)" },
                    new[] { "s.Paint(1);", "s.Draw(2);" }, new[] { "s.Render(1);", "s.Render(2);" })]
        [InlineData(new[] { "MemberReferencesToReplace Shapes.Shape::Create() -> Shapes.Factory::*() ForceUpdateRound",
                            "MemberReferencesToReplace Shapes.Factory::Create() -> Shapes.Canvas::*()" },
                    new[] { "Shape.Create();", "Factory.Create();" }, new[] { "Canvas.Create();", "Canvas.Create();" })]
        [InlineData(new[] { "MethodRetargets Shapes.Shape::AttachTo(Shapes.Canvas) -> Shapes.Canvas::Add(Shapes.Shape) 0 ForceUpdateRound",
                            "MethodRetargets Shapes.Canvas::Add(Shapes.Shape) -> Shapes.Shape::Join(Shapes.Canvas) 0" },
                    new[] { "s.AttachTo(canvas);", "canvas.Add(s);" }, new[] { "s.Join(canvas);", "s.Join(canvas);" })]
        [InlineData(new[] { "TypesToReplace Shapes.Square -> Shapes.Rectangle ForceUpdateRound", "TypesToReplace Shapes.Rectangle -> Shapes.Canvas" },
                    new[] { "Square q = null;", "Rectangle r = null;" }, new[] { "Canvas q = null;", "Canvas r = null;" })]
        [InlineData(new[] { "MoveToNamespace Shapes.Circle -> Shapes.Round ForceUpdateRound", "MoveToNamespace Shapes.Legacy -> Old",
                            "TypesToReplace Shapes.Round.Circle -> Shapes.Square" },
                    new[] { "Circle c = null;", "Legacy l = null;" }, new[] { "Square c = null;", "Old.Legacy l = null;" })]
        [InlineData(new[] { "StringBasedMethodsToReplace UnityEngine.GameObject::AddComponent(System.String) ForceUpdateRound",
                            "StringBasedMethodsToReplace Shapes.Canvas::Add(System.String)",
                            "MemberReferencesToReplace UnityEngine.GameObject::AddComponent() -> UnityEngine.GameObject::GetComponent()" },
                    new[] { "go.AddComponent(\"Rigidbody\");", "canvas.Add(\"Rigidbody\");" },
                    new[] { "go.GetComponent<Rigidbody>();", "canvas.Add<Rigidbody>();" })]
        [InlineData(new[] { "MethodSignatureChanges Shapes.Shape::Move(System.Int32,System.Int32) 1 ForceUpdateRound",
                            "MethodSignatureChanges Shapes.Shape::Move(System.Int32) 0" },
                    new[] { "s.Move(1, 2);", "s.Move(3);" }, new[] { "s.Move();", "s.Move();" })]
        public void ForceUpdateRoundAppliesTheRulesAgainOnTheUpdatedScript(string[] rules, string[] before, string[] after)
        {
            // In each row, the first rule asks for another round and the later rules then apply to
            // its output as well as to the original text. For example, Paint becomes Draw and then
            // Render, and Move(1, 2) becomes Move(1) and then Move().
            AssertUpdated(rules, before, after);
        }

        [Fact]
        public void AScriptWithSyntaxErrorsIsReportedAndTheOthersAreStillUpdated()
        {
            // Update runs inside CapturingConsole, so the result is taken through the captured
            // variable.
            string[] updated = null;
            var output = CapturingConsole(() => updated = Update(
                new[] { "MemberReferencesToReplace Shapes.Shape::Paint(System.Int32) -> Shapes.Shape::Draw(System.Int32)" },
                "class Broken { void M( { }",
                InMethod("s.Paint(1);")));

            // The broken script is reported under its generated name, Script0.cs.
            Assert.Contains("Script 'Script0.cs' has compiler errors", output);
            // The Environment.NewLine check requires the error position and message to end the
            // line.
            Assert.Contains("Warning: (1, 23) : Unexpected symbol `{'" + Environment.NewLine, output);
            // The valid second script is still rewritten despite the earlier failure.
            Assert.Equal(InMethod("s.Draw(1);"), updated[1]);
        }
    }
}
