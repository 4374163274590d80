/*
 * Command-line entry for the meter: checks the arguments, answers "set" from the user settings
 * without the meter, and otherwise opens the first FTDI device, runs one command and closes the
 * device even if the command throws. Run handles single-call commands directly and, for list and
 * download, reads the file headers first. Download walks each file's readings, applies tide and
 * drift corrections and writes a tab-separated text file. Exit codes are 0 for success, 1 for
 * failure, 2 for bad usage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using FTD2XX_NET;
using GDownloader.Properties;

namespace GDownloader
{
    /// <summary>
    /// The start: runs one job a command against the meter at FTDI index 0.
    /// </summary>
    partial class Initializer
    {
        static readonly string[] Commands = { "info", "sync", "list", "download", "delete", "poweroff", "upgrade", "set" };

        internal static int Main(string[] args)
        {
            // Rejects an unknown command, delete or upgrade without a further argument, and
            // download or delete with any non-integer argument. Download with no indexes passes,
            // since All is true on an empty sequence.
            if (args.Length == 0 || !Commands.Contains(args[0])
                || (args[0] == "delete" || args[0] == "upgrade") && args.Length < 2
                || (args[0] == "download" || args[0] == "delete") && !args.Skip(1).All(a => int.TryParse(a, out _)))
            {
                Console.WriteLine("Usage: GDownloader info | sync | list | download [INDEX...] | delete INDEX... | poweroff | upgrade FILE | set [NAME [VALUE]]");
                return 2;
            }
            // set needs only the settings, so it runs before a meter is looked for.
            if (args[0] == "set")
                return Set(args);

            FTDI device = new FTDI();
            device.OpenByIndex(0);
            // Success is judged by IsOpen, not by the status OpenByIndex returns.
            if (!device.IsOpen)
            {
                Console.WriteLine("No meter found.");
                return 1;
            }
            try
            {
                return Run(new Probe(), device, args);
            }
            finally
            {
                device.Close();
            }
        }

        static int Run(Probe probe, FTDI device, string[] args)
        {
            switch (args[0])
            {
                case "info":
                    string sn = probe.GetSN(device), fw = probe.GetFwVersion(device);
                    Console.WriteLine("Serial number: " + sn);
                    Console.WriteLine("Firmware: " + fw);
                    // info succeeds only when both serial number and firmware came back non-empty.
                    return sn != "" && fw != "" ? 0 : 1;
                case "sync":
                    bool synchronized = probe.SynchronizeTime(device);
                    Console.WriteLine(synchronized ? "The meter took the time." : "The meter did not take the time.");
                    return synchronized ? 0 : 1;
                case "poweroff":
                    bool off = probe.PowerOff(device);
                    Console.WriteLine(off ? "The meter is powering off." : "The meter did not take the power-off.");
                    return off ? 0 : 1;
                case "delete":
                    int failed = 0;
                    // Each index is tried even after a failure; any failed delete makes the exit
                    // code 1.
                    foreach (int index in args.Skip(1).Select(int.Parse))
                    {
                        bool deleted = probe.DeleteFile(device, index);
                        Console.WriteLine("File {0} {1}.", index, deleted ? "deleted" : "not deleted");
                        failed += deleted ? 0 : 1;
                    }
                    return failed == 0 ? 0 : 1;
                case "upgrade":
                    // The image name is taken relative to UpgradeDirectory; Path.Combine returns
                    // args[1] unchanged when it is rooted. System.IO.File is spelled out because
                    // File here is the meter file class.
                    string image = Path.Combine(Settings.Default.UpgradeDirectory, args[1]);
                    if (!System.IO.File.Exists(image))
                    {
                        Console.WriteLine("No such file: " + image);
                        return 1;
                    }
                    return new AutoUpdate().Upgrade(probe, device, System.IO.File.ReadAllBytes(image)) ? 0 : 1;
            }

            // list and download fall through to here. fileIndexes pairs with files by position. A
            // null result with count 0 means an empty meter and counts as success.
            int count = 0;
            int[] fileIndexes = new int[78];
            File[] files = probe.GetFileHeaders(device, ref count, ref fileIndexes);
            if (files == null)
            {
                Console.WriteLine(count == 0 ? "No files." : "Reading the file list failed.");
                return count == 0 ? 0 : 1;
            }
            if (args[0] == "list")
            {
                for (int i = 0; i < files.Length; i++)
                    Console.WriteLine("{0}\t{1}\t0x{2:X2}\t{3}\t{4} s x {5}\t{6}\t{7}", fileIndexes[i], files[i].GetFilename(), files[i].GetMeasType(), files[i].GetPointsCount(), files[i].GetMeasTime(), files[i].GetMeasRepetitions(), files[i].GetLocality(), files[i].GetNote());
                return 0;
            }

            // download
            int result = 0;
            List<int> wanted = args.Skip(1).Select(int.Parse).ToList();
            // Requested indexes not paired with a header are reported and set the exit code to 1,
            // but the other files still download. Take(files.Length) keeps unpaired slots of the
            // 78-entry array out of the check.
            foreach (int index in wanted.Where(w => !fileIndexes.Take(files.Length).Contains(w)))
            {
                Console.WriteLine("File {0} is not on the meter.", index);
                result = 1;
            }
            // An empty request downloads every file. A repeated index downloads only once, because
            // the loop runs over the files rather than the request.
            for (int i = 0; i < files.Length; i++)
                if ((wanted.Count == 0 || wanted.Contains(fileIndexes[i])) && !Download(probe, device, files[i]))
                    result = 1;
            return result;
        }

        /// <summary>
        /// Fetches a file's readings, corrects them for tide and drift and writes them to
        /// DownloadDirectory, with the raw records too when exportBinFiles is on.
        /// </summary>
        static bool Download(Probe probe, FTDI device, File file)
        {
            Settings settings = Settings.Default;
            byte type = (byte)(settings.exportBinFiles ? 0 : 0x10);
            UInt32 address = file.GetDataAddress();
            // Each reading's address comes from the one read before it, starting at the header's
            // data address. A failed read abandons the file before anything is written.
            for (int i = 0; i < file.GetPointsCount(); i++)
            {
                DataPoint point = probe.GetDataPoint(device, address, type);
                if (point == null)
                {
                    Console.WriteLine("{0}: reading {1} at address {2} failed.", file.GetFilename(), i + 1, address);
                    return false;
                }
                file.AddDataPoint(point);
                address = file.GetNextDataAddr();
            }
            List<DataPoint> data = file.GetData();
            // Tide runs before drift because drift subtracts each reading's tide_correction. With
            // no readings both are skipped, and the text holds only header lines.
            if (data.Count > 0)
            {
                file.ReCalculate_Tide_Corrections();
                file.Calculate_Drift_Corrections(settings.splines);
            }

            // Invariant culture writes '.' as the decimal separator on every machine.
            CultureInfo inv = CultureInfo.InvariantCulture;
            UTM utm = new UTM();
            utm.Ellipsoid_Name_index = settings.Elipsoide;
            List<string> lines = new List<string>();
            lines.Add("# Locality: " + file.GetLocality());
            lines.Add("# Note: " + file.GetNote());
            lines.Add(string.Format(inv, "# Control unit: SN {0}, firmware {1}", file.GetSN_CU(), file.GetFW_CU()));
            lines.Add(string.Format(inv, "# Probe: {0}, SN {1}, firmware {2}", file.Get_Probe_ID(), file.GetSN_Probe(), file.GetFW_Probe()));
            lines.Add(string.Format(inv, "# Measuring time: {0} s x {1}", file.GetMeasTime(), file.GetMeasRepetitions()));
            lines.Add(string.Format(inv, "# Tide: type {0}, latitude {1}, longitude {2}, altitude {3}", file.GetTideType(), file.GetTideLat(), file.GetTideLon(), file.GetTideAlt()));
            lines.Add(string.Format(inv, "# Time zone: {0} quarter hours", file.GetTimeZone()));
            lines.Add("# Audio note: " + (file.GetContainsAudioNote() ? "yes" : "no"));
            lines.Add("# Date time\tStation\t" + (settings.useUtm ? "Northing\tEasting" : "Latitude\tLongitude") + "\tg nominal\tReading\tHeight correction\tTide correction\tDrift correction");
            for (int i = 0; i < data.Count; i++)
            {
                // Stored coordinates become degrees, then UTM when useUtm is set, and are written
                // in the order the conversion returns them.
                double[] position = { utm.LatLon_To_Deg(data[i].latitude), utm.LatLon_To_Deg(data[i].longitude) };
                if (settings.useUtm)
                    position = utm.LatLon_To_UTM(position[0], position[1]);
                // GetCorrection_Drift(i) matches data[i] because the drift array has one entry per
                // reading, in the order added.
                lines.Add(string.Format(inv, "{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", data[i].Date_Time, data[i].station_id, position[0], position[1], data[i].g_nominal, data[i].def, data[i].height_correction, data[i].tide_correction, file.GetCorrection_Drift(i)));
            }

            // An empty DownloadDirectory writes into the working directory; CreateDirectory does
            // nothing if the directory exists.
            if (settings.DownloadDirectory != "")
                Directory.CreateDirectory(settings.DownloadDirectory);
            string name = Path.Combine(settings.DownloadDirectory, file.GetFilename());
            System.IO.File.WriteAllLines(name + ".txt", lines);
            Console.WriteLine("{0}.txt: {1} readings.", name, data.Count);
            if (settings.exportBinFiles)
            {
                // The .bin file is the header bytes followed by each reading's raw_data, in order.
                System.IO.File.WriteAllBytes(name + ".bin", file.GetBinHeader().Concat(data.SelectMany(p => p.raw_data)).ToArray());
                Console.WriteLine("{0}.bin: {1} readings.", name, data.Count);
            }
            return true;
        }

        /// <summary>
        /// Lists the user's settings, shows one, or converts a value to the setting's type and
        /// saves it.
        /// </summary>
        static int Set(string[] args)
        {
            Settings settings = Settings.Default;
            if (args.Length == 1)
            {
                foreach (SettingsProperty property in settings.Properties.Cast<SettingsProperty>().OrderBy(p => p.Name))
                    Console.WriteLine("{0} = {1}", property.Name, settings[property.Name]);
                return 0;
            }
            SettingsProperty setting = settings.Properties[args[1]];
            if (setting == null)
            {
                Console.WriteLine("Unknown setting: " + args[1]);
                return 1;
            }
            if (args.Length > 2)
            {
                try
                {
                    // The text is converted to the setting's own type, so "set splines true"
                    // stores a bool. Only format and overflow errors are reported, and the value
                    // is saved only after a successful conversion.
                    settings[setting.Name] = Convert.ChangeType(args[2], setting.PropertyType, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    Console.WriteLine("{0} takes a {1}, not {2}.", setting.Name, setting.PropertyType.Name, args[2]);
                    return 1;
                }
                settings.Save();
            }
            // Shows the value after any change, so "set NAME" alone just prints it.
            Console.WriteLine("{0} = {1}", setting.Name, settings[setting.Name]);
            return 0;
        }
    }
}
