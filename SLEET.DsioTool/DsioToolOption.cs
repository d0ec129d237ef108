/*
 * Command-line options for the Dsio tool. Three CSV file paths default to files in the current
 * working directory. The help text is fixed to a usage example.
 */
using CommandLineLocal;
using SLEETTools.Common;

namespace SLEET.DsioTool
{
    public class DsioToolOption : SLEETOptionBase
    {
        private string _SpecificHelp = @"Specific Usage Example: ToolboxOne SLEET -t Dsio " +
        "[-p] [value] [-l] [value] [-o] [value] [-s] [value] " +
        "[--device] [value] [--verbose]";

        public override string SpecificHelp
        {
            get { return _SpecificHelp; }
            // The getter always returns the fixed text. The setter ignores the assigned value and
            // copies the fixed text into the base property, so the help can't be replaced.
            set { base.SpecificHelp = _SpecificHelp; }
        }


        /// <summary>
        /// Relative defaults such as ".\\topology.csv" resolve against the process's working
        /// directory, not the executable's folder.
        /// </summary>
        [Option('p', "topology", DefaultValue = ".\\topology.csv",
            HelpText = "Specify the topology file name (CSV)")]
        public string TopologyFileName{ get; set; }

        [Option('l', "limits", DefaultValue = ".\\MapsTestThresholds.csv",
            HelpText = "Specify the limits file name (CSV)")]
        public string LimitsFileName { get; set; }

        [Option('o', "outfile", DefaultValue = ".\\ReportDsio.csv",
            HelpText = "Specify a file name to save the report")]
        public string OutFileName { get; set; }
    }
}
