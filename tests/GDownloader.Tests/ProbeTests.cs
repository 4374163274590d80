/*
 * Drives each Probe exchange over an FTDI opened on the folder from Meter.Create, which Dispose
 * deletes. The folder's files decide each reply, so a test sets up its case before opening: adding
 * survey files, creating off, or deleting sn and fw. A failed call shows up as an empty string,
 * Int32.MaxValue, null, false or 1, depending on the call.
 */
using System;
using System.IO;
using FTD2XX_NET;
using Xunit;

namespace GDownloader.Tests
{
    public class ProbeTests : IDisposable
    {
        readonly Probe probe = new Probe();
        readonly string dir = Meter.Create();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static FTDI Open()
        {
            FTDI device = new FTDI();
            // The device opens only when METER_DIR names an existing folder with no file named off
            // in it.
            device.OpenByIndex(0);
            return device;
        }

        [Fact]
        public void InfoAndClockExchanges()
        {
            FTDI device = Open();
            Assert.Equal("12AB0C", probe.GetSN(device));
            Assert.Equal("2.15", probe.GetFwVersion(device));
            Assert.True(probe.SynchronizeTime(device));
            // An FTDI that was never opened drops the frame, so synchronising fails.
            Assert.False(probe.SynchronizeTime(new FTDI()));
            // The clock file records 2000 plus the year byte that was sent, so this checks that
            // the current year went out.
            Assert.Contains("." + DateTime.Now.Year + " ", System.IO.File.ReadAllText(Path.Combine(dir, "clock")));
        }

        [Fact]
        public void FileHeadersAndRecords()
        {
            Meter.AddSurvey(dir, 7);
            Meter.AddFile(dir, 3, Meter.Header("ABS", 0x20, 1500, 0, 0, 0, 0, 0, 0, 0, 0, "12"));
            FTDI device = Open();
            int count = 0;
            int[] indexes = new int[78];
            File[] files = probe.GetFileHeaders(device, ref count, ref indexes);
            Assert.Equal(2, count);
            Assert.Equal(new[] { 3, 7 }, indexes[0..2]);
            Assert.Equal("ABS_point12", files[0].GetFilename());
            Assert.Equal("SURVEY7", files[1].GetFilename());
            Assert.Equal(5u, files[1].GetPointsCount());

            // Address 504 is the second record, P1, whose next pointer is 1008. Type 0 reads 24526
            // bytes instead of 504.
            DataPoint point = probe.GetDataPoint(device, 504, 0x10);
            Assert.Equal("P1", point.station_id);
            Assert.Equal(504u * 2, point.NextPointer);
            Assert.Equal(504, point.raw_data.Length);
            Assert.Equal(24526, probe.GetDataPoint(device, 504, 0).raw_data.Length);
        }

        [Fact]
        public void DeleteAndPowerOffAnswerWithStatus()
        {
            Meter.AddSurvey(dir, 7);
            FTDI device = Open();
            Assert.True(probe.DeleteFile(device, 7));
            // The meter answers status 1 for a file it no longer has, so the second delete returns
            // false.
            Assert.False(probe.DeleteFile(device, 7));
            Assert.Equal(0, probe.GetNumOfFiles(device));
            Assert.True(probe.PowerOff(device));
            Assert.False(Open().IsOpen);
        }

        [Fact]
        public void BootLoaderWritesReadsAndStarts()
        {
            FTDI device = Open();
            byte[] rom = new byte[256];
            for (int i = 0; i < rom.Length; i++)
                rom[i] = (byte)i;
            Assert.Equal(0, probe.EraseMemory(device));
            // Flash that is all 0xFF makes the meter refuse to start the program.
            Assert.False(probe.ExecuteMainProgram(device));
            Assert.Equal(0, probe.WriteData(device, rom, 128));
            // A reply is 3 header bytes, 128 data bytes and the check byte, so the data sits at 3
            // to 130.
            byte[] reply = new byte[132];
            Assert.Equal(0, probe.ReadData(device, ref reply, 128));
            Assert.Equal(rom[128..256], reply[3..131]);
            // Address 0 was never written, so it reads as 0xFF.
            Assert.Equal(0, probe.ReadData(device, ref reply, 0));
            Assert.All(reply[3..131], b => Assert.Equal(0xFF, b));
            Assert.True(probe.ExecuteMainProgram(device));
        }

        [Fact]
        public void ClosedPortFails()
        {
            System.IO.File.WriteAllText(Path.Combine(dir, "off"), "");
            // With the off file present the port never opens, and every frame goes unanswered.
            FTDI device = Open();
            int count = 0;
            int[] indexes = new int[78];
            byte[] rom = new byte[132];
            Assert.Equal("", probe.GetSN(device));
            Assert.Equal("", probe.GetFwVersion(device));
            Assert.Equal(Int32.MaxValue, probe.GetNumOfFiles(device));
            Assert.Null(probe.GetFileHeaders(device, ref count, ref indexes));
            Assert.Null(probe.GetDataPoint(device, 0, 0x10));
            Assert.False(probe.DeleteFile(device, 1));
            Assert.False(probe.PowerOff(device));
            Assert.Equal(1, probe.EraseMemory(device));
            Assert.Equal(1, probe.WriteData(device, rom, 0));
            Assert.Equal(1, probe.ReadData(device, ref rom, 0));
        }

        [Fact]
        public void WrongReplyCodeFails()
        {
            // A meter that does not answer leaves the request's own code in the buffer.
            System.IO.File.Delete(Path.Combine(dir, "sn"));
            System.IO.File.Delete(Path.Combine(dir, "fw"));
            FTDI device = Open();
            Assert.Equal("", probe.GetSN(device));
            Assert.Equal("", probe.GetFwVersion(device));
            // A reply left over from another exchange is taken for this one's.
            byte[] request = { 0x65, 0, 0, 0x65 };
            uint written = 0;
            // The off file that this request writes does not close the device, because IsOpen is
            // set only when opening.
            device.Write(request, 4, ref written);
            Assert.Equal(Int32.MaxValue, probe.GetNumOfFiles(device));
            device.Write(request, 4, ref written);
            Assert.False(probe.DeleteFile(device, 1));
            // This file-count request leaves a 6-byte reply queued ahead of the record that
            // GetDataPoint asks for.
            device.Write(new byte[] { 0x60, 0, 0, 0x60 }, 4, ref written);
            Assert.Null(probe.GetDataPoint(device, 0, 0x10));
        }
    }
}
