/*
 * Checks Probe's decoding of headers and records that Meter builds, then File's drift and tide
 * calculations on small surveys. Survey takes each reading as a triple: minutes after T0, g
 * nominal and reading. With G as g nominal and a reading of 900, the reference value is 1000.5 -
 * 900 - 0.5 = 100. None marks a point with no known value.
 */
using System;
using Xunit;

namespace GDownloader.Tests
{
    public class FileTests
    {
        /// <summary>
        /// None is the same g nominal that Meter.AddSurvey gives stations without a known value.
        /// </summary>
        const double None = 9.99999999999e+11, G = 1000.5;
        static readonly DateTime T0 = new DateTime(2026, 6, 1, 8, 0, 0);
        readonly Probe probe = new Probe();

        /// <summary>
        /// A file of readings (minute after T0, g nominal, reading), each one's reference value
        /// being g nominal less the reading and the record's tide correction of 0.5.
        /// </summary>
        File Survey(byte tideType, ushort tideCount, params double[] readings)
        {
            File file = probe.HeaderDecode(Meter.Header("S", 0x10, 300, 0, 0, tideType, 50.0876, 14.42, 250, tideCount, 8), 0);
            // Steps through the readings three at a time, so their count must be a multiple of
            // three, or the last triple reads past the end.
            for (int i = 0; i < readings.Length; i += 3)
                file.AddDataPoint(probe.DataPointDecode(Meter.Record(T0.AddMinutes(readings[i]), "S", readings[i + 1], readings[i + 2], 0, 0, 0.5), 0, 0x10));
            return file;
        }

        static void AssertDrift(File file, params double[] expected)
        {
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], file.GetCorrection_Drift(i), 3);
        }

        [Fact]
        public void HeaderDecodeReadsEachField()
        {
            // The header sits at offset 128 of a larger buffer. This shows that HeaderDecode reads
            // from the given offset and that GetBinHeader returns exactly those 128 bytes.
            byte[] buffer = new byte[256];
            Meter.Header("ABS", 0x20, 1500, 12, 4096, 1, 50.0, 14.0, 250, 4, -4, "7").CopyTo(buffer, 128);
            File file = probe.HeaderDecode(buffer, 128);
            Assert.Equal("ABS_point7", file.GetFilename());
            Assert.Equal("ABS", file.GetFilenameOnlyFilename());
            Assert.Equal(("Prague", 12u, 4096u, 0x12AB0Cu), (file.GetLocality(), file.GetPointsCount(), file.GetDataAddress(), file.GetSN_CU()));
            Assert.Equal(("2.15", "LG1-0007", "v1.4", "LG-1"), (file.GetFW_CU(), file.Get_Probe_ID(), file.GetSN_Probe(), file.GetFW_Probe()));
            Assert.Equal((300, 3), (file.GetMeasTime(), file.GetMeasRepetitions()));
            Assert.Equal((50.0, 14.0, 250.0, (sbyte)-4), (file.GetTideLat(), file.GetTideLon(), file.GetTideAlt(), file.GetTimeZone()));
            Assert.False(file.GetContainsAudioNote());
            Assert.Equal(buffer[128..256], file.GetBinHeader());
        }

        [Fact]
        public void DataPointDecodeReadsEachField()
        {
            byte[] buffer = new byte[25000];
            Meter.Record(T0, "BASE", 980943.123, 1234.567, 1008, 0.05f, 0.031, 600).CopyTo(buffer, 10);
            DataPoint point = probe.DataPointDecode(buffer, 10, 0x10);
            Assert.Equal((T0, "BASE", "5005.256N", "01425.200E"), (point.Date_Time, point.station_id, point.latitude, point.longitude));
            Assert.Equal((980943.123, 1234.567, 0.05f, 0.031), (point.g_nominal, point.def, point.height_correction, point.tide_correction));
            Assert.Equal(((ushort)600, 1008u, 504), (point.duration, point.NextPointer, point.raw_data.Length));
            // Type 0 takes 24526 bytes of raw data instead of 504.
            Assert.Equal(24526, probe.DataPointDecode(buffer, 10, 0).raw_data.Length);
            // Offset 10 plus 13 is the first latitude character. A zero there gives an empty
            // latitude, so the text ends at the first zero byte.
            buffer[23] = 0;
            Assert.Equal("", probe.DataPointDecode(buffer, 10, 0x10).latitude);
        }

        [Fact]
        public void NoReferencePointGivesNoDrift()
        {
            // Both g nominals are None, so there is no reference point and every drift is 0.
            File file = Survey(0, 0, 0, None, 900, 30, None, 905);
            file.Calculate_Drift_Corrections(true);
            AssertDrift(file, 0, 0);
        }

        [Fact]
        public void ReadingsWithinTheGapMergeIntoOneReferencePoint()
        {
            // The references at minutes 0 and 1 have values 100 and 102. Merged into one point of
            // value 101, that value becomes the drift of every reading, the minute-30 one too.
            File file = Survey(0, 0, 0, G, 900, 1, G, 898, 30, None, 905);
            file.Calculate_Drift_Corrections(true);
            AssertDrift(file, 101, 101, 101);
        }

        [Fact]
        public void TwoReferencePointsGiveALine()
        {
            // The references at minutes 10 (value 100) and 70 (value 106) give a slope of 0.1 a
            // minute. So minutes 0, 40 and 100 get 99, 103 and 109.
            double[] readings = { 0, None, 0, 10, G, 900, 40, None, 0, 70, G, 894, 100, None, 0 };
            File file = Survey(0, 0, readings);
            file.Calculate_Drift_Corrections(true);
            AssertDrift(file, 99, 100, 103, 106, 109);

            // A second run after the tide is recomputed starts again from the two new points.
            file = Survey(1, 2, readings);
            file.Calculate_Drift_Corrections(true);
            file.ReCalculate_Tide_Corrections();
            file.Calculate_Drift_Corrections(true);
            File once = Survey(1, 2, readings);
            once.ReCalculate_Tide_Corrections();
            once.Calculate_Drift_Corrections(true);
            for (int i = 0; i < 5; i++)
                Assert.Equal(once.GetCorrection_Drift(i), file.GetCorrection_Drift(i), 6);
        }

        [Fact]
        public void MoreReferencePointsFollowLinesOrASpline()
        {
            // The references are 100, 101 and 100 at minutes 0, 30 and 60. Lines give 100.5 at
            // minute 15, while 100.6875 is the value at minute 15 of the natural cubic spline
            // through the three points.
            double[] readings = { 0, G, 900, 15, None, 0, 30, G, 899, 45, None, 0, 60, G, 900 };
            File file = Survey(0, 0, readings);
            file.Calculate_Drift_Corrections(false);
            AssertDrift(file, 100, 100.5, 101, 100.5, 100);
            file = Survey(0, 0, readings);
            file.Calculate_Drift_Corrections(true);
            AssertDrift(file, 100, 100.6875, 101, 100.6875, 100);

            // Readings before and after the references follow the slope of the two nearest.
            readings = new double[] { 0, None, 0, 10, G, 900, 25, None, 0, 40, G, 897, 70, G, 897, 80, None, 0 };
            // The references are 100, 103 and 103 at minutes 10, 40 and 70. Minute 0 takes the
            // slope 0.1 of the first two and gets 99; minute 80 takes the flat slope of the last
            // two and gets 103.
            file = Survey(0, 0, readings);
            file.Calculate_Drift_Corrections(false);
            AssertDrift(file, 99, 100, 101.5, 103, 103, 103);
            file = Survey(0, 0, readings);
            file.Calculate_Drift_Corrections(true);
            AssertDrift(file, 99, 100);
            Assert.Equal(103, file.GetCorrection_Drift(5), 3);
        }

        [Fact]
        public void TideType1RecomputesTheTideAtTheAveragedPosition()
        {
            File file = Survey(1, 2, 0, None, 0);
            file.ReCalculate_Tide_Corrections();
            // Longman's tide at 50.0876 N, 14.42 E, 250 m, 2026-06-01 06:00 UTC (08:00 at UTC+2).
            Assert.Equal(-0.0374904, file.GetData()[0].tide_correction, 6);

            // Tide type 0, or a tide count of 0, leaves the record's tide correction of 0.5 as it
            // was.
            foreach (File kept in new[] { Survey(0, 2, 0, None, 0), Survey(1, 0, 0, None, 0) })
            {
                kept.ReCalculate_Tide_Corrections();
                Assert.Equal(0.5, kept.GetData()[0].tide_correction);
            }
        }
    }
}
