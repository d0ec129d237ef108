using System;
using System.Runtime.InteropServices;
using DigitizerTools.Common.Structs;
using NCPTransport;

namespace SLEETTools.Common
{
    /// <summary>
    /// The SLEET commands, sent to one entity of the device over NCP.
    /// </summary>
    public static class SLEETWrapperNcpMessagesApi
    {
        private const byte DSIO_MAPPING_TEST_CMD = 0x31;
        private const byte READ_REFERENCE_VALUES_CMD = 0x32;

        [Flags]
        public enum EReadRefTypes : byte
        {
            ErReferenceShortMV = 0x01,
            ErReferenceResistor = 0x02,
        }

        /// <summary>
        /// Sends the payload and puts the payload that the device returns back into it.
        /// </summary>
        public static SLEETErrorCodes SendDsioMappingTestCmd(ref AccessNcpTransport device, ref DsioTestPayload payload,
            ref byte respondingEntity, byte entityIndex)
        {
            var request = new byte[Marshal.SizeOf(typeof(DsioTestPayload))];
            var handle = GCHandle.Alloc(request, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(payload, handle.AddrOfPinnedObject(), false);
                var status = device.SendCommand(entityIndex, DSIO_MAPPING_TEST_CMD, request, out var response, out respondingEntity);
                Array.Copy(response, request, request.Length);
                payload = Marshal.PtrToStructure<DsioTestPayload>(handle.AddrOfPinnedObject());
                return status == 0 ? SLEETErrorCodes.SLEET_ERR_OK : SLEETErrorCodes.SLEET_ERR_OTHER;
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Reads the reference values of the antennas of the ayalon whose bit ayalonMapping holds:
        /// one ushort for each antenna, in pad order.
        /// </summary>
        public static SLEETErrorCodes SendReadReferenceValuesCmd(ref AccessNcpTransport device, byte ayalonsTopology,
            byte ayalonMapping, byte channelIndex, ref ushort[] values, out byte ayalonConfigBitMap, byte entityIndex,
            byte readRefsBitMap)
        {
            var status = device.SendCommand(entityIndex, READ_REFERENCE_VALUES_CMD,
                new[] { ayalonsTopology, ayalonMapping, channelIndex, readRefsBitMap }, out var response, out _);
            ayalonConfigBitMap = 0;
            if (status != 0)
            {
                return SLEETErrorCodes.SLEET_ERR_OTHER;
            }
            ayalonConfigBitMap = response[0];
            Buffer.BlockCopy(response, 1, values, 0, Math.Min(2 * values.Length, response.Length - 1));
            return SLEETErrorCodes.ErrorNone;
        }
    }
}
