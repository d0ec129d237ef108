/*
 * Runs a two-phase DSIO mapping test on a device and writes a report to a file and the console.
 * DsioTest reads the sensor topology and sends a mapping command (testType 0x00). It then fills
 * the payload's ExpectedAsio bytes with the DSIO expected for each Ayalon and SSI line and sends a
 * verification command (testType 0x01). The first failure found decides the overall result. The
 * two instance fields are recomputed from the topology on every call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using DigitizerTools.Common;
using DigitizerTools.Common.Structs;
using NCPTransport;
using NLog;
using SLEETTools.Common;
using TelmetryInfra;

namespace SLEET.DsioTool
{
    public class SLEETToolsDsioTest
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private static readonly HostTelemetryClient _telemetryClient = new HostTelemetryClient(Assembly.GetCallingAssembly());


        /// <summary>
        /// Starts at 4 but is overwritten in DsioTest by the count derived from the topology.
        /// </summary>
        private int _numberOfSsiLinesPerAyalon = MAX_NUMBER_OF_SSI_LINES_PER_AYALON;
        private const int MAX_NUMBER_OF_SSI_LINES_PER_AYALON = 4;
        /// <summary>
        /// Maps each flat SSI-line slot to its Ayalon index, for example 0,0,0,0,1,1,1,1 for two
        /// Ayalons with four lines each.
        /// </summary>
        int[] _aySsiLinesMapping;

        private static void WriteLineToFileAndConsole(StreamWriter f, string str)
        {
            f.WriteLine(str);
            Console.WriteLine(str);
        }

        public SLEETErrorCodes DsioTest(ref AccessNcpTransport device, string topologyFileName, string limitsFileName,
            string outFileName, byte entityIndex = 0)
        {
            var res = SLEETErrorCodes.SLEET_ERR_OK;
            var totalRes = SLEETErrorCodes.SLEET_ERR_OK;
            var reportBuilder = new StringBuilder();

            try
            {

                var sensorTopology = new SLEETSensorTopology(topologyFileName);

                // If the topology has no mapping entries, this is 0 and the division below throws;
                // the catch then returns SLEET_ERR_ARGUMENT.
                var numberOfAyalons = sensorTopology.dsioMapping.Select(x => x.AyalonID).Distinct().Count();
                // Integer division of entries by distinct Ayalons: 8 entries over 2 Ayalons gives
                // 4, and 7 over 2 gives 3.
                _numberOfSsiLinesPerAyalon = sensorTopology.dsioMapping.Select(x => x.AyalonID)
                        .Count() / numberOfAyalons;
                // Sized by ayalonsList.Count, which need not equal the distinct Ayalon count taken
                // from dsioMapping.
                _aySsiLinesMapping = new int[sensorTopology.ayalonsList.Count * _numberOfSsiLinesPerAyalon];

                int mappingOffset = 0;
                for (int ayalonIndex = 0; ayalonIndex < sensorTopology.ayalonsList.Count; ayalonIndex++)
                {
                    Array.Copy(Enumerable.Repeat(ayalonIndex, _numberOfSsiLinesPerAyalon).ToArray(), 0, _aySsiLinesMapping,
                        mappingOffset, _numberOfSsiLinesPerAyalon);
                    mappingOffset += _numberOfSsiLinesPerAyalon;
                }

                byte respondingEntity = 0;
                var dsioTestPayload = new DsioTestPayload();
                // One byte per slot, sized by the marshalled size of SioReDirection.
                dsioTestPayload.sioReDir.ExpectedAsio = new byte[Marshal.SizeOf(typeof(SioReDirection))];
                dsioTestPayload.firstBadSio = 0;
                dsioTestPayload.numberOfBadSio = 0;
                dsioTestPayload.testType = 0x00;

                // The payload is passed by ref, so the device's response fills ExpectedAsio and
                // the bad-SIO fields that the report prints next.
                res = SLEETWrapperNcpMessagesApi.SendDsioMappingTestCmd(ref device, ref dsioTestPayload, ref respondingEntity, entityIndex);

                reportBuilder.AppendFormat("Dsio Mapping test Response,{0}\n",
                    string.Join(",", dsioTestPayload.sioReDir.ExpectedAsio));

                if (res != SLEETErrorCodes.SLEET_ERR_OK)
                {
                    reportBuilder.AppendFormat("  Index  of first Bad SIO, {0}\n", dsioTestPayload.firstBadSio);
                    reportBuilder.AppendFormat("  Number of Bad SIOs,{0}\n", dsioTestPayload.numberOfBadSio);

                    // Only the first failure is kept; totalRes is still OK at this point, so it
                    // becomes MAPPING_FAIL.
                    totalRes = totalRes == SLEETErrorCodes.SLEET_ERR_OK
                        ? SLEETErrorCodes.SLEET_ERR_DSIO_TEST_MAPPING_FAIL
                        : totalRes;
                }


                //expected SIO of the rest of the Dsio in the payload 
                for (int i = 0; i < dsioTestPayload.sioReDir.ExpectedAsio.Length; i++)
                {
                    // Every slot is first reset to NotConnected, so slots with no topology entry
                    // keep that value.
                    dsioTestPayload.sioReDir.ExpectedAsio[i] = (byte)DSIO.NotConnected;
                }

                int nextByteToUpdate = 0;
                for (int ayalonIndex = 0; ayalonIndex < numberOfAyalons; ayalonIndex++)
                {
                    for (int ssiLine = 0; ssiLine < MAX_NUMBER_OF_SSI_LINES_PER_AYALON; ssiLine++)
                    {
                        var entries = sensorTopology.dsioMapping.Where(x =>
                            x.AyalonID == sensorTopology.ayalonsList[ayalonIndex] && x.Asio == ssiLine).ToList();
                        // A missing entry still advances the index, which keeps every later slot
                        // at its fixed position.
                        if (!entries.Any())
                        {
                            nextByteToUpdate += 1;
                        }
                        else
                        {
                            // When several entries match the same Ayalon and line, the first one
                            // wins.
                            dsioTestPayload.sioReDir.ExpectedAsio[nextByteToUpdate] = (byte)entries[0].Dsio;
                            nextByteToUpdate += 1;
                        }
                    }
                }

                // The bad-SIO counters are cleared so the verification response isn't mixed with
                // values from the first command.
                dsioTestPayload.firstBadSio = 0;
                dsioTestPayload.numberOfBadSio = 0;
                dsioTestPayload.testType = 0x01;
                res = SLEETWrapperNcpMessagesApi.SendDsioMappingTestCmd(ref device, ref dsioTestPayload, ref respondingEntity, entityIndex);
                reportBuilder.AppendFormat("Dsio Mapping Verification Test Response,{0}\n",
                    string.Join(",", dsioTestPayload.sioReDir.ExpectedAsio));

                // A verification failure is labelled here only when the device reports bad SIOs.
                // Other failing codes reach the overall result at the final assignment instead.
                if (res != SLEETErrorCodes.SLEET_ERR_OK && dsioTestPayload.numberOfBadSio != 0)
                {
                    reportBuilder.AppendFormat("  Index of first Bad SIO,{0}\n", dsioTestPayload.firstBadSio);
                    reportBuilder.AppendFormat("  Number of Bad SIOs,{0}\n", dsioTestPayload.numberOfBadSio);

                    totalRes = totalRes == SLEETErrorCodes.SLEET_ERR_OK
                        ? SLEETErrorCodes.SLEET_ERR_DSIO_TEST_SIO_INDEX_FAIL
                        : totalRes;
                }


                // With no earlier failure, the last response code becomes the result, so a
                // verification error with zero bad SIOs still fails the test.
                totalRes = totalRes == SLEETErrorCodes.SLEET_ERR_OK ? res : totalRes;
            }
            catch (Exception ex)
            {
                // Any exception from the topology reading or the commands returns immediately, and
                // no report file is written.
                _log.Error(ex);
                res = SLEETErrorCodes.SLEET_ERR_ARGUMENT;
                _telemetryClient.TrackException(ex);
                return res;
            }

            try
            {
                // StreamWriter creates the file or overwrites an existing one.
                using (var writer = new StreamWriter(outFileName))
                {

                    //report final result
                    reportBuilder.Append(totalRes == SLEETErrorCodes.SLEET_ERR_OK
                        ? "\n Dsio Test Passed"
                        : "\nDsio Test Failed");

                    // The whole report goes out in a single call; its lines are separated by the
                    // "\n" characters inside the text.
                    WriteLineToFileAndConsole(writer, reportBuilder.ToString());

                }

            }
            catch (Exception ex)
            {
                // A failure to write the report replaces the test result.
                totalRes = SLEETErrorCodes.SLEET_ERR_ARGUMENT;
                _log.Info(ex);
                _telemetryClient.TrackException(ex);
            }

            // Returns the first failure, as the report does, or SLEET_ERR_ARGUMENT when the report
            // can't be written.
            return totalRes;
        }
    }
}
