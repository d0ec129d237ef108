/*
 * Declares the command-line options for the reference capacitor test, each with a short flag, a
 * long name and a default. The framework fills these properties from the arguments. The executor
 * then copies them into the test's parameters, so each default here is the value the test uses
 * when its flag is left out.
 */
using CommandLineLocal;
using DigitizerTools.Common;
using SLEETTools.Common;

namespace SLEET.RefCapacitorTestTool
{
    public class RefCapacitorTestToolOption : SLEETOptionBase
    {
        /// <summary>
        /// These limits are compared against capacitance in pF, the unit the calculation returns,
        /// and the check is inclusive at both ends.
        /// </summary>
        [Option('d', "spec-down-limit", DefaultValue = (ushort)(0),
        HelpText = "Spec down limit for calculated capacitance H/V channels")]
        public ushort SpecDownLimit { get; set; }

        [Option('u', "spec-up-limit", DefaultValue = (ushort)(440),
        HelpText = "Spec up limit for calculated capacitance H/V channels")]
        public ushort SpecUpLimit { get; set; }

        /// <summary>
        /// This pair applies only to the reference antenna section; vertical and horizontal
        /// antennas use the -d/-u limits.
        /// </summary>
        [Option('e', "ref-ant-spec-down-limit", DefaultValue = (ushort)(110),
        HelpText = "Spec down limit for calculated reference antena capacitance")]
        public ushort RefAntSpecDownLimit { get; set; }

        [Option('a', "ref-ant-spec-up-limit", DefaultValue = (ushort)(440),
        HelpText = "Spec up limit for calculated reference antena capacitance")]
        public ushort RefAntSpecUpLimit { get; set; }

        [Option('p', "topology", DefaultValue = ".\\topology.csv",
        HelpText = "Specify the topology file name (CSV)")]
        public string TopologyFileName { get; set; }

        /// <summary>
        /// The report always labels this reading "2k res", even when -k sets a different resistor
        /// value.
        /// </summary>
        [Option('k', "test-resistor-kohm", DefaultValue = (ushort)(2),
        HelpText = "Test resistor value in Kohm")]
        public ushort TestResistorKohm { get; set; }

        [Option('r', "default-resistor-kohm", DefaultValue = (ushort)(48),
        HelpText = "Default sistor value in Kohm")]
        public ushort DefaultResistorKohm { get; set; }

        /// <summary>
        /// The value is in kHz and is multiplied by 1000 in the formula, so the default 50 means
        /// 50000 Hz.
        /// </summary>
        [Option('y', "frequency", DefaultValue = (ushort)(50),
        HelpText = "Frequency used for test in kHz")]
        public ushort TestFrequency { get; set; }

        [Option('o', "outfile", DefaultValue = ".\\ReportRefCapTest.csv",
        HelpText = "Specify a file name to save the report")]
        public string OutFileName { get; set; }

        private string _SpecificHelp = "Specific Usage Example: ToolboxOne SLEET -t RefCapacitor [-d] [value] [-u] [value] [-e] [value] [-a] [value] [-p] [value] [-k] [value] [-r] [value] [-y] [value] [-o] [value] [-s] [value] [--device] [value] [--verbose]";
        public override string SpecificHelp
        {
            // Any value assigned is ignored, and the base always receives the fixed usage text.
            set { base.SpecificHelp = _SpecificHelp; }
            get { return _SpecificHelp; }
        }
    }
}
