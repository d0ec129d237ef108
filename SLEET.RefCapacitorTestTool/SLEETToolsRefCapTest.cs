/*
 * Measures the capacitance of each antenna in a topology file and writes a pass/fail report.
 * PerformTest reads short mV magnitudes from every listed ayalon twice, once in base configuration
 * and once with the test resistor flag set. It pairs the two readings per antenna by ayalon ID and
 * pad number and converts each pair to picofarads. It then writes three report sections: reference
 * antennas, vertical antennas and horizontal antennas. Every section adds to one failure flag that
 * decides the returned status.
 */
using NCPTransport;
using NLog;
using SLEETTools.Common;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TelmetryInfra;

namespace SLEET.RefCapacitorTestTool
{
    public class SLEETToolsRefCapTest
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances, because it is static.
        /// </summary>
        private static readonly HostTelemetryClient _telemetryClient =
            new HostTelemetryClient(Assembly.GetCallingAssembly());
        /// <summary>
        /// Fixed at construction and read by the calculation, the limit checks and the file output.
        /// </summary>
        private readonly UserParams mParams;

        /// <summary>
        /// Plain field bag filled by the caller. The resistor values are in kohm and the frequency
        /// is in kHz; the conversion to ohm and Hz happens in CalcCapacitance.
        /// </summary>
        public class UserParams
        {
            public string TopologyFileName;
            public string OutFileName;
            public byte EntityIndex;
            public ushort TestResistorKohm;
            public ushort RefResistorKohm;
            public ushort FrequencyKhz;
            public ushort SpecUpLimit;
            public ushort SpecDownLimit;
            public ushort RefAntSpecUpLimit;
            public ushort RefAntSpecDownLimit;
        }

        /// <summary>
        /// Calculates the effective capacitance of a circuit 
        /// using the two short mV magnitude readings done with two differentresistor values.
        /// </summary>
        /// <returns>The calculated capacitance.</returns>
        /// <param name="val1">Short mV magnitude - reference reisor.</param>
        /// <param name="val2">Short mV magnitude - test resisor.</param>
        /// 
        private ushort CalcCapacitance(int val1, int val2)
        {
            try
            {
                // num is the squared ratio of the two readings. The result is C = sqrt((num - 1) /
                // (w^2 * Rref^2 - w^2 * Rtest^2 * num)), where w = 2*pi*f, f is in Hz and the
                // resistors are in ohm, and it is scaled by 1e12 to give pF.
                double num = Math.Pow((val2 / (double)val1), 2);
                double denom1 = Math.Pow(2 * Math.PI * mParams.FrequencyKhz * 1000, 2);
                // Example with the defaults (50 kHz, 48 k and 2 k) and readings 100 and 200: num =
                // 4 and denom1 ≈ 9.8696e10, so denom2 ≈ 2.2740e20 - 1.579e18 ≈ 2.2582e20. The
                // result is sqrt(3 / 2.2582e20) * 1e12 ≈ 115.26, which becomes 115 pF.
                double denom2 = denom1 * Math.Pow(mParams.RefResistorKohm * 1000, 2) - denom1 * Math.Pow(mParams.TestResistorKohm * 1000, 2) * num;
                // A zero base reading, or a ratio that leaves denom2 zero or negative, gives NaN or
                // infinity; it is reported as the largest value so that it fails the limits.
                double capacitance = Math.Sqrt((num - 1) / denom2) * 1e12;
                // The ushort cast truncates, so 115.26 becomes 115, and anything above 65535 is
                // capped at 65535.
                return capacitance <= ushort.MaxValue ? (ushort)capacitance : ushort.MaxValue;
            }
            catch (DivideByZeroException ex)
            {
                _log.Error("CalcCapcitance error - devide by zero");
                _telemetryClient.TrackException(ex);
                return 0;
            }
        }

        /// <summary>
        /// One report column: the two scaled readings, the capacitance derived from them and the
        /// topology entry that supplies the ayalon:pad label.
        /// </summary>
        private struct SensorData
        {
            public ushort RefValue;
            public ushort TestValue;
            public ushort CalculatedValue;
            public SLEETSensorTopology.sensortopology AntTopology;
        }

        private SensorData CreateSensorData(SLEETSensorTopology.sensortopology topology, ushort refVal, ushort testVal)
        {
            SensorData data = new SensorData()
            {
                RefValue = (ushort)SLEETSensorTopology.ScaleValue(refVal),
                TestValue = (ushort)SLEETSensorTopology.ScaleValue(testVal),
            };
            // The capacitance is computed from the scaled values, not the raw readings; the base
            // reading is the divisor in the ratio.
            data.CalculatedValue = CalcCapacitance(data.RefValue, data.TestValue);
            data.AntTopology = topology;
            return data;
        }

        /// <summary>
        /// Writes one report section in rows, with one column per antenna. The rows are the label,
        /// base reading, test reading, capacitance, upper limit, lower limit and P/F result. An
        /// empty list still writes the header and the row titles.
        /// </summary>
        private void WriteCSVFile(StreamWriter stream, string header, List<SensorData> capsData, bool isRefCapacitor, ref bool isTestFailed, bool writeToConsole = true)
        {
            ushort specUp, specDown;

            stream.WriteLine(header);
            if (writeToConsole)
            {
                Console.WriteLine(header);
            }

            StringBuilder sb = new StringBuilder();

            // This first row gives each column an ayalonID:pad label, in the same order as every
            // later row.
            sb.Append("Ayalon:Pad");
            foreach (var data in capsData)
            {
                sb.AppendFormat(" ,{0}:{1} ", data.AntTopology.AyalonID, data.AntTopology.PadNumber);
            }

            sb.AppendLine();
            sb.Append("Short mv magnitude - base config");
            foreach (var data in capsData)
            {
                sb.AppendFormat(", {0}", data.RefValue);
            }
            sb.AppendLine();
            sb.Append("Short mv magnitude - 2k res");
            foreach (var data in capsData)
            {
                sb.AppendFormat(", {0}", data.TestValue);
            }
            sb.AppendLine();
            sb.Append("Capacitance (pF)");
            foreach (var data in capsData)
            {
                sb.AppendFormat(", {0}", data.CalculatedValue);
            }
            specUp = mParams.SpecUpLimit;
            specDown = mParams.SpecDownLimit;
            // Only the reference antenna section switches to the RefAnt limits; the other sections
            // keep SpecUp/SpecDown.
            if (isRefCapacitor)
            {
                specUp = mParams.RefAntSpecUpLimit;
                specDown = mParams.RefAntSpecDownLimit;
            }
            sb.AppendLine();
            sb.Append("Spec Limit Up");
            foreach (var data in capsData)
            {
                sb.AppendFormat(", {0}", specUp);
            }
            sb.AppendLine();
            sb.Append("Spec Limit Down");
            foreach (var data in capsData)
            {
                sb.AppendFormat(", {0}", specDown);
            }
            sb.AppendLine();
            sb.Append("Result");
            foreach (var data in capsData)
            {
                string result = "P";
                // Values equal to either limit pass; for example, with limits 0..440, 440 gives P
                // and 441 gives F.
                if (specUp < data.CalculatedValue || specDown > data.CalculatedValue)
                {
                    result = "F";
                    // The flag is only ever set to true here, never reset, so a failure in any
                    // section makes the whole test fail.
                    isTestFailed = true;
                }
                sb.AppendFormat(", {0}", result);
            }
            stream.Write(sb.ToString());
            // The builder leaves the last row without a line end, so the first WriteLine ends that
            // row and the other two leave blank lines before the next section.
            stream.WriteLine();
            stream.WriteLine();
            stream.WriteLine();

            if (writeToConsole)
            {
                Console.WriteLine(sb.ToString());
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
            }
        }
        public SLEETToolsRefCapTest(UserParams param)
        {
            mParams = param;
        }

        /// <summary>
        /// Gets reference values of short mv magnitude.
        /// </summary>
        /// <returns>The error code.</returns>
        /// <param name="device">Access to communication with device</param>
        /// <param name="hwConfig">SLEET topology configuration</param>
        /// <param name="refValues">Output param for ref values</param>
        /// <param name="useDefaultResValue">true - use 48kohm, false - use 2kohm</param>
        ///
        private SLEETErrorCodes GetReferenceValues(AccessNcpTransport device, SLEETSensorTopology hwConfig, 
            Dictionary<int, ushort[]> refValues, bool useDefaultResValue)
        {
            // Every read request uses channel 0.
            byte channelIndex = 0;
            // If ayalonsList is empty the loop never runs, and this ErrorFatal is returned, which
            // makes PerformTest stop.
            SLEETErrorCodes status = SLEETErrorCodes.ErrorFatal;
            byte ayalonConfigBitMap;
            byte readRefsBitMap = (byte)SLEETWrapperNcpMessagesApi.EReadRefTypes.ErReferenceShortMV;

            // The base reading requests only the short mV type; the test reading adds the resistor
            // flag to the same request.
            if (! useDefaultResValue)
            {
                readRefsBitMap = (byte)(SLEETWrapperNcpMessagesApi.EReadRefTypes.ErReferenceShortMV |
                    SLEETWrapperNcpMessagesApi.EReadRefTypes.ErReferenceResistor);
            }
            foreach(var ayalonID in hwConfig.ayalonsList)
            {
                ushort[] values = new ushort[hwConfig.TotalAntennasPerAyalon];

                status = SLEETWrapperNcpMessagesApi.SendReadReferenceValuesCmd(ref device, hwConfig.ayalonsTopology,
                                          SLEETSensorTopology.AyalonMapping(ayalonID), channelIndex, ref values, out ayalonConfigBitMap,
                                          mParams.EntityIndex, readRefsBitMap);
                // The first failing ayalon stops the loop and its status is returned, so entries
                // already stored may be only a partial set.
                if (status != SLEETErrorCodes.ErrorNone)
                {
                    break;
                }
                // A repeated ayalon ID overwrites its earlier array.
                refValues[ayalonID] = values;
            }
            return status;
        }

        /// <summary>
        /// Perform the capcitor test.
        /// Iterating over current ayalon topology - all antenna of specific type.
        /// </summary>
        /// <returns>The error code.</returns>
        /// <param name="device">Access to communication with device</param>
        /// 
        public SLEETErrorCodes PerformTest(ref AccessNcpTransport device, bool writeToConsole = true)
        {
            // Both dictionaries map ayalon ID to an array indexed by pad number, filled in the
            // same ayalonsList order.
            var sleetConfig = new SLEETSensorTopology(mParams.TopologyFileName);
            Dictionary<int, ushort[]> refShortMvRef = new Dictionary<int, ushort[]>();
            Dictionary<int, ushort[]> refShortMvTest = new Dictionary<int, ushort[]>();
            // The base read must succeed before the test read is attempted; either failure is
            // returned without writing a report.
            SLEETErrorCodes status = GetReferenceValues(device, sleetConfig, refShortMvRef, true); // read with 48kohm
            if (status != SLEETErrorCodes.ErrorNone)
            {
                return status;
            }
            status = GetReferenceValues(device, sleetConfig, refShortMvTest, false); // read with 2kohm
            if (status != SLEETErrorCodes.ErrorNone)
            {
                return status;
            }
            // The dictionary indexers throw KeyNotFoundException for an antenna whose ayalon was
            // not read, and this happens outside the try below, so the exception reaches the
            // caller.
            List<SensorData> refSensors = sleetConfig.topology.Where(ant => ant.IsRefAntenna).
                Select(x => CreateSensorData(x, refShortMvRef[x.AyalonID][x.PadNumber], refShortMvTest[x.AyalonID][x.PadNumber])).ToList();
            // Antennas that are not reference antennas and whose Direction is neither "V" nor "H"
            // are left out of every section.
            List<SensorData> vSensors = sleetConfig.topology.Where(ant => !ant.IsRefAntenna && (ant.Direction == "V")).
                Select(x => CreateSensorData(x, refShortMvRef[x.AyalonID][x.PadNumber], refShortMvTest[x.AyalonID][x.PadNumber])).ToList();
            List<SensorData> hSensors = sleetConfig.topology.Where(ant => !ant.IsRefAntenna && (ant.Direction == "H")).
                Select(x => CreateSensorData(x, refShortMvRef[x.AyalonID][x.PadNumber], refShortMvTest[x.AyalonID][x.PadNumber])).ToList();

            bool isTestFailed = false;
            // A failure to open or write the file returns the write error, which takes precedence
            // over any limit failure already recorded.
            try
            {
                using (StreamWriter sw = new StreamWriter(mParams.OutFileName))
                {
                    string header = "Reference antennas";
                    WriteCSVFile(sw, header, refSensors, true, ref isTestFailed, writeToConsole);
                    header = "Vertical Antennas";
                    WriteCSVFile(sw, header, vSensors, false, ref isTestFailed, writeToConsole);
                    header = "Horizontal Antennas";
                    WriteCSVFile(sw, header, hSensors, false,  ref isTestFailed, writeToConsole);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to Write to csv file: " + mParams.OutFileName);
                _telemetryClient.TrackException(ex);
                return SLEETErrorCodes.ErrorFailedWriteCapacitanceTestResultsToFile;
            }

            // When no antenna fails, status still holds ErrorNone from the second read.
            if (isTestFailed)
            {
                status = SLEETErrorCodes.ErrorCapacitanceTestFailed;
            }
            return status;
        }
    }
}
