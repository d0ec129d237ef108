using System.Runtime.InteropServices;

namespace DigitizerTools.Common
{
    public enum DSIO : byte
    {
        NotConnected = 0xFF,
    }
}

namespace DigitizerTools.Common.Structs
{
    /// <summary>
    /// The expected ASIO of each SIO slot: 8 ayalons of 4 SSI lines each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SioReDirection
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ExpectedAsio;
    }

    /// <summary>
    /// The payload of the DSIO test command, laid out as it goes over the wire.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DsioTestPayload
    {
        public byte testType;
        public byte firstBadSio;
        public byte numberOfBadSio;
        public SioReDirection sioReDir;
    }
}
