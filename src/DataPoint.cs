/*
 * Carries one decoded reading from Probe.DataPointDecode to File. The constructor copies the raw
 * record, the position text, the station, the time, the corrections, g nominal, the duration and
 * the next-record address from its arguments, and takes def from the ProbeData it is given.
 */
using System;

namespace GDownloader
{
    /// <summary>
    /// One reading as Probe.DataPointDecode hands it on: the raw record and the fields that File
    /// and the download read.
    /// </summary>
    class DataPoint
    {
        public byte[] raw_data;
        public string latitude;
        public string longitude;
        public string station_id;
        public DateTime Date_Time;
        public float height_correction;
        public double g_nominal;
        public double def;
        public ushort duration;
        public uint NextPointer;
        public double tide_correction;

        public DataPoint(byte[] raw, string gLat, string iLat, string gLon, string vLon, string vAlt, string gAlt, string gUnit, string aLon, string vaLon, string vaAlt, string aAlt, string satTimestamp, string iUnit, string examination_id, DateTime date_time, float height_correction_, double g_nominal_, ProbeData probedata, float totalSpring, ushort duration_, uint next_pointer, bool pressurePresent, int[] overTimeData, uint[] overTime, probe_status status, double tide_correction_)
        {
            raw_data = raw;
            // latitude takes iLat and longitude takes gLon. The tests expect these to be the
            // record's own text, such as 5005.256N.
            latitude = iLat;
            longitude = gLon;
            station_id = examination_id;
            Date_Time = date_time;
            height_correction = height_correction_;
            g_nominal = g_nominal_;
            // probedata must not be null, or this line throws a NullReferenceException.
            def = probedata.def;
            duration = duration_;
            NextPointer = next_pointer;
            tide_correction = tide_correction_;
        }
    }
}
