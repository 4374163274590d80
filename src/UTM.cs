/*
 * Converts latitude and longitude in degrees into transverse Mercator zone coordinates or polar
 * stereographic ones. LatLon_To_zoneNo picks a zone, or -1 outside latitudes -80 to 84, and the
 * two-argument LatLon_To_UTM passes that on, so -1 routes a point into the polar branch.
 * Ellipsoid_Name_index is the shared state: it selects one entry from two parallel tables that
 * every conversion reads. LatLon_To_Deg turns degree-and-minute text into signed decimal degrees,
 * returning 0 for text it cannot read.
 */
using System;

namespace GDownloader
{
    public class UTM
    {
        /// <summary>
        /// Index into both ellipsoid tables, which hold 54 entries each, so it must stay between 0
        /// and 53 or a conversion throws IndexOutOfRangeException.
        /// </summary>
        public int Ellipsoid_Name_index = 52;
        public int UTM_zone_No = int.MaxValue;
        /// <summary>
        /// Scale factor on the central meridian; every series coefficient below is multiplied by
        /// it.
        /// </summary>
        private const Double k0 = 0.9996;
        private const Double k0_ups = 0.994;
        /// <summary>
        /// Central meridian of a 6-degree zone: zone 31 gives 30*6+3-180 = 3, zone 1 gives -177;
        /// the -1 polar marker passes through unchanged.
        /// </summary>
        public double Longitude_of_Origin(int zoneNo)
        {
            if (zoneNo == -1) return -1;
            else return ((zoneNo - 1) * 6) + 3 - 180;
        }
        /// <summary>
        /// Zones count 6-degree strips eastward from -180: Lon 4.35 gives ceil(184.35/6) =
        /// ceil(30.725) = 31. Latitudes above 84 or below -80 get -1, which LatLon_To_UTM treats as
        /// polar.
        /// </summary>
        public int LatLon_To_zoneNo(Double Lat, Double Lon)
        {
            if ((Lat > 84 || Lat < -80)) return -1;
            else
            {
                int zoneNo = (int)(Math.Ceiling((180d + Lon) / 6));
                // A longitude exactly on a zone boundary goes to the eastern zone, so -180 gives
                // zone 1 and 6 gives zone 32 instead of 31; 180 stays in zone 60.
                if ((zoneNo * 6 - 180) == Lon && Lon < 180) zoneNo++;
                // Between latitudes 56 and 64, zone 31 points at or east of 3 degrees (9 - Lon <=
                // 6) move to zone 32, so Lat 60, Lon 4 yields 32.
                if ((Lat >= 56) && (Lat <= 64))
                {
                    if (zoneNo == 31)
                        if (Longitude_of_Origin(32) - Lon <= 6d) zoneNo = 32;
                }
                else if ((Lat >= 72) && (Lat <= 84))
                {
                    // Between latitudes 72 and 84, zones 32, 34 and 36 are never returned: each
                    // splits at its central meridian (9, 21, 33), west going to the zone below and
                    // the rest to the zone above.
                    if (zoneNo == 32)
                    {
                        if (Lon - Longitude_of_Origin(32) < 0) zoneNo = 31;
                        else zoneNo = 33;
                    }
                    if (zoneNo == 34)
                    {
                        if (Lon - Longitude_of_Origin(34) < 0) zoneNo = 33;
                        else zoneNo = 35;
                    }
                    if (zoneNo == 36)
                    {
                        if (Lon - Longitude_of_Origin(36) < 0) zoneNo = 35;
                        else zoneNo = 37;
                    }
                }
                return zoneNo;
            }
        }

        /// <summary>
        /// Semi-major axes, paired by index with ellipsoid__f, which holds inverse flattenings; the
        /// conversion takes 1 over the selected one to get f.
        /// </summary>
        double[] ellipsoid_a = new double[]{ 6377563.396,  6378160,     6378160,     6378135,     6377397.155, 
			6377483.865,  6377492.0176, 6378293.64520876, 6378206.4,   6378450.0475489, 
			6378249.145,   6378306.3696,   6378249.145,   6378249.145,   6378249.200, 
			6378300.789,  6377019.270,  6377276.345,  6377298.556,  6377299.151,
			6377295.664,  6377276.345,  6377298.556,  6377304.063,  6377301.243,
			6377304.063,  6377295.664,  6377309.613,  6377298.556,  6378150.000,
			6378155.000,  6378160.000,  6378160.000,  6378137.000,  6378388.000,
			6378388.000,  6378200.000,  6378270.000,  6378160.000,  6378388.000,
			6378245.000,  6377340.189,  6377304.063,  6378155.000,  6378145.000,
			6376523.000,  6378160.000,  6378298.300,  6378300.000,  6378165.000,
			6378145.000,  6378135.000,  6378137.000,  6378140.000
		    };

        double[] ellipsoid__f = new double[]{ 299.3249646,         298.249997276158,   298.25,    298.257,    299.1528128,
			299.1528128,   299.1528,       294.26067636926473, 294.97869821389768,294.978697164675,
			293.465,   293.46630765563642,293.465,   293.4663077,293.46602129362665,
			293.466,   300.0,              300.80170000000004,  300.80170000000004,  300.8017255, 
			300.8017,  300.801698010257,   300.801695730853,    300.8017  ,   300.801694777354, 
           300.801700097124,300.80170120309,    300.815895223234,  300.8017 ,    298.300,
           298.299993265267,298.247167427,    298.25 ,      298.257222101,296.959263,
			297.00,        298.3,          296.99999399320402, 298.246998807038,297,
			298.3   ,      299.324965463529,300.8017 ,       298.3 ,       298.25,
			308.6409971,   298.249997276158, 294.72999999999996, 296.00,       298.3,
			298.25,        298.259999775532, 298.257223563,  298.257 };

        /**
 * converts lat/long to UTM coordinates
 * 
 * Equations from USGS Bulletin 1532 
 *  *
 ** @param lat Latitude
 ** @param lon Longitude
 ** @return 2-element array with {Northing,Easting}
 */
        public Double[] LatLon_To_UTM(Double Lat, Double Lon, int zoneNo)
        {
            //too optimer wordt omgezet naar Radia. zodanig dan bijna alen nog maar float operaties zijn.
            Double LAT = Lat * Math.PI / 180;
            Double LON = Lon * Math.PI / 180;
            Double[] UTM = { -1, -1 };
            double a = ellipsoid_a[Ellipsoid_Name_index];
            double f = 1 / ellipsoid__f[Ellipsoid_Name_index];
            double e2 = f * (2 - f);
            double cosLAT = Math.Cos(LAT);
            double sinLAT = Math.Sin(LAT);
            // Exactly 0 for either coordinate, which is also what LatLon_To_Deg returns for
            // unreadable text, yields {-1, -1} before any projection.
            if (Lat == 0 || Lon == 0) return UTM;
            // Zone -1 selects the polar stereographic formulas, whose northing and easting both
            // start from 2,000,000.
            if (zoneNo == -1)
            {
             // Polar Stereographic projection (UPS)
                if (LAT < 0)
                {
                    // Southern points are folded to positive latitude with a matching sine sign
                    // flip, so one formula serves both poles; the untouched Lat sign still decides
                    // the northing direction.
                    LAT = -LAT;
                    sinLAT = -sinLAT;
                }
                // e is the first eccentricity, the square root of e2.
                Double e = Math.Sqrt(e2);
                Double k_ups = 2 * a / Math.Pow(1 - e2, 0.5) * Math.Pow((1 - e) / (1 + e), e / 2);
                Double k_Lat = k0_ups * k_ups * Math.Pow((1 + e * sinLAT) / (1 - e * sinLAT), e / 2) * Math.Tan((Math.PI / 4) - LAT / 2);

                // In the north the cosine term is subtracted from 2,000,000, in the south added;
                // easting adds the sine term in both.
                if (Lat > 0) UTM[0] = 2000000 - k_Lat * Math.Cos(LON);
                else UTM[0] = 2000000 + k_Lat * Math.Cos(LON);
                UTM[1] = 2000000 + k_Lat * Math.Sin(LON);
                return UTM;
            }
            {// UTM
                // Projection Constants *********
                LON = LON - ((Longitude_of_Origin(zoneNo) * Math.PI) / 180); // Longitude of Origin
                // n is the second eccentricity squared, e2/(1-e2), and t is f/(2-f), the parameter
                // of the meridional arc series.
                Double n = e2 / (1 - e2);
                double n2 = n * n; double n3 = n2 * n; double n4 = n3 * n;
                double t = f / (2.0 - f);
                double t2 = t * t; double t3 = t2 * t; double t4 = t3 * t; double t5 = t4 * t;

                // _cosLAT holds cos squared and _cosLAT2 to _cosLAT4 its 4th, 6th and 8th powers;
                // the _sinLAT names match, and tanLAT2 to tanLAT8 are true even powers of the
                // tangent.
                double _cosLAT = cosLAT * cosLAT; double _cosLAT2 = _cosLAT * _cosLAT; double _cosLAT3 = _cosLAT2 * _cosLAT; double _cosLAT4 = _cosLAT3 * _cosLAT;
                double _sinLAT = sinLAT * sinLAT; double _sinLAT2 = _sinLAT * _sinLAT; double _sinLAT3 = _sinLAT2 * _sinLAT; double _sinLAT4 = _sinLAT3 * _sinLAT;

                double tanLAT = sinLAT / cosLAT;
                double tanLAT2 = _sinLAT / _cosLAT;
                double tanLAT4 = _sinLAT2 / _cosLAT2;
                double tanLAT6 = _sinLAT3 / _cosLAT3;
                double tanLAT8 = _sinLAT4 / _cosLAT4;

                // Radius of Curvature
                double v = (a * (1 - e2)) / Math.Pow((1 - (e2 * _sinLAT)), 1.5);
                // v is the meridional radius of curvature; multiplying by 1 + n cos² makes ni
                // equal a / sqrt(1 - e2 sin²), which every coefficient from j to q uses.
                double ni = v * (1 + n * _cosLAT);

                // Meridional Arc
                double q1 = a * (1 - t + 5.0 / 4.0 * (t2 - t3) + 1.265625 * (t4 - t5));
                double q2 = 3.0 / 2.0 * a * (t - t2 + 7.0 / 8.0 * (t3 - t4) + 0.859375 * t5);
                double q4 = 15.0 / 16.0 * a * (t2 - t3 + 0.75 * (t4 - t5));
                double q6 = 35.0 / 48.0 * a * (t3 - t4 + 11.0 / 16.0 * t5);
                double q8 = 315.0 / 512.0 * a * (t4 - t5);
                Double s = q1 * LAT - q2 * Math.Sin(2 * LAT) + q4 * Math.Sin(4 * LAT) - q6 * Math.Sin(6 * LAT) + q8 * Math.Sin(8 * LAT);

                // Northing = k_UTM + j * LON^2 + k * LON^4 + l * LON^6 + mm * LON^8
                // Easting = 500000 + n0 * LON + o * LON^3 + p * LON^5 + q * LON^7

                // k0 = Central Meridian Scale Factor

                double k_UTM = s * k0;
                // j, k, l and mm scale even powers of the longitude offset for northing, n0, o, p
                // and q odd powers for easting, so a point on the central meridian gets easting
                // 500000 and northing k0*s.
                double j = (ni * sinLAT * cosLAT * k0) / 2.0;
                double k = (ni * sinLAT * _cosLAT * cosLAT * k0) / 24.0 * (5 - tanLAT2 + 9 * n * _cosLAT + 4 * n2 * _cosLAT2);
                double l =
                  (ni * sinLAT * _cosLAT2 * cosLAT * k0) / 720.0 *
                  (61 - 58 * tanLAT2 + tanLAT4 + 270 * n * _cosLAT -
                   330 * tanLAT2 * n * _cosLAT + 445 * n2 * _cosLAT2 +
                   324 * n3 * _cosLAT3 - 680 * tanLAT2 * n2 * _cosLAT2 +
                   88 * n4 * _cosLAT4 - 600 * tanLAT2 * n3 * _cosLAT3 -
                   192 * tanLAT2 * n4 * _cosLAT4);
                double mm =
                  (ni * sinLAT * _cosLAT3 * cosLAT * k0) / 40320 * (1385 - 3111 * tanLAT2 +
                                                                  543 * tanLAT4 - tanLAT6);
                double n0 = ni * cosLAT * k0;
                double o = (ni * _cosLAT * cosLAT * k0) / 6.0 * (1 - tanLAT2 + n * _cosLAT);
                double p = (ni * _cosLAT2 * cosLAT * k0) / 120.0 *
                 (5 - 18 * tanLAT2 + tanLAT4 + 14 * n * _cosLAT - 58 *
                  tanLAT2 * n * _cosLAT + 13 * n2 * _cosLAT2 + 4 * n3 * _cosLAT3 - 64 * tanLAT2 * n2 *
                  _cosLAT2 - 24 * tanLAT2 * n3 * _cosLAT3);

                double q = (ni * _cosLAT3 * cosLAT * k0) / 5040.0 * (61 - 479 * tanLAT2 + 179 * tanLAT4 - tanLAT6);
                UTM[0] = k_UTM + Math.Pow(LON, 2) * j + Math.Pow(LON, 4) * k + Math.Pow(LON, 6) * l + Math.Pow(LON, 8) * mm;
                UTM[1] = 500000 + (LON * n0) + Math.Pow(LON, 3) * o + Math.Pow(LON, 5) * p + Math.Pow(LON, 7) * q;
                // Southern northings are negative here, so 10,000,000 is added: Lat -10 on a
                // central meridian, with k0*s about -1,105,400, ends near 8,894,600.
                if (UTM[0] < 0) UTM[0] = UTM[0] + 1e7;
                return UTM;
            }
        }
        /// <summary>
        /// The zone comes from the point itself, so points beyond the latitude limits come back as
        /// polar stereographic coordinates.
        /// </summary>
        public Double[] LatLon_To_UTM(Double Lat, Double Lon)
        {
            return LatLon_To_UTM(Lat, Lon, LatLon_To_zoneNo(Lat, Lon));
        }
        /// <summary>
        /// Reads text such as 00412.300W: everything up to two digits before the point is degrees
        /// (4), the rest minutes (12.300), giving 4.205, negated to -4.205 by the W.
        /// </summary>
        public Double LatLon_To_Deg(string coords)
        {
            // Empty text, five characters or fewer, no point, fewer than two characters before the
            // minutes, or any parse error all give 0.
            if (coords == "") return 0;
            double Lat_Lon;
            System.Globalization.NumberFormatInfo ni = new System.Globalization.NumberFormatInfo();
            ni.NumberDecimalSeparator = ".";
            if (coords.Length > 5)
            {
                try
                {
                    int posPoint = coords.IndexOf('.');      //positie van de punt
                    if (posPoint < 4) return 0;                     //te weinig data gevonden
                    Lat_Lon = Double.Parse(coords.Substring(0, posPoint - 2), ni); //graden
                    // The rest of the text, starting two digits before the point, holds the
                    // minutes: "30.500N" here, giving 51 + 30.5 / 60 = 51.5083. A trailing letter
                    // is left out of the minutes.
                    Lat_Lon += Double.Parse(coords.Substring(posPoint - 2, coords.Length - posPoint + (Char.IsLetter(coords, coords.Length - 1) ? 1 : 2)), ni) / 60; //minuten
                    // A W, S, w or s anywhere in the text negates the result.
                    if (coords.Contains("W") || coords.Contains("S") || coords.Contains("w") || coords.Contains("s")) Lat_Lon = -Lat_Lon;
                    return Lat_Lon;
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }
        public UTM()
        {
        }
    }
}
