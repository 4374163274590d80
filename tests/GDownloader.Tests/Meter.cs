/*
 * Builds the meter folder that the FTDI class answers from, plus the 128-byte file headers and
 * 504-byte records that Probe decodes, each field written at a fixed offset into a zero-filled
 * array. Create sets METER_DIR for the whole process, so the assembly attribute turns off parallel
 * tests. AddSurvey chains five records in data and adds their header under files.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GDownloader.Tests
{
    /// <summary>
    /// Builds a stand-in meter in a temporary folder, and headers and records field by field.
    /// </summary>
    static class Meter
    {
        public static string Create()
        {
            // A fresh name on each call keeps tests from sharing a folder.
            string dir = Path.Combine(Path.GetTempPath(), "meter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            System.IO.File.WriteAllText(Path.Combine(dir, "sn"), "0012AB0C");
            System.IO.File.WriteAllText(Path.Combine(dir, "fw"), "2.15");
            Environment.SetEnvironmentVariable("METER_DIR", dir);
            return dir;
        }

        /// <summary>
        /// Throws if v runs past the end of b. A text longer than its slot overwrites the next
        /// field, so a name can hold at most 18 bytes before the locality at 20.
        /// </summary>
        static void Put(byte[] b, int at, byte[] v)
        {
            v.CopyTo(b, at);
        }

        static byte[] Text(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        public static byte[] Header(string name, byte type, short measTime, uint points, uint ptr, byte tideType, double lat, double lon, float alt, ushort tideCount, sbyte timeZone, string note = "loop 1")
        {
            byte[] h = new byte[128];
            h[1] = type;
            Put(h, 2, Text(name));
            Put(h, 20, Text("Prague"));
            Put(h, 40, Text(note));
            // BitConverter writes the numbers in the machine's byte order.
            Put(h, 60, BitConverter.GetBytes(measTime));
            Put(h, 62, BitConverter.GetBytes(points));
            Put(h, 70, BitConverter.GetBytes(ptr));
            Put(h, 74, BitConverter.GetBytes(0x12AB0Cu));
            Put(h, 78, Text("2.15"));
            Put(h, 86, Text("LG1-0007"));
            Put(h, 95, Text("14"));
            h[97] = 1;
            Put(h, 98, BitConverter.GetBytes((ushort)0xFFFF));
            h[100] = tideType;
            // Position and altitude are stored multiplied by tideCount, so a tideCount of 0 stores
            // zeros.
            Put(h, 101, BitConverter.GetBytes(lat * tideCount));
            Put(h, 109, BitConverter.GetBytes(lon * tideCount));
            Put(h, 117, BitConverter.GetBytes(alt * tideCount));
            Put(h, 121, BitConverter.GetBytes(tideCount));
            // The time zone is in quarter hours, so 8 means UTC+2.
            h[123] = (byte)timeZone;
            return h;
        }

        public static byte[] Record(DateTime t, string station, double gNominal, double def, uint next, float height = 0, double tide = 0, ushort duration = 300)
        {
            byte[] r = new byte[504];
            r[0] = (byte)'G';
            Put(r, 13, Text("5005.256N"));
            Put(r, 27, Text("01425.200E"));
            Put(r, 115, Text(station));
            Put(r, 137, BitConverter.GetBytes(height));
            Put(r, 141, BitConverter.GetBytes(gNominal));
            // The time is written as hour, minute, second, day, month and year less 2000, one byte
            // each.
            Put(r, 149, new byte[] { (byte)t.Hour, (byte)t.Minute, (byte)t.Second, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000) });
            Put(r, 159, BitConverter.GetBytes(def));
            Put(r, 179, BitConverter.GetBytes(duration));
            Put(r, 181, BitConverter.GetBytes(next));
            r[191] = 1;
            Put(r, 496, BitConverter.GetBytes(tide));
            return r;
        }

        public static void AddFile(string dir, int index, byte[] header)
        {
            System.IO.File.WriteAllBytes(Path.Combine(dir, "files", index.ToString()), header);
        }

        /// <summary>
        /// A relative survey in the file "data" from address 0: BASE, P1, P2, P3, BASE, 30 min apart.
        /// </summary>
        public static void AddSurvey(string dir, int index)
        {
            string[] stations = { "BASE", "P1", "P2", "P3", "BASE" };
            byte[] data = new byte[504 * stations.Length];
            for (int i = 0; i < stations.Length; i++)
            {
                double g = stations[i] == "BASE" ? 980000.5 : 9.99999999999e+11;
                // Record i starts at 504 * i, and its next pointer is the start of record i + 1.
                // The readings are 30 minutes apart, and def grows by 0.01 per record.
                Put(data, 504 * i, Record(new DateTime(2026, 6, 1, 8, 0, 0).AddMinutes(30 * i), stations[i], g, 0.01 * i, (uint)(504 * (i + 1)), 0.05f, 0.1));
            }
            System.IO.File.WriteAllBytes(Path.Combine(dir, "data"), data);
            // 5 points from address 0, with tide type 1 and a tide count of 2, so the stored
            // position is twice 50.0876, 14.42 and 250.
            AddFile(dir, index, Header("SURVEY" + index, 0x10, 300, (uint)stations.Length, 0, 1, 50.0876, 14.42, 250, 2, 8));
        }
    }
}
