/*
 * Loads topology text from a temporary file and checks the parsed rows, the derived ayalon fields,
 * the shared scale and rows that don't parse.
 */
using System;
using System.IO;
using SLEETTools.Common;
using Xunit;

namespace ToolboxOne.Tests
{
    public class TopologyTests
    {
        private static SLEETSensorTopology Load(string text)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return new SLEETSensorTopology(file);
        }

        [Fact]
        public void Rows_GiveMappingAntennasAyalonsAndScale()
        {
            // The header row is skipped. Ayalon 0 has two antennas, and ayalons 0, 2 and 3 set
            // bits 1+4+8 = 0b1101.
            var topology = Load("Kind,AyalonID\nDsio,2,1,7\nAntenna,3,0,H,0\nAntenna,0,0,V,1\nAntenna,0,1,H,0\nScale,1.5\n");
            Assert.Equal(new[] { 0, 2, 3 }, topology.ayalonsList);
            Assert.Equal((2, 1, 7), (topology.dsioMapping[0].AyalonID, topology.dsioMapping[0].Asio, topology.dsioMapping[0].Dsio));
            var antenna = topology.topology[1];
            Assert.Equal((0, 0, "V", true), (antenna.AyalonID, antenna.PadNumber, antenna.Direction, antenna.IsRefAntenna));
            Assert.Equal(2, topology.TotalAntennasPerAyalon);
            Assert.Equal(0b1101, topology.ayalonsTopology);
            Assert.Equal(0b1000, SLEETSensorTopology.AyalonMapping(3));
            Assert.Equal(15, SLEETSensorTopology.ScaleValue(10));

            // A file with no Scale row resets the static scale to 1.
            Load("Dsio,0,0,1\n");
            Assert.Equal(10, SLEETSensorTopology.ScaleValue(10));
        }

        /// <summary>
        /// "x" fails int.Parse, and an Antenna row without IsRef lacks its fifth column.
        /// </summary>
        [Theory]
        [InlineData("Dsio,0,x,1\n")]
        [InlineData("Antenna,0,1,H\n")]
        public void BadRow_Throws(string text)
        {
            Assert.ThrowsAny<Exception>(() => Load(text));
        }
    }
}
