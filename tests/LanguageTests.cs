/*
 * Compiles small scripts, runs them on a RecordingTvm and checks the variables they leave. The
 * scripts cover precedence, unary minus, boolean operators, calls inside expressions, loops,
 * branches and compile errors.
 */
using Xunit;

namespace Twiggery.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void FormulasFollowPrecedenceAndCallFunctions()
        {
            // Worked values: a = 2 + 12 - 3 = 11, b = 20 % 7 = 6, n = -11 + 1 = -10, m = -10 * 2 -
            // 4 = -24, r = 10 + 5 = 15, u = 6. The output joins "a=", 12 and -10. The inputs 5 and
            // 4 are dequeued in order, so x = 5 and y = 4 * 2 + 4 = 12.
            RecordingTvm vm = Scripts.Run(@"function main()
{
    ' arithmetic and grouping
    a = 2 + 3 * 4 - 6 / 2;
    b = ( 2 + 3 ) * 4 % 7;
    n = - a + 1;
    c = 1 < 2 and not ( 3 >= 4 ) or false;
    d = not ( 1 == 1 ) or 2 ~= 2;
    e = 2 > 1 and 2 <= 2 and true;
    m = - ( a - 1 ) * 2 + - sqrt(16);
    r = a-1 + 7-2;
    u=-3*-2;
    output(""a="", a + 1, n);
    x = input(""prompt"", ""title"");
    y = input() * 2 + sqrt(16);
}", 5, 4);
            Assert.Equal(11f, vm.Var("a"));
            Assert.Equal(6f, vm.Var("b"));
            Assert.Equal(-10f, vm.Var("n"));
            Assert.Equal(1f, vm.Var("c"));
            Assert.Equal(0f, vm.Var("d"));
            Assert.Equal(1f, vm.Var("e"));
            Assert.Equal(new[] { -24f, 15f, 6f }, new[] { vm.Var("m"), vm.Var("r"), vm.Var("u") });
            Assert.Equal(new[] { "a=12-10" }, vm.Outputs);
            Assert.Equal(5f, vm.Var("x"));
            Assert.Equal(12f, vm.Var("y"));
        }

        [Fact]
        public void ControlStatementsBranchAndLoop()
        {
            // Variables start at 0. The loop over j runs for 10, 7, 4 and 1, so n = 4, and s = 1 +
            // 2 + 4 + 5 = 12. The do loop leaves d = 8. For u, continue goes to the condition: u =
            // 1 loops, u = 2 exits, so v is never incremented. The return keeps z at 0.
            RecordingTvm vm = Scripts.Run(@"function main()
{
    for (i = 1 to 3)
    {
        if (i == 1) { a = a + 1; }
        elseif (i == 2) { b = b + 1; }
        else { c = c + 1; }
    }
    for (j = 10 to 1 step -3) { n = n + 1; }
    for (k = 1 to 5)
    {
        if (k == 3) { continue; }
        s = s + k;
    }
    while (true)
    {
        w = w + 1;
        if (w >= 4) break;
    }
    do { d = d + 2; } while (d < 7);
    do
    {
        u = u + 1;
        if (u < 3) { continue; }
        v = v + 1;
    } while (u < 2);
    return;
    z = 1;
}");
            Assert.Equal(new[] { 1f, 1f, 1f }, new[] { vm.Var("a"), vm.Var("b"), vm.Var("c") });
            Assert.Equal(4f, vm.Var("n"));
            Assert.Equal(12f, vm.Var("s"));
            Assert.Equal(4f, vm.Var("w"));
            Assert.Equal(8f, vm.Var("d"));
            Assert.Equal(new[] { 2f, 0f }, new[] { vm.Var("u"), vm.Var("v") });
            Assert.Equal(0f, vm.Var("z"));
        }

        [Fact]
        public void BadScriptsThrow()
        {
            string script = "function main()\n{\n    x = 1 + ;\n}";
            ScriptException e = Assert.Throws<ScriptException>(() => Scripts.Compile(script));
            // FormulaProcessor's missing-operand error points at the last token of the expression,
            // the +, so the range is that one character.
            Assert.Equal(script.IndexOf('+'), e.StartPosition);
            Assert.Equal(script.IndexOf('+') + 1, e.EndPosition);
            // A stray closing brace and an opening brace after the function.
            e = Assert.Throws<ScriptException>(() => Scripts.Compile("function main()\n{\n    a = 1;\n}\n}\n{"));
            Assert.Equal("Unmatched brackets", e.Message);
        }
    }
}
