using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cytatec.Alg.Ixdalin.XT1200;
using HalconDotNet;
using Xunit;

namespace IxdalinHalcon_XT1200.Utils.Tests
{
    public class RegionCalcTests
    {
        //contacts: left and right rectangle, rows 5..25
        private static readonly HTuple Row1 = new HTuple(5, 5), Col1 = new HTuple(0, 35),
            Row2 = new HTuple(25, 25), Col2 = new HTuple(25, 59);

        //writes the drawing as a binary PGM and reads it as the tablet does
        private static HObject Image(int height, int width, int maxval, Func<int, int, int> gray)
        {
            // The header holds a comment line, so reading must skip it; above maxval 255 each
            // pixel takes two bytes, high byte first.
            var pgm = new List<byte>(Encoding.ASCII.GetBytes($"P5\n# drawn by the test\n{width} {height}\n{maxval}\n"));
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                {
                    if (maxval > 255) pgm.Add((byte)(gray(r, c) >> 8));
                    pgm.Add((byte)gray(r, c));
                }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pgm.ToArray());
            HOperatorSet.ReadImage(out HObject image, path);
            File.Delete(path);
            return image;
        }

        private static (double Area, double Row, double Col) Center(HObject region)
        {
            HOperatorSet.AreaCenter(region, out HTuple area, out HTuple row, out HTuple col);
            return (area.D, row.D, col.D);
        }

        //dark 10x10 contacts (50) on 200, with a bright hole in the left one and a dark speck beside it
        private static HObject Contacts() => Image(40, 60, 255, (r, c) =>
            (r, c) == (22, 20) || (r >= 10 && r <= 19 && (c >= 5 && c <= 14 || c >= 45 && c <= 54) && (r, c) != (14, 9)) ? 50 : 200);

        //bright vertical lines (200) on 50 at columns 15 and 44 split each rectangle in two; optional gap at (15, 15)
        private static HObject Ridges(bool gap) => Image(40, 60, 255, (r, c) =>
            (c == 15 || c == 44) && !(gap && (r, c) == (15, 15)) ? 200 : 50);

        [Fact]
        public void CalcKontaktstueckCenters_FindsBothContacts()
        {
            RegionCalc.CalcKontaktstueckCenters(Row1, Col1, Row2, Col2, 100, out HObject rects, out HObject region,
                out HTuple rows, out HTuple cols, 0, Contacts());

            //hole filled up, speck dropped
            Assert.Equal((14.5, 14.5, 9.5, 49.5), (rows[0].D, rows[1].D, cols[0].D, cols[1].D));
            // Two 10x10 contacts, 2 × 100 pixels.
            Assert.Equal(200, Center(region).Area);
            HOperatorSet.AreaCenter(rects, out HTuple rectAreas, out _, out _);
            // Bounds are inclusive: rows 5..25 are 21 rows, columns 0..25 are 26 and columns
            // 35..59 are 25.
            Assert.Equal(new[] { 21 * 26, 21 * 25 }, new[] { rectAreas[0].I, rectAreas[1].I });

            //only the right rectangle passed in
            RegionCalc.CalcKontaktstueckCenters(Row1[1], Col1[1], Row2[1], Col2[1], 100, out _, out region,
                out rows, out cols, 0, Contacts());
            // A single rectangle gives a single centre.
            Assert.Equal((1, 14.5, 49.5, 100.0), (cols.Length, rows[0].D, cols[0].D, Center(region).Area));
        }

        [Fact]
        public void CalcKontaktstueckCenters2_BurnsThePartAtTheInnerEdge()
        {
            // dynThresh 30, smooth 5, and no opening.
            RegionCalc.CalcKontaktstueckCenters2(Row1, Col1, Row2, Col2, 30, 5, 0, out _, out HObject region,
                out HTuple rows, out HTuple cols, 0, Ridges(false));

            //the larger outer parts (columns 0..14 and 45..59) do not touch the seed lines
            Assert.Equal((15.0, 15.0, 20.5, 39.0), (rows[0].D, rows[1].D, cols[0].D, cols[1].D));
            // The inner parts are columns 16..25 (10 columns) and 35..43 (9 columns), 21 rows
            // each, with centres 20.5 and 39.
            Assert.Equal(21 * 10 + 21 * 9, Center(region).Area);

            //only the right rectangle passed in
            RegionCalc.CalcKontaktstueckCenters2(Row1[1], Col1[1], Row2[1], Col2[1], 30, 5, 0, out _, out region,
                out rows, out cols, 0, Ridges(false));
            Assert.Equal((1, 15.0, 39.0, 21.0 * 9), (cols.Length, rows[0].D, cols[0].D, Center(region).Area));
        }

        [Fact]
        public void RegionClip_KeepsTheOuterStripOfEachContact()
        {
            RegionCalc.CalcKontaktstueckCenters(Row1, Col1, Row2, Col2, 100, out _, out HObject region,
                out _, out HTuple cols, 3, Contacts());
            // Both ends are inclusive, so columns 5..8 and 51..54 remain, giving centres 6.5 and
            // 52.5 and an area of 2 × 40.
            Assert.Equal((6.5, 52.5), (cols[0].D, cols[1].D));
            Assert.Equal(80, Center(region).Area);

            RegionCalc.CalcKontaktstueckCenters2(Row1, Col1, Row2, Col2, 30, 5, 0, out _, out _,
                out _, out cols, 3, Ridges(false));
            // Centre of columns 16..19 in the left part and of 40..43 in the right part, the sides
            // away from the middle.
            Assert.Equal((17.5, 41.5), (cols[0].D, cols[1].D));
        }

        [Fact]
        public void RegionOpen_CutsTheThinConnection()
        {
            RegionCalc.CalcKontaktstueckCenters2(Row1, Col1, Row2, Col2, 30, 5, 0, out _, out _,
                out _, out HTuple cols, 0, Ridges(true));
            //the gap joins both parts: rectangle less 20 line pixels
            Assert.Equal((21.0 * (325 - 15) + 15) / 526, cols[0].D, 9);

            // An opening of 1.5 cuts the one-pixel bridge at (15, 15), so only columns 16..25
            // remain, with centre 20.5.
            RegionCalc.CalcKontaktstueckCenters2(Row1, Col1, Row2, Col2, 30, 5, 1.5, out _, out _,
                out _, out cols, 0, Ridges(true));
            Assert.Equal(20.5, cols[0].D);
        }

        [Fact]
        public void CalcBase_FillsAboveTheTiltedLine()
        {
            //line through (12 - 2, 5) at 45°: from (15, 0) to (5, 10); column c holds rows 0..15-c
            RegionCalc.calcBase(Math.PI / 4, 12.0, 5.0, 11, out HObject region, 2);

            var (area, row, col) = Center(region);
            // Columns 0..10 hold 16 down to 6 rows: 16 + 15 + … + 6 = 121.
            Assert.Equal(121, area);
            // The row sums per column are 120 + 105 + … + 15 = 660, and the column sums Σ c·(16 −
            // c) come to 495.
            Assert.Equal(660.0 / 121, row, 9);
            Assert.Equal(495.0 / 121, col, 9);
        }

        [Fact]
        public void DetectSensor_Optical_FindsTheRoundSensor()
        {
            //disc of radius 10 (317 pixels), a bright speck far outside
            HObject image = Image(60, 60, 255, (r, c) =>
                (r - 30) * (r - 30) + (c - 30) * (c - 30) <= 100 ? 200 : r == 5 && c <= 6 && c >= 5 ? 150 : 20);

            // Radius 10, gray threshold 100, highest gray 255.
            RegionCalc.DetectSensor_Optical(image, 10, 100, 255, out HObject circle, out HObject contours);

            Assert.Equal((317.0, 30.0, 30.0), Center(contours));
            HOperatorSet.SmallestRectangle1(circle, out HTuple r1, out HTuple c1, out HTuple r2, out HTuple c2);
            // Centre 30 ± radius 10; the speck at row 5, though above 100, stays out.
            Assert.Equal((20, 20, 40, 40), (r1.I, c1.I, r2.I, c2.I));
        }

        [Fact]
        public void DetectSensor_Optical_OpensABlobFarFromRound()
        {
            //disc of radius 8.5 (225 pixels) with a spike to (30, 40); the opening by 8.5 leaves the disc
            HObject image = Image(60, 60, 255, (r, c) =>
                (r - 30) * (r - 30) + (c - 30) * (c - 30) <= 72.25 || r == 30 && c >= 30 && c <= 40 ? 200 : 20);

            RegionCalc.DetectSensor_Optical(image, 10, 100, 255, out _, out HObject contours);

            Assert.Equal((225.0, 30.0, 30.0), Center(contours));
        }

        [Theory]
        [InlineData(255, 10, 150, 200, 149)]
        [InlineData(65535, 1000, 2500, 3550, 2490)]    //bins of 10 gray values from 1000
        public void CalcInitGraySensor_Optical_CountsFromTheTop(int maxval, int dark, int mid, int bright, int expected)
        {
            //6 bright and 4 mid pixels; radius 12 wants 0.0486 * 144 = 7 of them
            HObject image = Image(10, 10, maxval, (r, c) => r == 0 && c < 6 ? bright : r == 1 && c < 4 ? mid : dark);

            // The expected value is one bin below mid: for byte a bin is one gray value, and for
            // uint2 2500 falls in bin (2500 − 1000)·255/2550 = 150, so bin 149 starts at 1000 +
            // 149·10 = 2490.
            Assert.Equal(expected, RegionCalc.CalcInitGraySensor_Optical(image, 12));
        }
    }
}
