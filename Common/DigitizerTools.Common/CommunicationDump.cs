using System;
using System.IO;
using TelmetryInfra;

namespace DigitizerTools.Common
{
    /// <summary>
    /// The file of one run's frames: the transport appends each frame it sends and receives, and
    /// closing the dump appends the run's result code.
    /// </summary>
    public class CommunicationDump
    {
        private readonly HostTelemetryClient _telemetryClient;
        private string _fileName;

        public CommunicationDump(HostTelemetryClient telemetryClient)
        {
            _telemetryClient = telemetryClient;
        }

        public string TestName { get; set; }

        /// <summary>
        /// A new file name in the working directory, e.g. DSIO_20261213_181500.dump.
        /// </summary>
        public string SetDumpFileName()
        {
            _fileName = $"{TestName}_{DateTime.Now:yyyyMMdd_HHmmss}.dump";
            return _fileName;
        }

        public void Close(int result)
        {
            try
            {
                File.AppendAllText(_fileName, $"Result {result}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                _telemetryClient.TrackException(ex);
            }
        }
    }
}
