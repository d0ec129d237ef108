/*
 * Runs the RefCapacitor tool through Program.Main with the sample files and checks the report's
 * groups, the inclusive limits, a zero base reading, an ayalon the device has no readings for, and
 * a missing device file.
 */
using System.IO;
using System.Linq;
using SLEETTools.Common;
using Xunit;

namespace ToolboxOne.Tests
{
    public class RefCapacitorTests
    {
        private static ToolRun RunRefCap(ToolRun run, params string[] options) =>
            run.Main(new[] { "SLEET", "-t", "RefCapacitor", "-p", "topology.csv", "-o", "report.csv", "--device", "device.csv" }
                .Concat(options).ToArray());

        [Fact]
        public void DeviceWithinLimits_ReportsEachGroupAndPasses()
        {
            var run = RunRefCap(new ToolRun());
            Assert.Equal(0, run.ExitCode);
            var report = run.Read("report.csv");
            Assert.Contains("Reference antennas\nAyalon:Pad ,0:0  ,1:1 \nShort mv magnitude - base config, 100, 100\n" +
                "Short mv magnitude - 2k res, 200, 200\nCapacitance (pF), 115, 115\nSpec Limit Up, 440, 440\n" +
                "Spec Limit Down, 110, 110\nResult, P, P", report);
            Assert.Contains("Vertical Antennas\nAyalon:Pad ,0:1  ,1:0 ", report);
            Assert.Contains("Capacitance (pF), 74, 152", report);
            Assert.Contains("Horizontal Antennas", report);
        }

        /// <summary>
        /// With the reference capacitance at 115, -a 115 passes and -a 114 fails, so -a is the
        /// upper limit; -e 116 fails as the lower limit.
        /// </summary>
        [Theory]
        [InlineData("-a", "115", "Result, P, P", 0)]
        [InlineData("-a", "114", "Result, F, F", (int)SLEETErrorCodes.ErrorCapacitanceTestFailed)]
        [InlineData("-e", "116", "Result, F, F", (int)SLEETErrorCodes.ErrorCapacitanceTestFailed)]
        public void ReferenceLimits_AreInclusive(string option, string limit, string result, int exitCode)
        {
            var run = RunRefCap(new ToolRun(), option, limit);
            Assert.Equal(exitCode, run.ExitCode);
            Assert.StartsWith("Reference antennas", run.Read("report.csv"));
            // Only the reference section, before the vertical one, is checked.
            Assert.Contains(result, run.Read("report.csv").Split("Vertical")[0]);
        }

        [Fact]
        public void ZeroBaseReading_FailsTheLimits()
        {
            var run = new ToolRun();
            // Ayalon 0 pad 1, a vertical antenna, gets base reading 0 instead of 120, and its
            // capacitance is expected as 65535 instead of 74.
            run.Write("device.csv", run.Read("device.csv").Replace("ShortMv,0,100,120,150", "ShortMv,0,100,0,150"));
            RunRefCap(run);
            Assert.Equal((int)SLEETErrorCodes.ErrorCapacitanceTestFailed, run.ExitCode);
            Assert.Contains("Capacitance (pF), 65535, 152", run.Read("report.csv"));
        }

        [Fact]
        public void DeviceWithoutAnAyalonsReadings_FailsWithoutReport()
        {
            var run = new ToolRun();
            // Only ayalon 0 has readings, so the read for ayalon 1 finds no entry and the device
            // answers status 1. The tool is expected to stop before writing a report.
            run.Write("device.csv", "ShortMv,0,100,120,150\nShortMvRes,0,200,180,300\n");
            RunRefCap(run);
            Assert.Equal((int)SLEETErrorCodes.SLEET_ERR_OTHER, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(run.Dir, "report.csv")));
        }

        [Fact]
        public void MissingDevice_FailsToConnect()
        {
            var run = new ToolRun();
            // With no device file, the transport's Open fails.
            File.Delete(Path.Combine(run.Dir, "device.csv"));
            Assert.Equal((int)SLEETErrorCodes.ErrorPortConnectionFailed, RunRefCap(run).ExitCode);
        }
    }
}
