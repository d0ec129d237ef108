/*
 * Holds the tool's one device connection: ConnectDevice opens it, DisconnectDevice closes it, and
 * CloseCommunicationDump appends the run's result to the dump file.
 */
using DigitizerTools.Common;
using NCPTransport;

namespace ToolboxOne.Common
{
    /// <summary>
    /// A tool that talks to one device over the NCP transport.
    /// </summary>
    public abstract class FirmwareToolBase : ToolExecutorBase
    {
        protected AccessNcpTransport _device;

        protected bool ConnectDevice(string deviceId, int generalPort, int unsolicitedPort, bool verbose, string dumpFileName)
        {
            _device = new AccessNcpTransport();
            if (_device.Open(deviceId, generalPort, unsolicitedPort, verbose, dumpFileName))
            {
                return true;
            }
            _log.Error($"Failed to connect to device {deviceId}");
            // Cleared on failure so a later DisconnectDevice has nothing to close.
            _device = null;
            return false;
        }

        protected void DisconnectDevice()
        {
            // Closing drops the transport's dump file name, so no later frame is appended.
            _device?.Close();
            _device = null;
        }

        protected void CloseCommunicationDump(int result, CommunicationDump dump)
        {
            dump.Close(result);
        }
    }
}
