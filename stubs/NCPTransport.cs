// Stand-in for the NCP transport library together with the SLEET device at its far end. No port is
// opened: the device ID is the path of a CSV file that holds the simulated device's state, and the
// device answers the two commands that SLEETWrapperNcpMessagesApi sends. Device file rows:
//   Dsio,<slot0>,<slot1>,...          its real DSIO mapping (slots the row lacks are 0xFF)
//   ShortMv,<AyalonID>,<pad0>,...     short-mV readings of the ayalon's antennas, base configuration
//   ShortMvRes,<AyalonID>,<pad0>,...  the same with the test resistor
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using TelmetryInfra;

namespace NCPTransport
{
    public class AccessNcpTransport
    {
        // The opcodes and the resistor bit of SLEETWrapperNcpMessagesApi.
        private const byte DSIO_MAPPING_TEST_CMD = 0x31;
        private const byte READ_REFERENCE_VALUES_CMD = 0x32;
        private const byte ER_REFERENCE_RESISTOR = 0x02;
        private const int SIO_SLOTS = 32;

        private readonly HostTelemetryClient _telemetryClient = new HostTelemetryClient(typeof(AccessNcpTransport).Assembly);
        private readonly byte[] _dsioMapping = Enumerable.Repeat((byte)0xFF, SIO_SLOTS).ToArray();
        private readonly Dictionary<int, ushort[]> _shortMv = new Dictionary<int, ushort[]>();
        private readonly Dictionary<int, ushort[]> _shortMvRes = new Dictionary<int, ushort[]>();
        private bool _verbose;
        private string _dumpFileName;

        /// <summary>
        /// Fails when the device file doesn't exist. The ports are taken and not used.
        /// </summary>
        public bool Open(string deviceId, int generalPort, int unsolicitedPort, bool verbose, string dumpFileName)
        {
            if (!File.Exists(deviceId))
            {
                return false;
            }
            _verbose = verbose;
            _dumpFileName = dumpFileName;
            foreach (var cols in File.ReadAllLines(deviceId).Select(line => line.Split(',')))
            {
                switch (cols[0].Trim())
                {
                    case "Dsio":
                        for (int i = 1; i < cols.Length; i++)
                        {
                            _dsioMapping[i - 1] = byte.Parse(cols[i]);
                        }
                        break;
                    case "ShortMv":
                        _shortMv[int.Parse(cols[1])] = cols.Skip(2).Select(ushort.Parse).ToArray();
                        break;
                    case "ShortMvRes":
                        _shortMvRes[int.Parse(cols[1])] = cols.Skip(2).Select(ushort.Parse).ToArray();
                        break;
                }
            }
            return true;
        }

        public void Close()
        {
            _dumpFileName = null;
        }

        /// <summary>
        /// Sends one command frame to the entity and returns the device's status; response holds the
        /// payload of the answer.
        /// </summary>
        public byte SendCommand(byte entityIndex, byte opcode, byte[] request, out byte[] response, out byte respondingEntity)
        {
            Trace("TX", new[] { opcode, entityIndex }.Concat(request));
            byte status = opcode == DSIO_MAPPING_TEST_CMD ? DsioMappingTest(request, out response)
                : opcode == READ_REFERENCE_VALUES_CMD ? ReadReferenceValues(request, out response)
                : Unknown(out response);
            respondingEntity = entityIndex;
            Trace("RX", new[] { status, respondingEntity }.Concat(response));
            return status;
        }

        // Request: testType, firstBadSio, numberOfBadSio, then the slots of ExpectedAsio. Type 0
        // reads the mapping; any other type verifies the slots against it.
        private byte DsioMappingTest(byte[] request, out byte[] response)
        {
            response = (byte[])request.Clone();
            if (request[0] == 0)
            {
                Array.Copy(_dsioMapping, 0, response, 3, SIO_SLOTS);
                return 0;
            }
            var bad = Enumerable.Range(0, SIO_SLOTS).Where(i => request[3 + i] != _dsioMapping[i]).ToList();
            response[1] = (byte)bad.FirstOrDefault();
            response[2] = (byte)bad.Count;
            return (byte)(bad.Count == 0 ? 0 : 1);
        }

        // Request: ayalonsTopology, ayalonMapping, channelIndex, readRefsBitMap. Answer: the bitmap
        // of the ayalons it holds readings for, then one little-endian ushort for each antenna.
        private byte ReadReferenceValues(byte[] request, out byte[] response)
        {
            var readings = (request[3] & ER_REFERENCE_RESISTOR) != 0 ? _shortMvRes : _shortMv;
            if (!readings.TryGetValue(BitOperations.TrailingZeroCount(request[1]), out var values))
            {
                return Unknown(out response);
            }
            response = new byte[1 + 2 * values.Length];
            response[0] = (byte)readings.Keys.Sum(ayalon => 1 << ayalon);
            Buffer.BlockCopy(values, 0, response, 1, 2 * values.Length);
            return 0;
        }

        private static byte Unknown(out byte[] response)
        {
            response = new byte[0];
            return 1;
        }

        private void Trace(string direction, IEnumerable<byte> frame)
        {
            var line = $"{direction} {BitConverter.ToString(frame.ToArray()).Replace('-', ' ')}";
            if (_verbose)
            {
                Console.WriteLine(line);
            }
            if (_dumpFileName == null)
            {
                return;
            }
            try
            {
                File.AppendAllText(_dumpFileName, line + Environment.NewLine);
            }
            catch (Exception ex)
            {
                _telemetryClient.TrackException(ex);
            }
        }
    }
}
