/*
 * Runs one script file on a shared TVM and prints how many milliseconds loading and running it
 * took. With no arguments the path comes from a prompt, with one argument it is that argument, and
 * with more an error is printed and the path stays empty so nothing runs.
 */
using System;
using Twiggery;

namespace css
{
    class Program
    {
        static TVM tvm = new TVM();

        static void Main(string[] args)
        {
            string path = string.Empty;
            if (args.Length == 0)
            {
                Console.Out.WriteLine("Twiggery Virtual Machine .NET Shell");
                Console.Out.WriteLine("Copyright 2008 - 2010 Example Studio");
                Console.Out.Write("File>");
                path = Console.In.ReadLine();
            }
            else if (args.Length == 1)
            {
                path = args[0];
            }
            else
            {
                Console.Out.WriteLine("无效参数.");
            }

            // An empty path, from bad arguments or a blank answer at the prompt, skips execution.
            if (path != "")
            {
                try
                {
                    // Without it the first CALL fails on a null plugin table; css loads no plugins.
                    TVM.ClearPlugins();
                    tvm.Initialize();
                    // The timer starts after Initialize, so only Load and Run are measured.
                    int start = Environment.TickCount;
                    tvm.Load(path);
                    tvm.Run();
                    int end = Environment.TickCount;
                    int span = end - start;
                    Console.Out.WriteLine("脚本执行共耗时: {0}", span);
                }
                catch (Exception exc)
                {
                    // Any failure in Initialize, Load or Run is reported only by its message.
                    Console.Out.WriteLine(exc.Message);
                }
            }

        }
    }
}
