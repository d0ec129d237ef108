using System;
using System.IO;
using Xunit;

// The tools share the console, the working directory and the topology's scale.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ToolboxOne.Tests
{
    /// <summary>
    /// Runs ToolboxOne's Main in a new working directory that holds the sample files of stubs/.
    /// </summary>
    internal sealed class ToolRun
    {
        public readonly string Dir = Directory.CreateTempSubdirectory("sleet").FullName;
        public string Output;
        public int ExitCode;

        public ToolRun()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "topology.csv"), Path.Combine(Dir, "topology.csv"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "device.csv"), Path.Combine(Dir, "device.csv"));
        }

        public string Read(string name) => File.ReadAllText(Path.Combine(Dir, name));

        public void Write(string name, string text) => File.WriteAllText(Path.Combine(Dir, name), text);

        public ToolRun Main(params string[] args)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Environment.CurrentDirectory = Dir;
            try
            {
                ExitCode = Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            Output = output.ToString();
            return this;
        }
    }
}
