/*
 * Drives a device over an FTDI serial link using a framed request and reply protocol. A request is
 * a command byte, a big-endian two-byte payload length, the payload and a checksum byte from the
 * shared Crc field. Checked replies begin with the command code plus 0x80, and longer replies give
 * their own payload size in bytes 1 and 2. GetFileHeaders chains GetNumOfFiles, GetFilesIndexes
 * and a header request, then decodes 128-byte headers with HeaderDecode. GetDataPoint fetches a
 * record that DataPointDecode unpacks with GetGPS_String and GetProbeStatus. The memory methods
 * move 128-byte blocks and report numeric status codes.
 */
using System;
using System.Text;
using FTD2XX_NET;
using System.Threading;

namespace GDownloader
{
    class Probe
    {
        /// <summary>
        /// Every request builder uses this field. EasyCRC is called only after the header and
        /// payload bytes are filled in, because it is handed the whole buffer, and its result
        /// becomes the last byte sent.
        /// </summary>
        Crc crcCheck = new Crc();

        /// <summary>
        /// Sends command 0x20 with no payload, waits 200 ms and reads 8 reply bytes into the same
        /// buffer. Bytes 3 to 6 are joined big-endian and printed in hex with no leading zeros, so
        /// 00 12 AB CD gives "12ABCD". A closed port or a first byte other than 0xA0 yields an
        /// empty string.
        /// </summary>
        public string GetSN(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[10];
            if (device.IsOpen)
            {
                data[0] = 32;//0x20
                data[1] = 0x00;
                data[2] = 0;
                data[3] = crcCheck.EasyCRC(data);
                device.Write(data, 4, ref bw);
                Thread.Sleep(200);
                device.Read(data, 8, ref bw);
                if (data[0] != 160)//0xA0
                {
                    return "";
                }
                return (((((data[3] * 256) + data[4]) * 256) + data[5]) * 256 + data[6]).ToString("X");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Sends command 0x22 with no payload. After 200 ms it reads whatever has arrived, capped
        /// at the 1024-byte buffer, and it needs at least 5 bytes. The text is bytes 3 up to rxSize
        /// - 2, one char per byte, which leaves out the three header bytes and the final byte. With
        /// 9 bytes received, data[3] to data[7] form a five-character string.
        /// </summary>
        public string GetFwVersion(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[1 * 1024];
            if (device.IsOpen)
            {
                data[0] = 34;
                data[1] = 0x00;
                data[2] = 0;
                data[3] = crcCheck.EasyCRC(data);
                device.Write(data, 4, ref bw);
                Thread.Sleep(200);
                uint rxSize = 0;
                device.GetRxBytesAvailable(ref rxSize);
                if (rxSize > data.Length)
                    rxSize = (uint)data.Length;
                if (rxSize > 4)
                    device.Read(data, rxSize, ref bw);
                else
                    return "";

                if (data[0] != 162)
                {
                    return "";
                }
                string FwVer = "";
                for (int i = 0; i < rxSize - 4; i++)
                    FwVer += ((char)data[i + 3]).ToString();
                return FwVer;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Sends the PC's local time as a 7-byte payload under command 0x23: hour, minute, second,
        /// day, month, year minus 2000, and the UTC offset in signed quarter hours. DataPointDecode
        /// reads record timestamps in this same order. Returns true only if the port is open, at
        /// least 4 reply bytes arrive after 200 ms and the first is 0xA3. A closed port returns
        /// false with nothing sent.
        /// </summary>
        public bool SynchronizeTime(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[16];
            DateTime dtNow = DateTime.Now;

            if (device.IsOpen)
            {
                data[0] = 35;
                data[1] = 0;
                data[2] = 7;
                data[3] = (byte)dtNow.Hour;
                data[4] = (byte)dtNow.Minute;
                data[5] = (byte)dtNow.Second;
                data[6] = (byte)dtNow.Day;
                data[7] = (byte)dtNow.Month;
                // Years 2000 to 2255 fit in the byte, so 2024 is sent as 24.
                data[8] = (byte)(dtNow.Year - 2000);
                TimeSpan utcOffset;
                utcOffset = dtNow - dtNow.ToUniversalTime();
                // The offset is counted in 15-minute steps and cast through sbyte, so negative
                // zones wrap into a byte. UTC+05:30 gives 330 / 15 = 22, and UTC-03:30 gives -14,
                // sent as 0xF2. A fractional quarter hour is truncated toward zero.
                data[9] = (byte)(sbyte)(utcOffset.TotalMinutes / 15);
                data[10] = crcCheck.EasyCRC(data);
                device.Write(data, 11, ref bw);
                Thread.Sleep(200);
                uint rxSize = 0;
                device.GetRxBytesAvailable(ref rxSize);
                if (rxSize > data.Length)
                    rxSize = (uint)data.Length;
                if (rxSize >= 4)
                    device.Read(data, rxSize, ref bw);
                else
                    return false;

                if (data[0] != 163)
                {
                    return false;
                }
            }
            return device.IsOpen;
        }

        /// <summary>
        /// Sends command 0x60, waits 300 ms and reads a 10-byte reply. Int32.MaxValue signals a
        /// closed port or a reply code other than 0xE0, and GetFileHeaders tests for it. The result
        /// is the sum of three big-endian 16-bit fields at bytes 3-4, 5-6 and 7-8, so 00 02 00 01
        /// 00 00 gives 2 + 1 + 0 = 3.
        /// </summary>
        public int GetNumOfFiles(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[10];

            if (device.IsOpen)
            {
                data[0] = 0x60;
                data[1] = 0;
                data[2] = 0;
                data[3] = crcCheck.EasyCRC(data);
                device.Write(data, 4, ref bw);
                Thread.Sleep(300);
                device.Read(data, 10, ref bw);

                if (data[0] != 0xE0)
                {
                    return Int32.MaxValue;
                }
                return ((data[3] * 256) + data[4] + (data[5] * 256) + data[6] + (data[7] * 256) + data[8]);
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Sends command 0x61, waits 500 ms, then reads a 3-byte reply head whose bytes 1 and 2
        /// give the payload size sz. The remaining sz + 1 bytes are read from offset 0, overwriting
        /// the head, and parsed as big-endian 16-bit indexes. At most indexes.Length entries are
        /// stored, and a null array stores none. Returns the number stored, or Int32.MaxValue for a
        /// closed port, a code other than 0xE1 or an oversize reply.
        /// </summary>
        public int GetFilesIndexes(FTDI device, ref int[] indexes)
        {
            uint bw = 0;
            byte[] data = new byte[100 * 26];
            if (device.IsOpen)
            {
                data[0] = 0x61;
                data[1] = 0;
                data[2] = 0;
                data[3] = crcCheck.EasyCRC(data);
                device.Write(data, 4, ref bw);
                Thread.Sleep(500);
                device.Read(data, 3, ref bw);

                if (data[0] != 0xE1)
                {
                    return Int32.MaxValue;
                }
                uint sz = (uint)data[1] * 256 + data[2];
                // sz + 1 bytes must fit in the 2600-byte buffer, so sz can be at most 2599.
                if (sz >= data.Length)
                {
                    return Int32.MaxValue;
                }
                device.Read(data, sz + 1, ref bw);
                // Each index takes two bytes. With sz = 6 and payload 00 05 01 00 00 07, the
                // indexes are 5, 256 and 7.
                int count = (int)(sz / 2);
                if (indexes == null)
                    count = 0;
                else if (count > indexes.Length)
                    count = indexes.Length;
                for (int i = 0; i < count; i++)
                    indexes[i] = data[i * 2] * 256 + data[i * 2 + 1];
                return count;
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Sets fileCount through GetNumOfFiles, then fills fileIndexes through GetFilesIndexes,
        /// before sending command 0x66. Both ref arguments can change even when null is returned
        /// later. Null means a closed port, no files, an error sentinel, too many files, a reply
        /// code other than 0xE6 or an oversize payload. Otherwise each header is decoded from a
        /// 128-byte slot at i * 128 of the payload.
        /// </summary>
        public File[] GetFileHeaders(FTDI device, ref int fileCount, ref int[] fileIndexes)
        {
            UInt32 bw = 0;
            byte[] rxData = new byte[10000];

            if (!device.IsOpen)
                return null;

            fileCount = GetNumOfFiles(device);
            if (fileCount == 0 || fileCount == Int32.MaxValue)
                return null;
            // The 10000-byte buffer holds at most 78 headers: 78 * 128 = 9984 passes, while 79 *
            // 128 = 10112 is refused. The long cast keeps the product from overflowing.
            if ((long)fileCount * 128 > rxData.Length)
                return null;

            // The count this returns is not used; fileIndexes is filled in place as far as its
            // length allows.
            GetFilesIndexes(device, ref fileIndexes);

            File[] fileHeaders = new File[fileCount];
            rxData[0] = 0x66;
            rxData[1] = 0;
            rxData[2] = 0;
            rxData[3] = crcCheck.EasyCRC(rxData);

            device.Write(rxData, 4, ref bw);
            Thread.Sleep(200);
            device.Read(rxData, 3, ref bw);

            if (rxData[0] != 0xE6)
            {
                return null;
            }
            uint sz = (uint)rxData[1] * 256 + rxData[2];
            if (sz >= rxData.Length)
            {
                return null;
            }
            // The payload overwrites the buffer from offset 0, so header i starts exactly at i *
            // 128, with no framing offset.
            device.Read(rxData, sz + 1, ref bw);
            for (int i = 0; i < fileCount; i++)
            {
                fileHeaders[i] = HeaderDecode(rxData, i * 128);
            }
            return fileHeaders;
        }

        /// <summary>
        /// Decodes one 128-byte header at data[index] into a File, also passing a copy of the raw
        /// bytes and the offset. Byte 0 is skipped, and the fields start at byte 1: type, 18-byte
        /// name, 20-byte locality, 20-byte note, measure time, point count, a skipped 4-byte size,
        /// ptr, sn_cu, 8-byte serial, 9-byte type, two version chars, aggregate code, audio marker,
        /// tide fields and time zone. Bytes 124 to 127 are not read. Strings keep any NUL padding,
        /// and numbers are read with BitConverter in the host byte order.
        /// </summary>
        public File HeaderDecode(byte[] data, int index)
        {
            int idx = 1;
            string name, locality, note;
            byte filetype;
            Int16 meas_time;
            UInt32 points, ptr, sn_cu;
            string deviceSN, deviceType, fwVer, aggrState;
            bool audio;
            byte tide_type;
            double tide_lat, tide_lon;
            float tide_alt;
            UInt16 tide_count;
            SByte time_zone;
            byte[] h = new byte[128];

            System.Text.ASCIIEncoding encod = new System.Text.ASCIIEncoding();
            // data must hold at least index + 128 bytes, or this copy throws
            // IndexOutOfRangeException.
            for (int i = 0; i < 128; i++)
                h[i] = data[index + i];
            filetype = data[index + idx];
            idx++;
            name = encod.GetString(data, index + idx, 18);
            idx += 18;
            locality = encod.GetString(data, index + idx, 20);
            idx += 20;
            note = encod.GetString(data, index + idx, 20);
            idx += 20;
            meas_time = BitConverter.ToInt16(data, index + idx);
            idx += 2;
            points = BitConverter.ToUInt32(data, index + idx);
            idx += 4;
            idx += 4; //file size
            ptr = BitConverter.ToUInt32(data, index + idx);
            idx += 4;
            sn_cu = BitConverter.ToUInt32(data, index + idx);
            idx += 4;
            deviceSN = encod.GetString(data, index + idx, 8);
            idx += 8;
            deviceType = encod.GetString(data, index + idx, 9);
            idx += 9;
            // Two ASCII characters become the version text, so the bytes '1' and '2' give "v1.2".
            fwVer = "v" + ((char)data[index + idx]).ToString() + "." + ((char)data[index + idx + 1]).ToString();
            idx += 2;
            // Only code 0x01 is recognised; every other value becomes "unknown".
            switch (data[index + idx])
            {
                case 0x01: aggrState = "LG-1"; break;
                default: aggrState = "unknown"; break;
            }
            idx++;
            // 0xFFFF marks a header without an audio note.
            audio = (BitConverter.ToUInt16(data, index + idx) != 0xFFFF);
            idx += 2;
            tide_type = data[index + idx];
            idx++;
            tide_lat = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            tide_lon = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            tide_alt = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            tide_count = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            time_zone = (SByte)data[index + idx];
            idx++;
            idx += 4;
            return new File(h, index, name, locality, note, filetype, meas_time, sn_cu, deviceSN, deviceType, fwVer, aggrState, ptr, points, audio, tide_type, tide_lat, tide_lon, tide_alt, tide_count, time_zone);
        }

        /// <summary>
        /// Reads a fixed-width ASCII field. A leading NUL means the field is empty, byte 0x7F is
        /// shown as a degree sign, and the text stops at the first NUL. For example, bytes 34 35 7F
        /// 31 32 00 become "45°12".
        /// </summary>
        string GetGPS_String(byte[] data, int index, int count)
        {
            System.Text.ASCIIEncoding encod = new System.Text.ASCIIEncoding();

            if (data[index] == '\0')
                return "";
            string temp = encod.GetString(data, index, count);
            temp = temp.Replace('\x7F', '°');
            int end = temp.IndexOf('\0');
            if (end >= 0)
                temp = temp.Substring(0, end);
            return temp;
        }

        /// <summary>
        /// Unpacks a 305-byte status block at data[index]. Byte 0 selects the probe type, and
        /// calibration values, time constants and live readings follow in a fixed order. There are
        /// 34 skipped bytes after nominal_pressure_cal and 42 more at the end. DataPointDecode
        /// advances its index by 305 to match the final idx, so adding or resizing a field means
        /// changing both.
        /// </summary>
        private probe_status GetProbeStatus(byte[] data, int index)
        {
            probe_status ps = new probe_status();

            switch(data[index])
            {
                case 0x01: ps.probe_type = "LG-1"; break;
                default: ps.probe_type = "unknown"; break;
            }
            int idx = 1;
            ps.gCal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.T3_to_G_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.T3_offset = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.inclXZero = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.inclXCal = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.inclYzero = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.inclYCal = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.drift = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.detZero = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.userGcorr = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.Gzero = (BitConverter.ToDouble(data, index + idx));
            idx += 8;
            ps.Det_to_G_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.LCD_backlight = data[index + idx];
            idx++;
            ps.T2_to_G_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.T2_to_T3_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.spring_elasticSlow_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.spring_elasticMedium_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.spring_elasticFast_cal = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.T2forG_time_constant = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.T2forT3_time_constant = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.spring_elasticSlow_timeconst = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.spring_elasticMedium_timeconst = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.spring_elasticFast_timeconst = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.T3forG_time_constant = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.incl_angle = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.nominal_pressure_cal = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            // These 34 skipped bytes keep the following battery fields at their offsets.
            idx += 34;
            // Integer scaling by 9227 / 1024 truncates the result, so a raw 500 gives 500 * 9227 /
            // 1024 = 4505.
            ps.term_batt_1_voltage = BitConverter.ToUInt16(data, index + idx) * 9227 / 1024;
            idx += 2;
            ps.term_batt_1_voltage_loaded = BitConverter.ToUInt16(data, index + idx) * 9227 / 1024;
            idx += 2;
            ps.term_batt_2_voltage = BitConverter.ToUInt16(data, index + idx) * 9227 / 1024;
            idx += 2;
            ps.term_batt_2_voltage_loaded = BitConverter.ToUInt16(data, index + idx) * 9227 / 1024;
            idx += 2;
            // Maps the full 16-bit range onto 0 to 100: 65535 gives 100 and 32768 gives about
            // 50.0.
            ps.term_pwm_1 = BitConverter.ToUInt16(data, index + idx) * 100.0f / 65535.0f;
            idx += 2;
            ps.term_pwm_2 = BitConverter.ToUInt16(data, index + idx) * 100.0f / 65535.0f;
            idx += 2;
            ps.term_ADcon_1 = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.term_ADcon_2 = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            // Any nonzero byte counts as true.
            ps.term_aux_heater = data[index + idx] != 0;
            idx++;
            ps.term_plugged_in = data[index + idx];
            idx++;
            ps.term_calibrating = data[index + idx] != 0;
            idx++;
            ps.term_cal3_timeout = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.term_cal2_timeout = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.term_T1 = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.term_T2 = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.T3 = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            // The angle arrives in radians and is converted to degrees, so 0.01 becomes about
            // 0.573.
            ps.InX_for_G = (float)(BitConverter.ToSingle(data, index + idx) * 180.0f / 3.141592654);
            idx += 4;
            ps.InY_for_G = (float)(BitConverter.ToSingle(data, index + idx) * 180.0f / 3.141592654);
            idx += 4;
            ps.T3_for_G = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.T2_for_G = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.T2_for_T3 = BitConverter.ToSingle(data, index + idx);
            idx += 4;
            ps.springElasticSlow = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.springElasticMedium = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.springElasticFast = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.dac_switch = data[index + idx] != 0;
            idx++;
            ps.dac_code = BitConverter.ToInt32(data, index + idx);
            idx += 4;
            ps.comp_switch = data[index + idx] != 0;
            idx++;
            ps.mux_freq = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            ps.term_time = BitConverter.ToUInt32(data, index + idx);
            idx += 4;
            ps.T3_average = BitConverter.ToDouble(data, index + idx);
            idx += 8;
            ps.term_pressure_cal = BitConverter.ToUInt16(data, index + idx);
            idx += 2;
            idx += 42;

            return ps;
        }

        /// <summary>
        /// Requests the record at a 32-bit address using command 0x63 and a 5-byte payload: the
        /// address big-endian, then the type byte, which is also passed on to DataPointDecode.
        /// Unlike most requests, there is no sleep before reading the 3-byte head, whose bytes 1
        /// and 2 give the payload size. The payload is read into the buffer from offset 0 and
        /// decoded there. Null means a closed port, a code other than 0xE3, or sz + 1 beyond the
        /// 25000-byte buffer.
        /// </summary>
        public DataPoint GetDataPoint(FTDI device, UInt32 address, byte type)
        {
            uint bw = 0;
            byte[] data = new byte[25000];
            if (device.IsOpen)
            {
                data[0] = 0x63;
                data[1] = 0;
                data[2] = 5;
                // Address 0x00012345 is sent as 00 01 23 45.
                data[3] = (byte)(address >> 24);
                data[4] = (byte)(address >> 16);
                data[5] = (byte)(address >> 8);
                data[6] = (byte)(address);
                data[7] = type;
                data[8] = crcCheck.EasyCRC(data);
                device.Write(data, 9, ref bw);

                device.Read(data, 3, ref bw);

                if (data[0] != 227)
                {
                    return null;
                }
                uint sz = (uint)data[1] * 256 + data[2];
                if (sz >= data.Length)
                {
                    return null;
                }
                device.Read(data, sz + 1, ref bw);

                return DataPointDecode(data, 0, type);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes a record starting at data[index]. The fixed part is 504 bytes: a flag byte,
        /// thirteen GPS text fields of 114 bytes in total, a 22-byte id, pressure, gravity, a
        /// 6-byte timestamp, probe readings, status and counters, a 305-byte status block and the
        /// tide height. Unless type is 0x10, 6000 32-bit samples follow. rawData copies 504 bytes,
        /// or 24526 when type is 0, so data must extend at least that far past index.
        /// </summary>
        public DataPoint DataPointDecode(byte[] data, int index, int type)
        {
            System.Text.ASCIIEncoding encod = new System.Text.ASCIIEncoding();
            int rawSize = 504;
            if (type == 0)
                rawSize += 24022;
            byte[] rawData = new byte[rawSize];
            for (int i = 0; i < rawSize; i++)
                rawData[i] = data[index + i];

            // Only the byte value 'G' sets fullLoad; after that, index moves past the flag byte.
            bool fullLoad = data[index] == 'G';
            index++;

            string gLat, iLat, gLon, vLon, gAlt, vAlt, gUnit, iUnit, aLon, vaLon, aAlt, vaAlt, satTimestamp;
            string examination_id;
            DateTime gpsDate = new DateTime();
            float atmosphere_pressure;
            double gravitation;

            gLat = GetGPS_String(data, index, 12);
            index += 12;
            iLat = GetGPS_String(data, index, 14);
            index += 14;
            gLon = GetGPS_String(data, index, 15);
            index += 15;
            vLon = GetGPS_String(data, index, 8);
            index += 8;
            vAlt = GetGPS_String(data, index, 9);
            index += 9;
            gAlt = GetGPS_String(data, index, 3);
            index += 3;
            gUnit = GetGPS_String(data, index, 2);
            index += 2;
            aLon = GetGPS_String(data, index, 14);
            index += 14;
            vaLon = GetGPS_String(data, index, 15);
            index += 15;
            vaAlt = GetGPS_String(data, index, 8);
            index += 8;
            aAlt = GetGPS_String(data, index, 9);
            index += 9;
            satTimestamp = GetGPS_String(data, index, 3);
            index += 3;
            iUnit = GetGPS_String(data, index, 2);
            index += 2;

            // The id is cut at the first NUL; an id with no NUL keeps all 22 characters.
            examination_id = encod.GetString(data, index, 22);
            index += 22;
            int idEnd = examination_id.IndexOf('\0');
            if (idEnd >= 0)
                examination_id = examination_id.Substring(0, idEnd);

            atmosphere_pressure = BitConverter.ToSingle(data, index);
            index += 4;
            gravitation = BitConverter.ToDouble(data, index);
            index += 8;
            // Each ToChar reads two bytes, but the byte cast keeps only the low one, which on
            // little-endian hosts is the byte at that offset. Offsets 0 to 5 therefore hold hour,
            // minute, second, day, month and year minus 2000, the same order SynchronizeTime
            // sends. Hour byte 14, minute 30 and second 5 give 14:30:05, and year byte n gives
            // year 2000 + n. Out-of-range values make the DateTime constructor throw.
            gpsDate = new DateTime(
                    (byte)BitConverter.ToChar(data, index + 5) + 2000,//year
                    (byte)BitConverter.ToChar(data, index + 4),//month
                    (byte)BitConverter.ToChar(data, index + 3),//day
                    (byte)BitConverter.ToChar(data, index),//hour
                    (byte)BitConverter.ToChar(data, index + 1),//minute
                    (byte)BitConverter.ToChar(data, index + 2)//sec
                );
            index += 6;

            ProbeData probedata;
            probedata.det = BitConverter.ToInt32(data, index);
            index += 4;
            probedata.@def = BitConverter.ToDouble(data, index);
            index += 8;
            probedata.inX = BitConverter.ToSingle(data, index);
            index += 4;
            probedata.inY = BitConverter.ToSingle(data, index);
            index += 4;
            float totalSpring = BitConverter.ToSingle(data, index);
            index += 4;
            ushort status_word = BitConverter.ToUInt16(data, index);
            index += 2;
            uint record_index = BitConverter.ToUInt32(data, index);
            index += 4;
            uint time = BitConverter.ToUInt32(data, index);
            index += 4;
            // A value of 0xFFFF in this word sets pressurePresent to false; any other value sets
            // it to true.
            bool pressurePresent = BitConverter.ToUInt16(data, index) != 0xFFFF;
            index += 2;

            probe_status ProbeStat = GetProbeStatus(data, index);
            // This step must equal the number of bytes GetProbeStatus consumes.
            index += 305;
            double tide_height = BitConverter.ToDouble(data, index);
            index += 8;
            int[] overTimeData;
            uint[] overTime;
            //we don't have overtime matrix (downloading HEAD)
            if (type == 0x10)
            {
                overTimeData = null;
                overTime = null;
            }
            else
            {
                // Each of the 6000 words is read twice from the same offset: once signed into
                // overTimeData and once unsigned into overTime.
                int OverTimeSize = 6000;
                overTimeData = new int[OverTimeSize];
                overTime = new uint[OverTimeSize];
                int overTime_index = index;
                for (int i = 0; i < OverTimeSize; i++)
                {
                    overTimeData[i] = BitConverter.ToInt32(data, index);
                    index += 4;
                    overTime[i] = BitConverter.ToUInt32(data, overTime_index);
                    overTime_index += 4;
                }
            }

            return new DataPoint(
                rawData,
                gLat, iLat, gLon, vLon, vAlt, gAlt, gUnit, aLon, vaLon, vaAlt, aAlt, satTimestamp, iUnit, examination_id,
                gpsDate,
                atmosphere_pressure, gravitation,
                probedata,
                totalSpring, status_word, record_index, pressurePresent,
                overTimeData, overTime,
                ProbeStat, tide_height);
        }

        /// <summary>
        /// Sends command 0x64 with the file index as a big-endian 16-bit payload, so 300 is sent as
        /// 01 2C. After 200 ms it reads a 5-byte reply, and success needs code 0xE4 and a zero
        /// status in byte 3. A closed port returns false.
        /// </summary>
        public bool DeleteFile(FTDI device, int index)
        {
            UInt32 bw = 0;
            byte[] data = new byte[10];
            if (device.IsOpen)
            {
                data[0] = 0x64;
                data[1] = 0;
                data[2] = 2;
                data[3] = (byte)(index >> 8);
                data[4] = (byte)index;
                data[5] = crcCheck.EasyCRC(data);
                device.Write(data, 6, ref bw);

                Thread.Sleep(200);
                device.Read(data, 5, ref bw);

                if (data[0] != 228)
                {
                    return false;
                }
                if (data[3] != 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends command 0x45 with no payload, then reads a 5-byte reply without any delay. Returns
        /// 0 when status byte 3 is zero. Returns 1 for a closed port, a read exception or a nonzero
        /// status. The reply code itself is not checked.
        /// </summary>
        public int EraseMemory(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[8];

            if (!device.IsOpen)
            {
                return 1;
            }
            data[0] = 0x45;
            data[1] = 0;
            data[2] = 0;
            data[3] = crcCheck.EasyCRC(data);
            device.Write(data, 4, ref bw);
            try
            {
                device.Read(data, 5, ref bw);
            }
            catch { return 1; }
            if (data[3] != 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns true if any of the 128 bytes from addr differs from 0xFF. romData must hold at
        /// least addr + 128 bytes, and addr is a local copy, so the caller's value does not change.
        /// </summary>
        public bool ContainsData(byte[] romData, int addr)
        {
            bool RetVal = false;
            for (int i = 0; i < 128; i++)
                if (romData[addr++] != 0xFF)
                    RetVal = true;
            return RetVal;
        }

        /// <summary>
        /// Sends command 0x57 with a 131-byte payload: a 24-bit big-endian address, then the 128
        /// bytes of romData from that address, with the checksum at byte 134. Address 0x012345 goes
        /// out as 01 23 45, and the top byte of a larger int is dropped. Returns 0 for a zero
        /// status in byte 3 of the 5-byte reply, 1 for a closed port, 2 for a nonzero status and 3
        /// if the read throws.
        /// </summary>
        public int WriteData(FTDI device, byte[] romData, int addr)
        {
            uint bw = 0;
            if (!device.IsOpen)
            {
                return 1;
            }
            byte[] data = new byte[270];
            data[0] = 0x57;
            data[1] = 0;
            data[2] = 131;
            data[3] = (byte)(addr >> 16);
            data[4] = (byte)(addr >> 8);
            data[5] = (byte)(addr);
            for (int i = 0; i < 128; i++)
                data[i + 6] = romData[addr++];
            data[134] = (crcCheck.EasyCRC(data));
            device.Write(data, 135, ref bw);
            
            try
            {
                uint rxSize = 0;
                device.GetRxBytesAvailable(ref rxSize);

                device.Read(data, 5, ref bw);
                if (data[3] != 0)
                {
                    return 2;
                }
            }
            catch { return 3; }

            return 0;
        }

        /// <summary>
        /// Sends command 0x52 with the 24-bit address as payload. The 132-byte reply is read
        /// straight into romData from index 0, not at addr, so romData needs at least 132 bytes and
        /// holds the reply exactly as received. Returns 0 unless the port is closed (1) or the read
        /// throws (3); no code or status byte is checked.
        /// </summary>
        public int ReadData(FTDI device, ref byte[] romData, int addr)
        {
            UInt32 bw = 0;
            if (!device.IsOpen)
            {
                return 1;
            }
            byte[] data = new byte[8];
            data[0] = 0x52;
            data[1] = 0;
            data[2] = 3;
            data[3] = (byte)(addr >> 16);
            data[4] = (byte)(addr >> 8);
            data[5] = (byte)(addr);
            data[6] = (crcCheck.EasyCRC(data));
            device.Write(data, 7, ref bw);
            try
            {
                device.Read(romData, 132, ref bw);
            }
            catch { return 3; }
            return 0;
        }

        /// <summary>
        /// Sends command 0x65 and reads 5 bytes without delay. Returns true only for code 0xE5 with
        /// a zero status in byte 3.
        /// </summary>
        public bool PowerOff(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[10];
            if (device.IsOpen)
            {
                data[0] = 101;
                data[1] = 0;
                data[2] = 0;
                data[3] = crcCheck.EasyCRC(data);
                device.Write(data, 4, ref bw);

                device.Read(data, 5, ref bw);

                if (data[0] != 229)
                {
                    return false;
                }
                if (data[3] != 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends command 0x58 without first checking whether the port is open. Success depends only
        /// on byte 3 of the 5-byte reply being zero.
        /// </summary>
        public bool ExecuteMainProgram(FTDI device)
        {
            uint bw = 0;
            byte[] data = new byte[10];

            data[0] = 0x58;
            data[1] = 0;
            data[2] = 0;
            data[3] = crcCheck.EasyCRC(data);
            device.Write(data, 4, ref bw);

            device.Read(data, 5, ref bw);

            if (data[3] != 0)
            {
                return false;
            }
            return true;
        }
    }
}
