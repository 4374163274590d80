/*
 * Holds one recorded file's header values and its downloaded readings, and derives tide and drift
 * corrections for those readings. The constructor stores the header fields and trims trailing NUL
 * characters from the strings. AddDataPoint then appends readings one at a time and records each
 * reading's time in whole seconds. ReCalculate_Tide_Corrections rewrites each reading's
 * tide_correction. Calculate_Drift_Corrections subtracts those tide values, so it must run after
 * them and before GetCorrection_Drift is read. GetNextDataAddr gives the next reading's address
 * from the last one added, so readings are fetched as a chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GDownloader
{
    class File
    {
        private int index;
        private byte type;
        private string filename;
        private string locality;
        private string note;
        private Int16 measTime;
        private UInt32 dataPtr;
        private UInt32 points;
        private UInt32 SN_CU;
        private String fw_CU;
        private String probe_id;
        private String probe_sn;
        private String probe_version;
        private List<DataPoint> Data;
        private Byte[] binheader;
        private bool containsAudioNote;

        private byte tide_type;
        private double tide_lat;
        private double tide_lon;
        private float tide_alt;
        private UInt16 tide_count;
        /// <summary>
        /// Counts quarter hours, since ReCalculate_Tide_Corrections divides it by 4 to get hours.
        /// </summary>
        private SByte time_zone;

        /// <summary>
        /// Working arrays for drift. time_corr_long holds one time in seconds per added reading.
        /// time_nominal_long and g_nominal_double hold one averaged time and value per group of
        /// repeated nominal readings. g_corr_drift holds one result per entry of time_corr_long.
        /// </summary>
        struct G_drift_corrections
        {
            public Int64[] time_nominal_long;
            public double[] g_nominal_double;
            public Int64[] time_corr_long;
            public double[] g_corr_drift;
        }
        G_drift_corrections g_drift_corrections;

        /// <summary>
        /// binHeader_ is copied into a new array, so later changes to the caller's array do not
        /// reach GetBinHeader.
        /// </summary>
        public File(Byte[] binHeader_, int index_, string filename_, string locality_, string note_, byte type_, Int16 meas_time, UInt32 sn_cu_, string fw_cu_, string probe_id_, string probe_sn_, string probe_version_, UInt32 ptr, UInt32 points_, bool audio, byte tide_type_, Double tide_lat_, Double tide_lon_, float tide_alt_, UInt16 tide_count_, SByte time_zone_)
        {
            index = index_;
            type = type_;
            filename = filename_.TrimEnd('\0');
            locality = locality_.TrimEnd('\0');
            note = note_.TrimEnd('\0');
            measTime = meas_time;
            dataPtr = ptr;
            points = points_;
            SN_CU = sn_cu_;
            Data = new List<DataPoint>();
            binheader = new Byte[binHeader_.Length];
            binHeader_.CopyTo(binheader, 0);
            containsAudioNote = audio;
            fw_CU = fw_cu_.TrimEnd('\0');
            probe_id = probe_id_.TrimEnd('\0');
            probe_sn = probe_sn_.TrimEnd('\0');
            probe_version = probe_version_.TrimEnd('\0');
            tide_lat = tide_lat_;
            tide_lon = tide_lon_;
            tide_alt = tide_alt_;
            tide_count = tide_count_;
            tide_type = tide_type_;
            time_zone = time_zone_;
           
        }

        public String GetFilename()
        {
            // Type 0x20 files get "_point" and the note appended unless the note contains the text
            // 4294967295; for example, filename "A" and note "12" give "A_point12".
            if (GetMeasType() == 0x20) //Absolute
                if (!GetNote().Contains("4294967295"))
                    return filename + "_point" + GetNote();
            return filename;
        }

        public String GetFilenameOnlyFilename()
        {
            return filename;
        }

        public Byte GetMeasType()
        {
            return type;
        }

        public byte[] GetBinHeader()
        {
            return binheader;
        }

        public String GetLocality()
        {
            return locality;
        }

        public String GetNote()
        {
            return note;
        }

        public UInt32 GetDataAddress()
        {
            return dataPtr;
        }

        public UInt32 GetPointsCount()
        {
            return points;
        }

        public UInt32 GetTideCount()
        {
            return tide_count;
        }

        public byte GetTideType()
        {
            return tide_type;
        }

        /// <summary>
        /// The stored latitude is divided by tide_count, so tide_lat 100.0 with tide_count 4 gives
        /// 25.0; a zero count gives NaN instead. Longitude and altitude work the same way.
        /// </summary>
        public double GetTideLat()
        {
            if (tide_count == 0)
                return Double.NaN;
            return tide_lat / tide_count;
        }

        public double GetTideLon()
        {
            if (tide_count == 0)
                return Double.NaN;
            return tide_lon / tide_count;
        }

        public double GetTideAlt()
        {
            if (tide_count == 0)
                return Double.NaN;
            return tide_alt / tide_count;
        }

        public SByte GetTimeZone()
        {
            return time_zone;
        }

        /// <summary>
        /// Valid only after Calculate_Drift_Corrections has filled g_corr_drift. The index follows
        /// the readings in the order they were added, since that array has one entry per time in
        /// time_corr_long.
        /// </summary>
        public double GetCorrection_Drift(int index)
        {
            return g_drift_corrections.g_corr_drift[index];
        }

        public void AddDataPoint(DataPoint data)
        {
            Data.Add(data);
            // The first point resets the per-reading arrays, so adding points after ClearAllData
            // starts a new series.
            if (Data.Count == 1)
            {
                g_drift_corrections.g_nominal_double = new double[0];
                g_drift_corrections.time_nominal_long = new Int64[0];
                g_drift_corrections.time_corr_long = new Int64[0];
            }
            Int64[] temp_l;
            temp_l = new Int64[g_drift_corrections.time_corr_long.Length + 1];
            g_drift_corrections.time_corr_long.CopyTo(temp_l, 0);
            // Dividing Ticks by TicksPerSecond gives whole seconds since DateTime's zero point and
            // drops the fraction; this keeps time_corr_long the same length as Data.
            temp_l[temp_l.Length - 1] = data.Date_Time.Ticks / TimeSpan.TicksPerSecond;
            g_drift_corrections.time_corr_long = temp_l;
        }

        public void ReCalculate_Tide_Corrections()
        {
            // Only tide type 0x01 with a nonzero tide_count is recalculated; otherwise each
            // reading keeps its existing tide_correction.
            if ((GetTideType() == 0x01))
                if (!Double.IsNaN(GetTideLat()))
                {
                    GDownloader.Tide tide = new GDownloader.Tide();
                    // time_zone 8 gives dt = 2, so each reading's time is moved back two hours
                    // before solve_longman. The IE and OE outputs are not used.
                    Double dt = (Double)time_zone / 4; //4 time per hour
                    Double IE, OE;
                    for (int i = 0; i < Data.Count; i++)
                    {
                    Data[i].tide_correction =  tide.solve_longman(GetTideLat(), GetTideLon(), GetTideAlt(),Data[i].Date_Time.AddHours(-dt),out IE, out OE);
                    }
                }
        }

        public void Calculate_Drift_Corrections(bool use_splines)
        {
            //-------------------------
            //calculate nominal points
            //-------------------------
            Int64 pt;
            double ps;
            int meas_count;
            g_drift_corrections.g_nominal_double = new double[0];
            g_drift_corrections.time_nominal_long = new Int64[0];

            for (int i = 0; i < Data.Count; i++)
            {
                // A reading whose g_nominal equals exactly this value is left out of the groups.
                // Its time still stays in time_corr_long, so it still gets a drift value.
                if (Data[i].g_nominal == 9.99999999999e+11)
                    continue;

                pt = Data[i].Date_Time.Ticks / TimeSpan.TicksPerSecond;
                // Each reading adds its g_nominal minus def, height and tide corrections. pt and
                // ps are running sums, divided by meas_count below.
                ps = Data[i].g_nominal - Data[i].def - Data[i].height_correction - Data[i].tide_correction;
                meas_count = 1;

                // A following reading joins the group while its g_nominal equals that of the
                // reading before and it starts less than duration / 10 * 2 + 180 seconds after it.
                // With duration 600 that limit is 300 seconds. Each join advances i, so the outer
                // loop skips the merged readings.
                while ((i + 1 < Data.Count))
                    if ((Data[i].g_nominal == Data[i + 1].g_nominal))
                        if (((Data[i + 1].Date_Time.Ticks / TimeSpan.TicksPerSecond) - (Data[i].Date_Time.Ticks / TimeSpan.TicksPerSecond)) < (((Data[i].duration / 10) * 2) + 180))
                        {
                            pt += (Data[i + 1].Date_Time.Ticks / TimeSpan.TicksPerSecond);
                            ps += Data[i + 1].g_nominal - Data[i + 1].def - Data[i + 1].height_correction - Data[i + 1].tide_correction;
                            meas_count += 1;
                            i += 1;
                        }
                        else
                            break;
                    else
                        break;

                double[] temp_d = new double[g_drift_corrections.g_nominal_double.Length + 1];
                g_drift_corrections.g_nominal_double.CopyTo(temp_d, 0);
                // Two merged readings with values 10.0 and 12.0 at 100 and 160 seconds give a
                // group at 130 with value 11.0; the time average uses integer division.
                temp_d[temp_d.Length - 1] = ps / meas_count;
                g_drift_corrections.g_nominal_double = temp_d;

                Int64[] temp_l = new Int64[g_drift_corrections.time_nominal_long.Length + 1];
                g_drift_corrections.time_nominal_long.CopyTo(temp_l, 0);
                temp_l[temp_l.Length - 1] = pt / meas_count;
                g_drift_corrections.time_nominal_long = temp_l;
            }

            // With no groups, every reading gets a drift value of 0. The array is still sized to
            // time_corr_long, so GetCorrection_Drift works for every index.
            if (g_drift_corrections.time_nominal_long.Length == 0)
            {
                g_drift_corrections.g_corr_drift = new Double[g_drift_corrections.time_corr_long.Length];
                for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    g_drift_corrections.g_corr_drift[i] = 0;
                return;
            }

            /*
             * Calculation:
             * 
             * g_nominal(time_nominal_long) = g_nominal_double (drift corrections included)
             * 
             * Calculate mean value of g_nominal_double -> drift_corr_mean_value
             * 
             * interpolate/extrapolate drift_corr_mean_value over time_corr_long.
             * 
             */
            Int64 first_time = g_drift_corrections.time_nominal_long[0];
            Double average_g = 0;
            for (int i = 0; i < g_drift_corrections.time_nominal_long.Length; i++)
               average_g += g_drift_corrections.g_nominal_double[i];
            average_g = average_g / g_drift_corrections.time_nominal_long.Length;

            // Times become float seconds after the first group, and values become offsets from the
            // mean, keeping the numbers small in single precision. average_g is added back at the
            // end.
            float[] nominal_time = new float[g_drift_corrections.time_nominal_long.Length];
            float[] nominal_g = new float[g_drift_corrections.time_nominal_long.Length];
            for (int i = 0; i < g_drift_corrections.time_nominal_long.Length; i++)
            {
                nominal_time[i] = (float)(g_drift_corrections.time_nominal_long[i] - first_time);
                nominal_g[i] = (float)(g_drift_corrections.g_nominal_double[i] - average_g);
            }

            float[] all_time = new float[g_drift_corrections.time_corr_long.Length];
            for (int i = 0; i < g_drift_corrections.time_corr_long.Length; i++)
                all_time[i] = (float)(g_drift_corrections.time_corr_long[i] - first_time);

            g_drift_corrections.g_corr_drift = new Double[g_drift_corrections.time_corr_long.Length];
            // One group gives a flat result at average_g. Two groups give a straight line through
            // both, extended to every reading. More groups give a fit through all of them.
            if (nominal_time.Length == 1)
                for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    g_drift_corrections.g_corr_drift[i] = average_g;
            else if (nominal_time.Length == 2)
            {
                // linear
                float m = (nominal_g[1] - nominal_g[0]) / (nominal_time[1] - nominal_time[0]);
                // 0/0 yields NaN when both groups share a time and value; setting m to 0 then
                // gives a flat line.
                if (float.IsNaN(m))
                    m = 0;
                
                float b = nominal_g[0];
                for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    g_drift_corrections.g_corr_drift[i] = (Double)(((float)((m * (all_time[i] - nominal_time[0])) + b)) + average_g);
            }
            else
            {
                CubicSpline spline = new GDownloader.CubicSpline();
                int i2, i3;
                i2 = 0;
                // i2 becomes the first reading not earlier than the first group. That group's
                // members are readings at or after its average time, so the scan stops inside the
                // array.
                while (all_time[i2] < nominal_time[0])
                    i2++;

                // If readings precede the first group, a node is added in front, stepping back by
                // all_time[i2] - all_time[0] along the first two groups' slope. For example, with
                // all_time -30, -10, 20 and the first group at 0, i2 is 2 and the node sits at -50
                // with value g0 - 50m.
                if (i2 != 0)
                {
                    float m = (nominal_g[1] - nominal_g[0]) / (nominal_time[1] - nominal_time[0]);
                    if (float.IsNaN(m))
                        m = 0;
                    float[] temp_f = new float[nominal_g.Length + 1];
                    nominal_g.CopyTo(temp_f, 1);
                    temp_f[0] = temp_f[1] - (m * (all_time[i2] - all_time[0]));
                    nominal_g = temp_f;
                    temp_f = new float[nominal_time.Length + 1];
                    nominal_time.CopyTo(temp_f, 1);
                    temp_f[0] = temp_f[1] - (all_time[i2] - all_time[0]);
                    nominal_time = temp_f;
                }
                // The same is done at the end. i3 is the last reading not later than the last
                // node; if later readings exist, a node is appended along the last two nodes'
                // slope, stepping forward by all_time[last] - all_time[i3].
                i3 = all_time.Length - 1;
                while (all_time[i3] > nominal_time[nominal_time.Length - 1])
                    i3--;

                if (i3 != all_time.Length - 1)
                {
                    float m = (nominal_g[nominal_time.Length - 1] - nominal_g[nominal_time.Length - 2]) / (nominal_time[nominal_time.Length - 1] - nominal_time[nominal_time.Length - 2]);
                    if (float.IsNaN(m))
                        m = 0;
                    float[] temp_f = new float[nominal_g.Length + 1];
                    nominal_g.CopyTo(temp_f, 0);
                    temp_f[nominal_g.Length] = temp_f[nominal_g.Length - 1] + (m * (all_time[all_time.Length - 1] - all_time[i3]));
                    nominal_g = temp_f;
                    temp_f = new float[nominal_time.Length + 1];
                    nominal_time.CopyTo(temp_f, 0);
                    temp_f[nominal_time.Length] = temp_f[nominal_time.Length - 1] + (all_time[all_time.Length - 1] - all_time[i3]);
                    nominal_time = temp_f;
                }
                float[] drift_corr;
                if (use_splines)
                {
                    
                    drift_corr = spline.FitAndEval(nominal_time, nominal_g, all_time, float.NaN, float.NaN, false);
                }
                else
                {
                    drift_corr = new Single[g_drift_corrections.g_corr_drift.Length];
                    for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    {
                        // ii0 is the first node at or after the reading time and ii1 the last at
                        // or before it, and the value lies on the line between them. When a node
                        // sits exactly on the time, both indices match, 0/0 gives NaN, and the
                        // slope of 0 returns that node's value.
                        int ii0 = 0;
                        int ii1 = nominal_time.Length - 1;
                        while ((nominal_time[ii0] < all_time[i]))
                            ii0++;
                        while ((nominal_time[ii1] > all_time[i]))
                            ii1--;
                        float m = (nominal_g[ii0] - nominal_g[ii1]) / (nominal_time[ii0] - nominal_time[ii1]);
                        if (float.IsNaN(m))
                            m = 0;
                        float b = nominal_g[ii1];
                        drift_corr[i] = (float)((m * (all_time[i] - nominal_time[ii1])) + b);
                    }
                }
                for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    g_drift_corrections.g_corr_drift[i] = drift_corr[i] + average_g;
            }
            // If the first result is NaN, every drift value is set to 0, not only the first.
            if (Double.IsNaN(g_drift_corrections.g_corr_drift[0]))
            {
                for (int i = 0; i < g_drift_corrections.g_corr_drift.Length; i++)
                    g_drift_corrections.g_corr_drift[i] = 0;
            }
                      
                
                
           
        }

        public bool GetContainsAudioNote()
        {
            return containsAudioNote;
        }

        public void ClearAllData()
        {
            // Only the reading list is cleared; the next AddDataPoint resets the arrays in
            // g_drift_corrections. Until drift is recalculated, GetCorrection_Drift still returns
            // the old values.
            Data.Clear();
        }

        public UInt32 GetNextDataAddr()
        {
            // 0 when no reading has been added; otherwise the pointer the last reading carries to
            // the next one.
            if (Data.Count == 0)
                return 0;
            return Data.Last().NextPointer;
        }

        public int GetMeasTime()
        {
            // measTime is reduced by 600 until it is at most 600, so 1500 gives 300 and 1200 gives
            // 600. GetMeasRepetitions counts the same steps plus one, so 1500 gives 3 and anything
            // up to 600 gives 1.
            int m_time = measTime;
            while (m_time > 600)
            {
                m_time = m_time - 600;
            }
            return m_time;
        }

        public int GetMeasRepetitions()
        {
            int repet = 1;
            int m_time = measTime;
            while (m_time > 600)
            {
                repet = repet + 1;
                m_time = m_time - 600;
            }
            return repet;
        }

        public List<DataPoint> GetData()
        {
            // Returns the live list, not a copy, so changes made by callers change this file's
            // readings.
            return Data;
        }

        public UInt32 GetSN_CU()
        {
            return SN_CU;
        }

        public String GetFW_CU()
        {
            return fw_CU;
        }

        public String GetSN_Probe()
        {
            return probe_sn;
        }

        public String GetFW_Probe()
        {
            return probe_version;
        }

        public String Get_Probe_ID()
        {
            return probe_id;
        }

    }
}
