/*
 * Runs the built programs as separate mono processes through Programs and checks what they print
 * or write. The cases cover the css shell given a compiled .tad as an argument or at its prompt,
 * its error output, and CodeLeaf's file-type registration under a private Mono registry. They also
 * cover CodeLeaf running a .tad that uses file plugins, and plugin functions called from scripts,
 * one of them compiled from C# source.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Twiggery.Tests
{
    public class RunTests
    {
        private const string Sum = "function main()\n{\n    for (i = 1 to 10) { s = s + i; }\n}";

        /// <summary>
        /// Each call makes a new empty folder, so tests share no files.
        /// </summary>
        private static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void CssRunsATadFile()
        {
            // Given the path as an argument, css prints a single line: a fixed prefix and a
            // number.
            Assert.Matches(@"^脚本执行共耗时: \d+\r?\n$", Programs.Run("css.exe", Scripts.SaveCompiled(Sum)));
        }

        [Fact]
        public void CssAsksForTheFile()
        {
            // With no arguments the path goes in on stdin, and the input is not echoed. So the
            // prompt "File>" is followed directly by the timing line, after the banner and one
            // more line.
            string output = Programs.Run("css.exe", "", Scripts.SaveCompiled(Sum));
            Assert.Matches(@"^Twiggery Virtual Machine .NET Shell\r?\n.*\r?\nFile>脚本执行共耗时: \d+\r?\n$", output);
        }

        [Fact]
        public void CssPrintsOnlyTheErrorMessage()
        {
            // The script compiles even though nothing is not a known function, and css prints only
            // the error message. A missing file's message names its path, and two paths give one
            // fixed message.
            string unknown = Scripts.SaveCompiled("function main()\n{\n    nothing(1);\n}");
            Assert.Equal("Unknown function call named: nothing", Programs.Run("css.exe", unknown).Trim());
            string missing = Path.Combine(TempFolder(), "missing.tad");
            Assert.Contains(missing, Programs.Run("css.exe", missing));
            Assert.Equal("无效参数.", Programs.Run("css.exe", "a.tad b.tad").Trim());
        }

        [Fact]
        public void CodeLeafRegistersFileTypesAndOpensItsWindow()
        {
            // MONO_REGISTRY_PATH points Mono's registry at this folder, so the registered .twg
            // type appears as ClassesRoot/.twg/values.xml there.
            string registry = TempFolder();
            string twg = Path.Combine(registry, "ClassesRoot", ".twg", "values.xml");
            using (Process process = Programs.Start("CodeLeaf.exe", "", null, registry))
            {
                // Waits up to 600 × 100 ms, one minute, for the registration to be written.
                for (int i = 0; i < 600 && !File.Exists(twg); i++)
                    Thread.Sleep(100);
                // WaitForExit returning false means the window is still open after 2 s. The
                // process is killed before the asserts so a failure leaves nothing running.
                bool open = !process.WaitForExit(2000);
                process.Kill();
                Assert.Contains("Twiggery Script", File.ReadAllText(twg));
                Assert.True(open);
            }
        }

        [Fact]
        public void CodeLeafRunsATadFileWithPlugins()
        {
            string folder = Path.Combine(TempFolder(), "sub");
            Directory.CreateDirectory(folder);
            string tad = Path.Combine(folder, "write.tad");
            File.Copy(Scripts.SaveCompiled("function main()\n{\n    f = openFile(\"out.txt\", \"w\");\n    writeFile(f, \"n=\", 42);\n    closeFile(f);\n}"), tad);
            // The working directory is the parent of sub, but the assert expects out.txt beside
            // the .tad.
            Programs.Run("CodeLeaf.exe", "sub/write.tad", null, Path.GetDirectoryName(folder));
            Assert.Equal("n=42", File.ReadAllText(Path.Combine(folder, "out.txt")));
        }

        [Fact]
        public void PluginsWorkFromScripts()
        {
            string file = Path.Combine(TempFolder(), "data.txt");
            // Worked values: the list gets 7 at index 1 and a 9 appended, so v = 7, and after one
            // removal n = 3. p = 8 + 3 + 4 + 5 - 2 = 18. The reads give 34 and 56, and the last
            // read leaves e at 7.
            RecordingTvm vm = Scripts.Run(@"function main()
{
    list_init();
    l = list_new(3);
    list_set(l, 1, 7);
    list_add(l, 9);
    v = list_get(l, 1);
    list_remove(l, 0);
    n = list_count(l);
    list_clear(l);
    m = list_count(l);
    t = getTickCount();
    p = pow(2, 3) + log(8, 2) + sqrt(16) + length(3, 4) - max(1, 2);
    f = openFile(""" + file + @""", ""w"");
    writeFile(f, 34, ""\n"", 56);
    closeFile(f);
    f = openFile(""" + file + @""", ""r"");
    a = readFile(f);
    b = readFile(f, 1, 2);
    e = 7;
    e = readFile(f);
    closeFile(f);
}");
            Assert.Equal(new[] { 7f, 3f, 0f }, new[] { vm.Var("v"), vm.Var("n"), vm.Var("m") });
            Assert.NotEqual(0f, vm.Var("t"));
            Assert.Equal(18f, vm.Var("p"));
            Assert.Equal(new[] { 34f, 56f, 7f }, new[] { vm.Var("a"), vm.Var("b"), vm.Var("e") });
        }

        [Fact]
        public void CSharpSourcePluginsAreCompiled()
        {
            string folder = TempFolder();
            // A plugin method gets its arguments in a list and replaces them with its result, 21 *
            // 2 = 42.
            File.WriteAllText(Path.Combine(folder, "Twice.cs"), @"using System.Collections.Generic;
public class Twice
{
    public static void twice(List<object> args)
    {
        float n = (float)args[0];
        args.Clear();
        args.Add(n * 2);
    }
}");
            // Loaded into the shared form's TVM so the next compile knows twice.
            TVM.LoadPlugins(folder, Scripts.Form.tvm);
            Assert.Equal(42f, Scripts.Run("function main()\n{\n    y = twice(21);\n}").Var("y"));
        }
    }
}
