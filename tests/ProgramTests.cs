/*
 * Checks Program.Main's help paths: the tool list when no tool is named, and the chosen tool's
 * usage on an unknown option, a missing value or a value that doesn't convert.
 */
using Xunit;

namespace ToolboxOne.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WithoutATool_ListsEachToolAndFails()
        {
            var run = new ToolRun().Main("SLEET");
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Dsio\tRun Dsio Test (author: Pat)", run.Output);
            Assert.Contains("RefCapacitor\tCapacitance test (author: Dana)", run.Output);
        }

        /// <summary>
        /// -y with no value ends the arguments, and "fifty" fails to convert. --device has no short
        /// name, so its usage line begins with --device.
        /// </summary>
        [Theory]
        [InlineData("Dsio", "--bogus", "-p, --topology\tSpecify the topology file name (CSV)")]
        [InlineData("RefCapacitor", "-y", "-y, --frequency\tFrequency used for test in kHz")]
        [InlineData("RefCapacitor", "-y fifty", "--device\t")]
        public void BadOption_PrintsTheToolsUsageAndFails(string tool, string options, string optionLine)
        {
            var run = new ToolRun().Main(("SLEET -t " + tool + " " + options).Split(' '));
            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Specific Usage Example: ToolboxOne SLEET -t " + tool + " [", run.Output);
            Assert.Contains(optionLine, run.Output);
        }
    }
}
