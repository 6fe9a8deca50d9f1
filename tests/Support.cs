using System.Collections.Generic;
using System.IO;
using CodeLeaf;

namespace Twiggery.Tests
{
    /// <summary>
    /// A TVM whose output records its text and whose input answers from a queue, so no box opens.
    /// </summary>
    public class RecordingTvm : TVM
    {
        public List<string> Outputs = new List<string>();
        public Queue<float> Inputs = new Queue<float>();

        protected override void output(int argCount)
        {
            string text = string.Empty;
            for (int i = 0; i < argCount; i++)
                text = PopArgumentAsString() + text;
            Outputs.Add(text);
        }

        protected override void input(int argCount)
        {
            for (int i = 1; i < argCount; i++)
                PopArgumentAsString();
            ReturnArgument(Inputs.Dequeue());
        }

        public float Var(string name)
        {
            return RAM[SymbolTable.GetInstance().GetVariableIndex(name)];
        }
    }

    /// <summary>
    /// Compiles through CodeLeaf's main window, as its Compile menu does.
    /// </summary>
    public static class Scripts
    {
        private static FormMain form;

        public static FormMain Form
        {
            get { return form ?? (form = new FormMain()); }
        }

        public static FormMain Compile(string script)
        {
            Form.scriptTextBox.Text = script;
            Form.Compile();
            return Form;
        }

        /// <summary>
        /// Compiles the script, saves it as a .tad and returns its path.
        /// </summary>
        public static string SaveCompiled(string script)
        {
            string tad = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tad");
            Compile(script).tvm.Dump(tad);
            return tad;
        }

        /// <summary>
        /// Compiles the script and runs its .tad on a RecordingTvm fed with the inputs.
        /// </summary>
        public static RecordingTvm Run(string script, params float[] inputs)
        {
            string tad = SaveCompiled(script);
            RecordingTvm vm = new RecordingTvm();
            foreach (float input in inputs)
                vm.Inputs.Enqueue(input);
            vm.Initialize();
            vm.Load(tad);
            vm.Run();
            return vm;
        }
    }
}

namespace Twiggery.Tests
{
    using System;
    using System.Diagnostics;
    using System.Text;

    public static class Programs
    {
        public static string Path(string file)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        /// <summary>
        /// Starts "mono program arguments" in a UTF-8 locale, with stdin closed after input.
        /// </summary>
        public static Process Start(string program, string arguments, string input = null, string registry = null, string directory = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path(program) + "\" " + arguments);
            if (null != directory)
                psi.WorkingDirectory = directory;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.StandardOutputEncoding = Encoding.UTF8;
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            if (null != registry)
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            Process process = Process.Start(psi);
            if (null != input)
                process.StandardInput.WriteLine(input);
            process.StandardInput.Close();
            return process;
        }

        /// <summary>
        /// Runs the program to its end, within a minute, and returns what it printed.
        /// </summary>
        public static string Run(string program, string arguments, string input = null, string directory = null)
        {
            using (Process process = Start(program, arguments, input, null, directory))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(program + " " + arguments);
                }
                return output.Result;
            }
        }
    }
}
