using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SLEETTools.Common
{
    /// <summary>
    /// The sensor topology CSV that both tools read. Each row starts with its kind; rows of any
    /// other kind, such as a header, are skipped:
    ///   Dsio,AyalonID,Asio line 0-3,Dsio
    ///   Antenna,AyalonID,PadNumber,H|V,IsRef 0|1
    ///   Scale,factor
    /// </summary>
    public class SLEETSensorTopology
    {
        public class DsioEntry
        {
            public int AyalonID;
            public int Asio;
            public int Dsio;
        }

        public class sensortopology
        {
            public int AyalonID;
            public int PadNumber;
            public string Direction;
            public bool IsRefAntenna;
        }

        // The factor of the file loaded last, which ScaleValue applies.
        private static double _scale = 1;

        public List<DsioEntry> dsioMapping = new List<DsioEntry>();
        public List<sensortopology> topology = new List<sensortopology>();
        public List<int> ayalonsList;
        public int TotalAntennasPerAyalon;
        public byte ayalonsTopology;

        /// <summary>
        /// Throws when the file can't be read or a row doesn't parse.
        /// </summary>
        public SLEETSensorTopology(string fileName)
        {
            _scale = 1;
            foreach (var cols in File.ReadAllLines(fileName).Select(line => line.Split(',')))
            {
                switch (cols[0].Trim())
                {
                    case "Dsio":
                        dsioMapping.Add(new DsioEntry { AyalonID = int.Parse(cols[1]), Asio = int.Parse(cols[2]), Dsio = int.Parse(cols[3]) });
                        break;
                    case "Antenna":
                        topology.Add(new sensortopology
                        {
                            AyalonID = int.Parse(cols[1]),
                            PadNumber = int.Parse(cols[2]),
                            Direction = cols[3].Trim(),
                            IsRefAntenna = int.Parse(cols[4]) != 0,
                        });
                        break;
                    case "Scale":
                        _scale = double.Parse(cols[1], CultureInfo.InvariantCulture);
                        break;
                }
            }

            ayalonsList = dsioMapping.Select(x => x.AyalonID).Concat(topology.Select(x => x.AyalonID))
                .Distinct().OrderBy(x => x).ToList();
            TotalAntennasPerAyalon = topology.GroupBy(x => x.AyalonID).Select(g => g.Count()).DefaultIfEmpty(0).Max();
            ayalonsTopology = (byte)ayalonsList.Aggregate(0, (bits, id) => bits | AyalonMapping(id));
        }

        public static byte AyalonMapping(int ayalonID)
        {
            return (byte)(1 << ayalonID);
        }

        public static double ScaleValue(double raw)
        {
            return raw * _scale;
        }
    }
}
