/*
 * Picks a tool by the third argument, parses the remaining arguments into that tool's own option
 * object and returns the tool's result as the exit code. An unknown tool or a bad option prints
 * help and returns 1.
 */
using System;
using System.Linq;
using CommandLineLocal;
using SLEET.DsioTool;
using SLEET.RefCapacitorTestTool;
using SLEETTools.Common;
using ToolboxOne.Common;

namespace ToolboxOne
{
    /// <summary>
    /// ToolboxOne SLEET -t &lt;Tool&gt; [options]: runs the tool and exits with its result.
    /// </summary>
    public static class Program
    {
        private static readonly (string Name, Func<ToolExecutorBase> Executor, Func<SLEETOptionBase> Options)[] Tools =
        {
            ("Dsio", () => new DsioToolExecutor(), () => new DsioToolOption()),
            ("RefCapacitor", () => new RefCapacitorTestToolExecutor(), () => new RefCapacitorTestToolOption()),
        };

        public static int Main(string[] args)
        {
            // When nothing matches, the result is a default tuple whose Name is null. The length
            // check sits in the predicate, so fewer than three arguments match no tool.
            var tool = Tools.FirstOrDefault(t => args.Length >= 3 && args[0] == "SLEET" && args[1] == "-t" && args[2] == t.Name);
            if (tool.Name == null)
            {
                Console.WriteLine("Usage: ToolboxOne SLEET -t <Tool> [options]");
                foreach (var t in Tools)
                {
                    // An executor is made here only to read its description and author.
                    var executor = t.Executor();
                    Console.WriteLine($"  {t.Name}\t{executor.ToolDescription} (author: {executor.Author()})");
                }
                return 1;
            }

            var options = tool.Options();
            // Skips the first three arguments, SLEET, -t and the tool name.
            if (!Parser.ParseArguments(args.Skip(3).ToArray(), options))
            {
                Console.WriteLine(options.SpecificHelp);
                foreach (var line in Parser.Usage(options))
                {
                    Console.WriteLine(line);
                }
                return 1;
            }
            return tool.Executor().Run(options);
        }
    }
}
