using System;
using System.Collections.Generic;
using System.Linq;
using FTD2XX_NET;

namespace GDownloader
{
    /// <summary>
    /// Upgrades the meter's firmware through its boot loader: erase, write each block that holds
    /// data, read each written block back, then start the new program.
    /// </summary>
    partial class AutoUpdate
    {
        /// <summary>
        /// Writes a raw binary image padded with 0xFF to whole 128-byte blocks. Stops at the first
        /// step that fails and says which; returns true only when every step succeeded.
        /// </summary>
        public bool Upgrade(Probe probe, FTDI device, byte[] image)
        {
            byte[] romData = Enumerable.Repeat((byte)0xFF, (image.Length + 127) / 128 * 128).ToArray();
            image.CopyTo(romData, 0);
            if (probe.EraseMemory(device) != 0)
            {
                Console.WriteLine("Erasing the memory failed.");
                return false;
            }
            List<int> written = new List<int>();
            for (int addr = 0; addr < romData.Length; addr += 128)
            {
                if (!probe.ContainsData(romData, addr))
                    continue;
                if (probe.WriteData(device, romData, addr) != 0)
                {
                    Console.WriteLine("Writing the block at address 0x{0:X6} failed.", addr);
                    return false;
                }
                written.Add(addr);
            }
            byte[] reply = new byte[132];
            foreach (int addr in written)
                if (probe.ReadData(device, ref reply, addr) != 0 || !reply.Skip(3).Take(128).SequenceEqual(romData.Skip(addr).Take(128)))
                {
                    Console.WriteLine("Checking the block at address 0x{0:X6} failed.", addr);
                    return false;
                }
            if (!probe.ExecuteMainProgram(device))
            {
                Console.WriteLine("Starting the new program failed.");
                return false;
            }
            Console.WriteLine("{0} blocks written and checked.", written.Count);
            return true;
        }
    }
}
