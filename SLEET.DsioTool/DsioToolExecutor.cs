/*
 * Runs the DSIO test as a firmware tool. ConfigSpecificOptions stores the parsed options, and
 * Execute then uses them in order: it opens a communication dump, connects to the device with that
 * dump, and runs SLEETToolsDsioTest.DsioTest. Disconnect and dump closing run whether or not the
 * connection or the test succeeded. The SLEET error code is returned as an int.
 */
using System;
using DigitizerTools.Common;
using NCPTransport;
using NLog;
using SLEETTools.Common;
using TelmetryInfra;
using ToolboxOne.Common;

namespace SLEET.DsioTool
{
    public class DsioToolExecutor : FirmwareToolBase
    {
        private const string TEST_NAME_DSIO = "DSIO";
        private DsioToolOption _options;
        public override string Author() => "Pat";
        public override string ToolDescription => "Run Dsio Test";


        protected override void ConfigSpecificOptions(object option)
        {
            // Execute reads _options without a check, so this must run first and must be given a
            // DsioToolOption; the `as` cast gives null for any other type.
            _options = option as DsioToolOption;
        }

        protected override int Execute()
        {
            var res = SLEETErrorCodes.SLEET_ERR_OK;
            var toolDsioTest = new SLEETToolsDsioTest();

            //init communication dump
            var communicationDump = new CommunicationDump(_telemetryClient) { TestName = TEST_NAME_DSIO };
            // The dump file name is passed to ConnectDevice so that the device traffic is recorded
            // under it.
            var dumpFile = communicationDump.SetDumpFileName();

            if (!ConnectDevice(_options.DeviceID, _options.GeneralPort, _options.UnsolicitedPort, _options.Verbose, dumpFile))
            {
                // When the connection fails, no test runs and this code is the result.
                res = SLEETErrorCodes.SLEET_ERR_MISSING_ARG_2;
            }
            else
            {
                try
                {
                    res = toolDsioTest.DsioTest(ref _device, _options.TopologyFileName, _options.LimitsFileName, _options.OutFileName, _options.EntityIndex);
                }
                catch (Exception ex)
                {
                    // Exceptions from the test become SLEET_ERR_OTHER, so the disconnect and dump
                    // close below still run.
                    res = SLEETErrorCodes.SLEET_ERR_OTHER;
                    _log.Fatal($"Exception thrown: {ex}");
                    _telemetryClient.TrackException(ex);
                }
            }

            // This runs on both paths, including after a failed connection.
            DisconnectDevice();

            CloseCommunicationDump((int)res, communicationDump);

            _log.Info($"Dsio Test completed with result: {res}");
            return (int)res;
        }
    }
}
