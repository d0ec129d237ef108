/*
 * Parser reads these attributes by reflection, setting each property to its DefaultValue before
 * applying the given arguments.
 */
using CommandLineLocal;

namespace SLEETTools.Common
{
    /// <summary>
    /// The options that every SLEET tool takes beside its own.
    /// </summary>
    public class SLEETOptionBase
    {
        /// <summary>
        /// Cast to byte because the parser sets the default as given, and a boxed int can't be set
        /// on a byte property.
        /// </summary>
        [Option('s', "entity-index", DefaultValue = (byte)(0),
        HelpText = "Index of the device entity to test")]
        public byte EntityIndex { get; set; }

        [Option("device", HelpText = "ID of the device to connect to")]
        public string DeviceID { get; set; }

        [Option("verbose", HelpText = "Print each frame sent to and received from the device")]
        public bool Verbose { get; set; }

        [Option("general-port", DefaultValue = 6000,
        HelpText = "NCP general port of the device")]
        public int GeneralPort { get; set; }

        [Option("unsolicited-port", DefaultValue = 6001,
        HelpText = "NCP unsolicited port of the device")]
        public int UnsolicitedPort { get; set; }

        /// <summary>
        /// This is not an option; Program prints it above the usage lines when parsing fails.
        /// </summary>
        public virtual string SpecificHelp { get; set; }
    }
}
