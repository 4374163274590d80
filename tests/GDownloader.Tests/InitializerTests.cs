/*
 * Runs Initializer.Main with command-line arguments against a meter folder, which Meter.Create
 * makes for each test and Dispose deletes, and checks the exit code and the console text. Run
 * swaps Console.Out for a StringWriter and restores it in finally, so a Main that throws still
 * leaves the console as it was. Exit code 2 means usage, 1 a failed step and 0 success.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace GDownloader.Tests
{
    /// <summary>
    /// Each command as a user runs it, against a stand-in meter made in a temporary folder.
    /// </summary>
    public class InitializerTests : IDisposable
    {
        readonly string dir = Meter.Create();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static (int, string) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (Initializer.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void UsageAndNoMeter()
        {
            Assert.Equal(2, Run().Item1);
            Assert.Equal(2, Run("bogus").Item1);
            Assert.Equal(2, Run("delete").Item1);
            // With METER_DIR naming a folder that does not exist, OpenByIndex finds no meter.
            Environment.SetEnvironmentVariable("METER_DIR", Path.Combine(dir, "none"));
            Assert.Equal((1, "No meter found.\n"), Run("info"));
        }

        [Fact]
        public void Info()
        {
            // The sn file holds 0012AB0C, and the serial number is printed in hex without the
            // leading zeros.
            Assert.Equal((0, "Serial number: 12AB0C\nFirmware: 2.15\n"), Run("info"));
        }

        [Fact]
        public void Sync()
        {
            Assert.Equal((0, "The meter took the time.\n"), Run("sync"));
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "clock")));
        }

        [Fact]
        public void List()
        {
            Assert.Equal((0, "No files.\n"), Run("list"));
            Meter.AddSurvey(dir, 7);
            // A single tab-separated line built from the header that AddSurvey writes.
            Assert.Equal((0, "7\tSURVEY7\t0x10\t5\t300 s x 1\tPrague\tloop 1\n"), Run("list"));
        }

        /// <summary>
        /// A meter with the survey file 7, and the settings that a download reads.
        /// </summary>
        string Downloads(string useUtm, string exportBinFiles)
        {
            Meter.AddSurvey(dir, 7);
            string target = Path.Combine(dir, "downloads");
            // set stores each value in Properties.Settings.Default, where the download reads it.
            Run("set", "DownloadDirectory", target);
            Run("set", "useUtm", useUtm);
            Run("set", "exportBinFiles", exportBinFiles);
            Run("set", "Elipsoide", "52");
            return target;
        }

        [Fact]
        public void Download()
        {
            string target = Downloads("False", "False");
            Assert.Equal(0, Run("download").Item1);
            string[] lines = System.IO.File.ReadAllLines(Path.Combine(target, "SURVEY7.txt"));
            Assert.Equal(5, lines.Count(l => !l.StartsWith("#")));
            string[] first = lines.First(l => !l.StartsWith("#")).Split('\t');
            // 5005.256N reads as 50 degrees 5.256 minutes: 50 + 5.256 / 60 = 50.0876. In the same
            // way, 01425.200E gives 14.42. Then come g nominal, the first record's def of 0 and
            // its height correction of 0.05.
            Assert.Equal(new[] { "2026-06-01 08:00:00", "BASE", "50.0876", "14.42", "980000.5", "0", "0.05" }, first[0..7]);
            // The tide is recomputed for tide type 1, and the drift is BASE's reference value.
            Assert.Equal(-0.0374904, double.Parse(first[7], CultureInfo.InvariantCulture), 6);
            // 980000.5, less the height correction 0.05 and the tide -0.0374904, gives
            // 980000.48749.
            Assert.Equal(980000.48749, double.Parse(first[8], CultureInfo.InvariantCulture), 4);
            Assert.False(System.IO.File.Exists(Path.Combine(target, "SURVEY7.bin")));
        }

        [Fact]
        public void DownloadInUtmWithBinFiles()
        {
            string target = Downloads("True", "True");
            (int code, string output) = Run("download", "7", "9");
            Assert.Equal(1, code);
            Assert.Contains("File 9 is not on the meter.", output);
            string[] first = System.IO.File.ReadAllLines(Path.Combine(target, "SURVEY7.txt")).First(l => !l.StartsWith("#")).Split('\t');
            // With useUtm set, the third column holds a UTM coordinate in metres instead of
            // degrees.
            Assert.Equal(5548531.63, double.Parse(first[2], CultureInfo.InvariantCulture), 2);
            // 128 header bytes plus 5 records of 24526 bytes each make 122758 bytes.
            Assert.Equal(128 + 5 * 24526, new FileInfo(Path.Combine(target, "SURVEY7.bin")).Length);
        }

        [Fact]
        public void Delete()
        {
            Meter.AddSurvey(dir, 7);
            // A single failed deletion gives exit code 1 even though file 7 was deleted.
            Assert.Equal((1, "File 7 deleted.\nFile 9 not deleted.\n"), Run("delete", "7", "9"));
        }

        [Fact]
        public void PowerOff()
        {
            Assert.Equal((0, "The meter is powering off.\n"), Run("poweroff"));
            // Power-off leaves the file named off in the folder, so the next command finds no
            // meter.
            Assert.Equal(1, Run("info").Item1);
        }

        [Fact]
        public void Upgrade()
        {
            // In a 300-byte image with bytes 128 to 255 set to 0xFF, the middle one of the three
            // 128-byte blocks is blank, which leaves 2 blocks to write.
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            Array.Fill(image, (byte)0xFF, 128, 128);
            System.IO.File.WriteAllBytes(Path.Combine(dir, "fw.bin"), image);
            Run("set", "UpgradeDirectory", dir);
            Assert.Equal((0, "2 blocks written and checked.\n"), Run("upgrade", "fw.bin"));
            byte[] flash = System.IO.File.ReadAllBytes(Path.Combine(dir, "flash"));
            Assert.Equal(image, flash[0..300]);
            // The last block covers bytes 256 to 299 and is padded with 0xFF out to 384.
            Assert.All(flash[300..384], b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void UpgradeStopsAtTheFailedStep()
        {
            Run("set", "UpgradeDirectory", dir);
            Assert.Equal(1, Run("upgrade", "missing.bin").Item1);
            // An image without data writes no block, so the boot loader has no program to start.
            System.IO.File.WriteAllBytes(Path.Combine(dir, "empty.bin"), Enumerable.Repeat((byte)0xFF, 256).ToArray());
            Assert.Equal((1, "Starting the new program failed.\n"), Run("upgrade", Path.Combine(dir, "empty.bin")));
        }

        [Fact]
        public void Set()
        {
            // set with no name prints one line per setting, six in all.
            Assert.Equal(6, Run("set").Item2.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal((0, "Elipsoide = 52\n"), Run("set", "Elipsoide", "52"));
            Assert.Equal(52, Properties.Settings.Default.Elipsoide);
            // A value that does not parse for the setting is refused with exit code 1.
            Assert.Equal(1, Run("set", "Elipsoide", "north").Item1);
            Assert.Equal((1, "Unknown setting: nothing\n"), Run("set", "nothing", "1"));
        }
    }
}
