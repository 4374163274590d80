/*
 * Checks a UTM converter against fixed reference values for zone numbers, projected coordinates
 * (index 0 is the northing, index 1 the easting), polar points and degree-minute text parsing.
 */
using Xunit;

namespace GDownloader.Tests
{
    public class UTMTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the ellipsoid change in the first test
        /// never reaches the others.
        /// </summary>
        readonly UTM utm = new UTM();

        [Fact]
        public void ProjectsInTheZoneOfThePoint()
        {
            double[] paris = utm.LatLon_To_UTM(48.8583, 2.2945);
            Assert.Equal(5411943.794, paris[0], 2);
            Assert.Equal(448251.898, paris[1], 2);
            Assert.Equal(31, utm.LatLon_To_zoneNo(48.8583, 2.2945));
            // A plain 6-degree zone formula gives 31 here and 32 on the next line; the expected
            // values follow the UTM standard's Norway and Svalbard exceptions.
            Assert.Equal(32, utm.LatLon_To_zoneNo(60, 5));
            Assert.Equal(33, utm.LatLon_To_zoneNo(75, 10));
            utm.Ellipsoid_Name_index = 0;
            Assert.Equal(5548122.256, utm.LatLon_To_UTM(50.0876, 14.42)[0], 2);
        }

        [Fact]
        public void SouthernHemisphereGetsTheFalseNorthing()
        {
            double[] sydney = utm.LatLon_To_UTM(-33.8568, 151.2153);
            Assert.Equal(6252288.753, sydney[0], 2);
            Assert.Equal(334900.570, sydney[1], 2);
        }

        [Fact]
        public void PolarPointsUseTheStereographicProjection()
        {
            Assert.Equal(-1, utm.LatLon_To_zoneNo(85, 30));
            Assert.Equal(new[] { 1518959.788, 2277728.696 }, utm.LatLon_To_UTM(85, 30), (x, y) => System.Math.Abs(x - y) < 0.01);
            Assert.Equal(new[] { 2481040.212, 2277728.696 }, utm.LatLon_To_UTM(-85, 30), (x, y) => System.Math.Abs(x - y) < 0.01);
        }

        [Fact]
        public void DegreeMinuteTextBecomesDegrees()
        {
            // 51 degrees plus 30.5/60 gives 51.508333. W and S make the result negative, and a
            // value with no letter stays positive.
            Assert.Equal(51.508333, utm.LatLon_To_Deg("5130.500N"), 6);
            Assert.Equal(-0.125, utm.LatLon_To_Deg("00007.500W"), 6);
            Assert.Equal(-33.5, utm.LatLon_To_Deg("3330.000S"), 6);
            Assert.Equal(51.50925, utm.LatLon_To_Deg("5130.555"), 6);
            Assert.Equal(0, utm.LatLon_To_Deg(""));
            Assert.Equal(0, utm.LatLon_To_Deg("30.500N"));
        }
    }
}
