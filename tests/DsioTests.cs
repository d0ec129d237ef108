/*
 * Runs the Dsio tool through Program.Main against the sample topology and device files, checking
 * the exit code, the report and the dump for a matching device, a changed slot, a missing device
 * file and a topology with no Dsio rows.
 */
using System.IO;
using System.Linq;
using SLEETTools.Common;
using Xunit;

namespace ToolboxOne.Tests
{
    public class DsioTests
    {
        private static ToolRun RunDsio(ToolRun run, string device = "device.csv", string topology = "topology.csv") =>
            run.Main("SLEET", "-t", "Dsio", "-p", topology, "-o", "report.csv", "--device", device);

        [Fact]
        public void MatchingDevice_Passes()
        {
            var run = RunDsio(new ToolRun());
            Assert.Equal(0, run.ExitCode);
            var lines = run.Read("report.csv").Split('\n');
            // The header row holds 32 fields after its first, one for each SIO slot.
            Assert.Equal(32, lines[0].Split(',').Length - 1);
            Assert.StartsWith("Dsio Mapping Verification Test Response,3,1,0,2,7,5,4,6,255,", lines[1]);
            Assert.EndsWith("Dsio Test Passed", lines.Last(l => l.Trim() != ""));
            var dump = File.ReadAllText(Directory.GetFiles(run.Dir, "DSIO_*.dump").Single());
            // The frame is opcode 31 and entity 00, then the request: test type 01, first bad SIO
            // 00, count 00, then the expected ASIO of slots 0 to 3.
            Assert.Contains("TX 31 00 01 00 00 03 01 00 02", dump);
            Assert.EndsWith("Result 0\n", dump);
        }

        [Fact]
        public void ChangedSlot_FailsWithItsIndex()
        {
            var run = new ToolRun();
            // Slot 5 reads 9 where the matching device reads 5, so the test expects first bad
            // index 5 and one bad SIO.
            run.Write("device.csv", "Dsio,3,1,0,2,7,9,4,6\n");
            RunDsio(run);
            Assert.Equal((int)SLEETErrorCodes.SLEET_ERR_DSIO_TEST_SIO_INDEX_FAIL, run.ExitCode);
            var report = run.Read("report.csv");
            Assert.Contains("Index of first Bad SIO,5\n  Number of Bad SIOs,1\n", report);
            Assert.EndsWith("Dsio Test Failed\n", report);
        }

        [Fact]
        public void MissingDevice_FailsWithoutReport()
        {
            var run = RunDsio(new ToolRun(), device: "none.csv");
            Assert.Equal((int)SLEETErrorCodes.SLEET_ERR_MISSING_ARG_2, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(run.Dir, "report.csv")));
        }

        [Fact]
        public void TopologyWithoutDsioRows_FailsWithoutReport()
        {
            var run = new ToolRun();
            run.Write("antennas.csv", "Antenna,0,0,V,1\n");
            RunDsio(run, topology: "antennas.csv");
            Assert.Equal((int)SLEETErrorCodes.SLEET_ERR_ARGUMENT, run.ExitCode);
            Assert.False(File.Exists(Path.Combine(run.Dir, "report.csv")));
        }
    }
}
