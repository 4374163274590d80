/*
 * Computes a lunar and a solar tidal term for a latitude, longitude, altitude and time, and
 * returns their sum. solve_longman turns the time into a century value and an hour of day with
 * Calculate_julian_century. From polynomial series in that century value it builds the Moon's and
 * Sun's orbital angles and distances, then evaluates each body's term at the site radius. SQ2,
 * SQ3, SQ4 and RAD are small power and degree-to-radian helpers.
 */
using System;

namespace GDownloader
{
    public class Tide
    {
        private double SQ2(double x)
        {
            return (x) * (x);
        }

        private double SQ3(double x)
        {
            return (x) * (x) * (x);
        }

        private double SQ4(double x)
        {
            return (x) * (x) * (x) * (x);
        }

        private double RAD(double x)
        {
            return (((x) / 180.0) * Math.PI);
        }

        /// <summary>
        /// Days since the epoch divided by 36525 give the century value. Adding half a day moves
        /// the day boundary from the noon epoch to midnight, so the fractional part times 24 is the
        /// clock hour. A timestamp 0.75 days past the epoch gives (0.75 + 0.5) % 1 * 24 = 6.0.
        /// DateTime subtraction ignores Kind, so the hour is in whatever zone the timestamp uses.
        /// </summary>
        public void Calculate_julian_century(DateTime timestamp, out double decimal_julian_century, out double julian_hour)
        {
            DateTime epoch = new DateTime(1899, 12, 31, 12, 0, 0);

            TimeSpan d = timestamp - epoch;

            decimal_julian_century = d.TotalDays / 36525.0;
            julian_hour = (((d.TotalDays + 0.5) % 1.0) * 24.0);
        }
        /// <summary>
        /// Shared by solve_longman: e and m enter the lunar series, a is the base radius that based
        /// is added to, and h2 and k2 form the factor rt.
        /// </summary>
        const double mu = 6.673e-8,
        M = 7.3537e25,
        S = 1.993e33,
        e = 0.0549,
        m = 0.074804,
        c = 3.84402e10,
        c1 = 1.495e13,
        a = 6.37827e8,
        i = 0.08979719,
        omega = 0.4093146162311556,
        h2 = 0.612,
        k2 = 0.303;

        public Tide()
        {
        }
        /// <summary>
        /// lat and lon are in degrees. lon enters the hour angle h at 15 degrees per hour, so with
        /// julian_hour 12 and lon 15, h = RAD(15) ≈ 0.262 rad. Both tides are scaled by 1000 and by
        /// rt = 1 + 0.612 - 1.5 * 0.303 = 1.1575, returned through the out parameters, and their
        /// sum is the result.
        /// </summary>
        public double solve_longman(double lat, double lon, double alt, DateTime time, out double solar_tide, out double moon_tide)
        {
            double decimal_julian_century, julian_hour;

            Calculate_julian_century(time, out decimal_julian_century, out julian_hour);
            double lgde = -1 * lon;
            double ltde = lat / 180.0 * Math.PI;

            // alt is multiplied by 100 before it is added to the radius built from a.
            double based = alt * 100;

            double time_j = decimal_julian_century;

            double gmm = 4.72000889397 + 8399.70927456 * time_j + 0.0000345575191895 * time_j * time_j + 0.0000000349065850399 * time_j * time_j * time_j; /* Mean Longitude of Moon */
            double gms = 5.83515162814 + 71.0180412089 * time_j + 0.000180108282532 * time_j * time_j + 0.000000174532925199 * time_j * time_j * time_j; /* Mean Longitude of Sun */
            double ghm = 4.88162798259 + 628.331950894 * time_j + 0.00000523598775598 * time_j * time_j; /* Mean Longitude of Pericynthion */
            double ghc = 4.52360161181 - 33.757146295 * time_j + 0.000036264063347 * time_j * time_j + 0.0000000339369576777 * time_j * time_j * time_j; /* longitude of Lunar Node */

            double ge = Math.Acos(Math.Cos(omega) * Math.Cos(i) - Math.Sin(omega) * Math.Sin(i) * Math.Cos(ghc));


            double gk = Math.Asin(Math.Sin(i) * Math.Sin(ghc) / Math.Sin(ge));

            double h = RAD(15.0 * (julian_hour - 12.0) - lgde);
            double p = h + ghm - gk;

            /* apply correction to moon's longitude */

            double si = Math.Cos(ghc) * Math.Cos(gk) + Math.Sin(ghc) * Math.Sin(gk) * Math.Cos(omega);
            double ki = Math.Sin(omega) * Math.Sin(ghc) / Math.Sin(ge);
            double gi = 2.0 * Math.Atan(ki / (1 + si));
            double gq = ghc - gi;

            /* compute Mean Anomaly */
            double gls = gmm - gq;

            double clm = gls + 2 * e * Math.Sin(gmm - gms) + 1.25 * e * e * Math.Sin(2.0 * (gmm - gms)) + 3.75 * m * e * Math.Sin(gmm - 2.0 * ghm + gms) + 1.375 * m * m * Math.Sin(2.0 * (gmm - ghm));

            double gpp = 4.90822941839 + 0.0300025492114 * time_j + 0.00000785398163397 * time_j * time_j + 0.0000000533295049220 * time_j * time_j * time_j;/* longitude of the lunar perigee *//* Earth perihelion */
            double ee = 0.01675104 - 0.00004180 * time_j - 0.000000126 * time_j * time_j;
            double ha = h + ghm;
            double gps = ghm + 2.0 * ee * Math.Sin(ghm - gpp);

            /* calculate rsa - SEA_LEVEL_FACTOR for latitude */
            double term = Math.Sqrt(1.0 / (1.0 + 0.006738 * SQ2(Math.Sin(ltde))));
            // rsa is the site radius: a scaled by the latitude term, plus based. At the equator
            // the term is 1, so rsa = a + based.
            double rsa = a * term + based;

            term = 1.0 - e * e;
            double d2 = 1.0 / (c * term);

            double d3 = 1.0 - ee * ee;
            double d5 = 1.0 / (c1 * d3);

            /* calc dfa for longitude and altitude */
            term = 1.0 / c + d2 * e * Math.Cos(gmm - gms) + d2 * e * e * Math.Cos(2.0 * (gmm - gms)) + 1.875 * d2 * m * e * Math.Cos(gmm - 2.0 * ghm + gms) + d2 * m * m * Math.Cos(2.0 * (gmm - ghm));

            double d8 = 1.0 / term;

            term = 1.0 / c1 + d5 * ee * Math.Cos(ghm - gpp);

            double da = 1.0 / term;

            // term is reused here to hold the lunar tide. It applies 3x² - 1 and 5x³ - 3x to one
            // cosine expression x, written out three times, over the lunar distance d8.
            term = mu * M * rsa / SQ3(d8) * (3.0 * SQ2(Math.Sin(ltde) * Math.Sin(ge) * Math.Sin(clm) + Math.Cos(ltde) * (SQ2(Math.Cos(0.5 * ge)) * Math.Cos(clm - p) + SQ2(Math.Sin(0.5 * ge)) * Math.Cos(clm + p))) - 1.0) + 1.5 * (mu * M * SQ2(rsa) / SQ4(d8)) * (5.0 * SQ3(Math.Sin(ltde) * Math.Sin(ge) * Math.Sin(clm) + Math.Cos(ltde) * (SQ2(Math.Cos(0.5 * ge)) * Math.Cos(clm - p) + SQ2(Math.Sin(0.5 * ge)) * Math.Cos(clm + p))) - 3.0 * (Math.Sin(ltde) * Math.Sin(ge) * Math.Sin(clm) + Math.Cos(ltde) * (SQ2(Math.Cos(0.5 * ge)) * Math.Cos(clm - p) + SQ2(Math.Sin(0.5 * ge)) * Math.Cos(clm + p))));

            // The solar term keeps only the 3x² - 1 part, with its own x built from omega, gps and
            // ha, over the solar distance da.
            double shm = mu * S * rsa / SQ3(da) * (3.0 * SQ2(Math.Sin(ltde) * Math.Sin(omega) * Math.Sin(gps) + Math.Cos(ltde) * (SQ2(Math.Cos(0.5 * omega)) * Math.Cos(gps - ha) + SQ2(Math.Sin(0.5 * omega)) * Math.Cos(gps + ha))) - 1.0);

            double rt = 1.0 + h2 - 1.5 * k2;

            moon_tide = term * 1000.0 * rt;
            solar_tide = shm * 1000.0 * rt;

            return (moon_tide + solar_tide);
        }
    }
}
