/*
 * Runs one capacitance test run against a connected device and returns its result as an integer
 * status code. The framework passes the parsed options to ConfigSpecificOptions and then calls
 * Execute. Execute copies those options into the test's parameters, opens a communication dump,
 * connects to the device and runs the measurement. It then disconnects, closes the dump with the
 * final status and logs whether the run passed.
 */
using System;
using DigitizerTools.Common;
using ToolboxOne.Common;
using SLEETTools.Common;

namespace SLEET.RefCapacitorTestTool
{
    public class RefCapacitorTestToolExecutor : FirmwareToolBase
    {
        private const string TEST_NAME_REF_CAPS = "REF_CAPS";

        /// <summary>
        /// Set only by ConfigSpecificOptions; Execute reads it with no null check, so it must be
        /// set before Execute runs.
        /// </summary>
        private RefCapacitorTestToolOption _options;

        public override string Author()
        {
            return "Dana";
        }

        public override string ToolDescription
        {
            get { return "Capacitance test"; }
        }

        /// <summary>
        /// Configures tool's settings. Should be overridden for each tool
        /// </summary>
        protected override void ConfigSpecificOptions(object option)
        {
           // The 'as' cast leaves _options null for any other option type, and Execute would then
           // throw before it connects.
           _options = option as RefCapacitorTestToolOption;
        }

        /// <summary>
        /// Executes the required functionality of the RefCapacitorTest.
        /// </summary>
        protected override int Execute()
        {

            SLEETErrorCodes status;
            // The names differ between the two types: DefaultResistorKohm becomes RefResistorKohm
            // and TestFrequency becomes FrequencyKhz. These are the base resistor and the
            // frequency used in the capacitance formula.
            SLEETToolsRefCapTest.UserParams paramsForTest = new SLEETToolsRefCapTest.UserParams()
            {
                OutFileName = _options.OutFileName,
                EntityIndex = _options.EntityIndex,
                SpecDownLimit = _options.SpecDownLimit,
                SpecUpLimit = _options.SpecUpLimit,
                TestResistorKohm = _options.TestResistorKohm,
                RefResistorKohm = _options.DefaultResistorKohm,
                FrequencyKhz = _options.TestFrequency,
                TopologyFileName = _options.TopologyFileName,
                RefAntSpecDownLimit = _options.RefAntSpecDownLimit,
                RefAntSpecUpLimit = _options.RefAntSpecUpLimit,
            };
            SLEETToolsRefCapTest capacitorTest = new SLEETToolsRefCapTest(paramsForTest);

            // The dump file name is created before connecting because it is passed to
            // ConnectDevice, which puts the connection traffic into the same capture.
            var commCapture = new CommunicationDump(_telemetryClient) { TestName = TEST_NAME_REF_CAPS };
            var dumpFileName = commCapture.SetDumpFileName();

            // Connect to Device
            // ----------------------
            if (!ConnectDevice(_options.DeviceID, _options.GeneralPort, _options.UnsolicitedPort, _options.Verbose, dumpFileName))
            {
                // When the connection fails the measurement is skipped, and this status is what
                // gets logged and returned.
                status = SLEETErrorCodes.ErrorPortConnectionFailed;
            }
            else
            {
                // Measure values.
                // ----------------------
                try
                {
                    status = capacitorTest.PerformTest(ref _device);
                }
                catch (Exception ex)
                {
                    // Any exception from the test, including a missing topology entry, becomes
                    // ErrorFatal instead of leaving the method.
                    status = SLEETErrorCodes.ErrorFatal;
                    _log.Fatal($"Exception thrown: {ex}");
                    _telemetryClient.TrackException(ex);
                }
            }

            // Runs on every path, including after a failed connection, and the final status is
            // handed to the dump before the log line is written.
            DisconnectDevice();
            CloseCommunicationDump((int)status, commCapture);

            if (status != SLEETErrorCodes.ErrorNone)
            {
                _log.Error("Capacitance test failed with error: " + status.ToString());
            }
            else
            {
                _log.Info("Capacitance test completed successfully ");
            }

            // ErrorNone is the only status that counts as a pass; the enum's integer value is what
            // the caller receives.
            return (int)status;
        }
    }
}
