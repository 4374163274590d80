// Stand-in for FTDI's FTD2XX_NET driver wrapper and the gravity meter behind it, which can't be
// had here. It holds only the members that GDownloader calls and plays the meter from the folder
// that the environment variable METER_DIR names: sn, fw, clock, files/<index>, data, flash, off.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FTD2XX_NET
{
    /// <summary>
    /// These methods return nothing, where the library's FTDI methods each return an FT_STATUS.
    /// Replies are built from the files in the METER_DIR folder, not read from a USB device.
    /// </summary>
    public class FTDI
    {
        private string dir;
        private List<byte> rx = new List<byte>();

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Finds the meter at index 0 when METER_DIR names a folder without a file "off".
        /// </summary>
        public void OpenByIndex(uint index)
        {
            dir = Environment.GetEnvironmentVariable("METER_DIR");
            IsOpen = index == 0 && dir != null && Directory.Exists(dir) && !File.Exists(Path.Combine(dir, "off"));
        }

        public void Close()
        {
            IsOpen = false;
            rx.Clear();
        }

        public void GetRxBytesAvailable(ref uint rxBytes)
        {
            rxBytes = (uint)rx.Count;
        }

        /// <summary>
        /// Takes up to count waiting bytes into the start of buffer.
        /// </summary>
        public void Read(byte[] buffer, uint count, ref uint read)
        {
            // Returns at once with only the bytes already queued. The library's Read instead waits
            // for count bytes until its read timeout.
            read = Math.Min(count, (uint)rx.Count);
            rx.CopyTo(0, buffer, 0, (int)read);
            rx.RemoveRange(0, (int)read);
        }

        /// <summary>
        /// Takes one request frame; a frame whose length or check byte is wrong gets no reply.
        /// </summary>
        public void Write(byte[] buffer, int count, ref uint written)
        {
            written = (uint)count;
            int len = buffer[1] * 256 + buffer[2];
            if (!IsOpen || count != len + 4 || buffer[3 + len] != Check(buffer, 3 + len))
                return;
            byte[] payload = Answer(buffer[0], buffer.Skip(3).Take(len).ToArray());
            if (payload == null)
                return;
            byte[] reply = new byte[payload.Length + 4];
            reply[0] = (byte)(buffer[0] | 0x80);
            reply[1] = (byte)(payload.Length >> 8);
            reply[2] = (byte)payload.Length;
            payload.CopyTo(reply, 3);
            reply[3 + payload.Length] = Check(reply, 3 + payload.Length);
            rx.AddRange(reply);
        }

        private static byte Check(byte[] frame, int count)
        {
            byte check = 0;
            for (int i = 0; i < count; i++)
                check ^= frame[i];
            return check;
        }

        private string MeterFile(string name)
        {
            return Path.Combine(dir, name);
        }

        private int[] FileIndexes()
        {
            if (!Directory.Exists(MeterFile("files")))
                return new int[0];
            return Directory.GetFiles(MeterFile("files")).Select(f => int.Parse(Path.GetFileName(f))).OrderBy(i => i).ToArray();
        }

        private byte[] Content(string name)
        {
            return File.Exists(MeterFile(name)) ? File.ReadAllBytes(MeterFile(name)) : new byte[0];
        }

        /// <summary>
        /// Bytes of a file's content from address on, 0xFF where the file has none.
        /// </summary>
        private static byte[] Bytes(byte[] content, int address, int count)
        {
            return Enumerable.Range(address, count).Select(i => i < content.Length ? content[i] : (byte)0xFF).ToArray();
        }

        private byte[] Answer(byte command, byte[] p)
        {
            switch (command)
            {
                case 0x20:
                    if (!File.Exists(MeterFile("sn")))
                        return null;
                    uint sn = Convert.ToUInt32(File.ReadAllText(MeterFile("sn")).Trim(), 16);
                    return new byte[] { (byte)(sn >> 24), (byte)(sn >> 16), (byte)(sn >> 8), (byte)sn };
                case 0x22:
                    if (!File.Exists(MeterFile("fw")))
                        return null;
                    return Encoding.ASCII.GetBytes(File.ReadAllText(MeterFile("fw")).Trim());
                case 0x23:
                    File.WriteAllText(MeterFile("clock"), string.Format("{0:D2}:{1:D2}:{2:D2} {3:D2}.{4:D2}.{5} UTC{6:+0;-0} quarter hours\n", p[0], p[1], p[2], p[3], p[4], 2000 + p[5], (sbyte)p[6]));
                    return new byte[] { 0 };
                case 0x60:
                    int count = FileIndexes().Length;
                    return new byte[] { (byte)(count >> 8), (byte)count, 0, 0, 0, 0 };
                case 0x61:
                    return FileIndexes().SelectMany(i => new byte[] { (byte)(i >> 8), (byte)i }).ToArray();
                case 0x66:
                    return FileIndexes().SelectMany(i => File.ReadAllBytes(Path.Combine(MeterFile("files"), i.ToString())).Take(128)).ToArray();
                case 0x63:
                    int address = (p[0] << 24) | (p[1] << 16) | (p[2] << 8) | p[3];
                    return Bytes(Content("data"), address, p[4] == 0 ? 24526 : 504);
                case 0x64:
                    string file = Path.Combine(MeterFile("files"), (p[0] * 256 + p[1]).ToString());
                    if (!File.Exists(file))
                        return new byte[] { 1 };
                    File.Delete(file);
                    return new byte[] { 0 };
                case 0x65:
                    File.WriteAllText(MeterFile("off"), "");
                    return new byte[] { 0 };
                case 0x45:
                    File.WriteAllBytes(MeterFile("flash"), new byte[0]);
                    return new byte[] { 0 };
                case 0x57:
                    int at = (p[0] << 16) | (p[1] << 8) | p[2];
                    byte[] flash = Content("flash");
                    flash = Bytes(flash, 0, Math.Max(at + 128, flash.Length));
                    Array.Copy(p, 3, flash, at, 128);
                    File.WriteAllBytes(MeterFile("flash"), flash);
                    return new byte[] { 0 };
                case 0x52:
                    return Bytes(Content("flash"), (p[0] << 16) | (p[1] << 8) | p[2], 128);
                case 0x58:
                    return new byte[] { (byte)(Content("flash").Any(b => b != 0xFF) ? 0 : 1) };
            }
            return null;
        }
    }
}
