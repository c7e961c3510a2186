using System;
using HalconDotNet;
using Cytatec.Alg.AlgHalconLib.Utils;

namespace Cytatec.Alg.Ixdalin.XT1200
{
    public class RegionCalc
    {

        //bei HOperatorSet in HALCON kann man durchaus mehr als einf yx eingeben
        //deshalb hat man mehr Funktionen bei HOperatorSet
        public static void CalcKontaktstueckCenters(
            HTuple row1, HTuple column1, HTuple row2,
            HTuple column2, double thresh, out HObject kont_stk_regs,
            out HObject region1, out HTuple r_centers, out HTuple c_centers,
            double regionClip, HObject ImageCore)
        {
            // Finds up to two contact regions inside the given rectangles and returns their union,
            // the rectangles and each region's centroid. The working objects start empty so the
            // first Dispose in the loop has something to release.
            HOperatorSet.GenEmptyObj(out HObject ho_Rectangle);
            HOperatorSet.GenEmptyObj(out HObject ho_Rectangle1);
            HOperatorSet.GenEmptyObj(out HObject ho_ImageReduced);
            HOperatorSet.GenEmptyObj(out HObject ho_Region);

            r_centers = new HTuple();
            c_centers = new HTuple();

            HTuple hv_kont_stk1_r1 = new HTuple(),     //left Kontaktstueck row1
                   hv_kont_stk1_c1 = new HTuple(),     //left Kontaktstueck column1
                   hv_kont_stk1_r2 = new HTuple(),     //left Kontaktstueck row2
                   hv_kont_stk1_c2 = new HTuple(),     //left Kontaktstueck column2
                   hv_Area = new HTuple(),             //area of region       
                   hv_clipStart = new HTuple(),        //clipping coordinates
                   hv_clipEnd = new HTuple(),
                   hv_clipRowMin = new HTuple(),       //clipping coordinates
                   hv_clipRowMax = new HTuple(),
                   hv_clipColMin = new HTuple(),       //clipping coordinates
                   hv_clipColMax = new HTuple();

            // The left contact is the one with the smaller left column, and a tie picks index 1.
            // With any count other than two it stays -1, which disables clipping and makes every
            // rectangle count as "not left".
            int leftKonIdx = -1;
            if (column1.Length == 2)
            {
                if (column1[0].D < column1[1].D)
                    leftKonIdx = 0;
                else leftKonIdx = 1;
            }

            HOperatorSet.GenEmptyObj(out kont_stk_regs);
            // region1 starts as one empty region rather than no object, so Union2 in the loop has
            // a region to pair with on the first pass.
            HOperatorSet.GenEmptyRegion(out region1);

            // At most two rectangles are handled, and row1 sets the count. column1, row2 and
            // column2 must be at least as long.
            for (int hv_i = 0; hv_i <= 1 && hv_i < row1.Length; hv_i++)
            {
                hv_kont_stk1_r1 = row1[hv_i];
                hv_kont_stk1_c1 = column1[hv_i];
                hv_kont_stk1_r2 = row2[hv_i];
                hv_kont_stk1_c2 = column2[hv_i];
                if ((int)hv_kont_stk1_r1.TupleLength().TupleGreater(0) != 0)
                {
                    // Rectangles whose corners are out of order are skipped. They add no outline,
                    // no region and no center at that index.
                    if ((int)hv_kont_stk1_r1.TupleLessEqual(hv_kont_stk1_r2)
                            .TupleAnd(hv_kont_stk1_c1.TupleLessEqual(hv_kont_stk1_c2)) != 0)
                    {
                        //generate a rectangle, which ensures that the contacts are within it
                        ho_Rectangle.Dispose();
                        HOperatorSet.GenRectangle1(out ho_Rectangle, hv_kont_stk1_r1, hv_kont_stk1_c1,
                            hv_kont_stk1_r2, hv_kont_stk1_c2);

                        //gather the generated rectangle for highlighting results
                        ho_Rectangle1.Dispose();
                        // ConcatObj writes a new object, so the old collection is copied first to
                        // allow disposing kont_stk_regs before it is reassigned.
                        ho_Rectangle1 = kont_stk_regs.CopyObj(1, -1);
                        kont_stk_regs.Dispose();
                        HOperatorSet.ConcatObj(ho_Rectangle1, ho_Rectangle, out kont_stk_regs);

                        //reduce the current 2.5D image with the contour rectangle
                        ho_ImageReduced.Dispose();
                        HOperatorSet.ReduceDomain(ImageCore, ho_Rectangle, out ho_ImageReduced);

                        //now only the rectangle region is 'left' in the 2.5D image -
                        //> only the contacts can be seen
                        //test if we can decrease the exposed time to get clear contacts, even
                        //if we removed them with e.g. a tape

                        //Therefore we threshold the image - the idea is to avoid blurrinesses
                        //and possible lamp relections
                        ho_Region.Dispose();
                        // Keeps only gray values from 0 up to thresh inside the rectangle.
                        HOperatorSet.Threshold(ho_ImageReduced, out ho_Region, 0, thresh);

                        //Then we connect everything to delete isolated small parts which
                        //are more or less enlightened
                        ho_ImageReduced.Dispose();
                        HOperatorSet.Connection(ho_Region, out ho_ImageReduced);

                        //After that we delete the small regions - so that only our wanted one is left
                        ho_Region.Dispose();
                        // With 100 percent, max_area keeps the connected component with the
                        // largest area, and SelectObj then takes the first one.
                        HOperatorSet.SelectShapeStd(ho_ImageReduced, out ho_Region, "max_area", 100);

                        //Now we have an object left, we select it
                        ho_ImageReduced.Dispose();
                        HOperatorSet.SelectObj(ho_Region, out ho_ImageReduced, 1);

                        //Finally 'reestablish' the original shape of the raw image with fillup
                        ho_Region.Dispose();
                        HOperatorSet.FillUp(ho_ImageReduced, out ho_Region);


                        //=========================contact areas=====1==========================
                        //arrange coordinates of region in pdmchart_compute_contours for clipping
                        if (regionClip > 0 && leftKonIdx >= 0)
                        {
                            HOperatorSet.SmallestRectangle1(ho_Region, out hv_clipRowMin, out hv_clipColMin,
                                out hv_clipRowMax, out hv_clipColMax);
                            // The left contact keeps regionClip columns from its left edge, and
                            // the right contact keeps regionClip columns ending at its right edge.
                            // Example: clipColMin=120 and regionClip=40 keep columns 120 to 160.
                            if (hv_i == leftKonIdx)
                            {
                                hv_clipStart = hv_clipColMin;
                                hv_clipEnd = hv_clipColMin + regionClip;
                            }
                            else
                            {
                                hv_clipStart = hv_clipColMax - regionClip;
                                hv_clipEnd = hv_clipColMax;
                            }

                            //filter region only containing region between starting coordinates
                            ho_Rectangle.Dispose();
                            HOperatorSet.ClipRegion(ho_Region, out ho_Rectangle, hv_clipRowMin, hv_clipStart, hv_clipRowMax, hv_clipEnd);
                            ho_Region.Dispose();
                            ho_Region = ho_Rectangle.CopyObj(1, -1);
                        }


                        //Now calculat the fast out shape of our contiguous 'saucer'
                        HOperatorSet.AreaCenter(ho_Region, out hv_Area, out hv_kont_stk1_r1, out hv_kont_stk1_c1);

                        //union saucer regions of kontaktstuecke left and right
                        ho_Rectangle.Dispose();
                        HOperatorSet.Union2(region1, ho_Region, out ho_Rectangle);
                        region1.Dispose();
                        region1 = ho_Rectangle.CopyObj(1, -1);

                        // hv_kont_stk1_r1 and hv_kont_stk1_c1 now hold the region centroid, not
                        // the input corner. Centers are stored at the rectangle's index.
                        r_centers[hv_i] = hv_kont_stk1_r1.TupleSelect(0);
                        c_centers[hv_i] = hv_kont_stk1_c1.TupleSelect(0);
                    }
                }
            }

            ho_Rectangle.Dispose();
            ho_Rectangle1.Dispose();
            ho_ImageReduced.Dispose();
            ho_Region.Dispose();
        }
        /// <summary>
        /// Like CalcKontaktstueckCenters, but it finds contacts by local contrast against a
        /// mean-filtered image and grows them with Grassfire from the inner rectangle edge.
        /// </summary>
        public static void CalcKontaktstueckCenters2(HTuple row1, HTuple column1, HTuple row2,
            HTuple column2, double thresh, double smooth, double region_open, out HObject kont_stk_regs,
            out HObject region1, out HTuple r_centers, out HTuple c_centers,
            double regionClip, HObject ImageCore)
        {
            HOperatorSet.GenEmptyObj(out HObject ho_Rectangle);
            HOperatorSet.GenEmptyObj(out HObject ho_Rectangle1);
            HOperatorSet.GenEmptyObj(out HObject ho_ImageReduced);
            HOperatorSet.GenEmptyObj(out HObject ho_Region);
            HOperatorSet.GenEmptyObj(out HObject ho_ImageMean);
            HOperatorSet.GenEmptyObj(out HObject ho_ContourRegion);

            r_centers = new HTuple();
            c_centers = new HTuple();

            HTuple hv_kont_stk1_r1 = new HTuple(),     //left Kontaktstueck row1
                   hv_kont_stk1_c1 = new HTuple(),     //left Kontaktstueck column1
                   hv_kont_stk1_r2 = new HTuple(),     //left Kontaktstueck row2
                   hv_kont_stk1_c2 = new HTuple(),     //left Kontaktstueck column2
                   hv_Area = new HTuple(),             //area of region       
                   hv_clipStart = new HTuple(),        //clipping coordinates
                   hv_clipEnd = new HTuple(),
                   hv_clipRowMin = new HTuple(),       //clipping coordinates
                   hv_clipRowMax = new HTuple(),
                   hv_clipColMin = new HTuple(),       //clipping coordinates
                   hv_clipColMax = new HTuple();

            int leftKonIdx = -1;
            if (column1.Length == 2)
            {
                if (column1[0].D < column1[1].D)
                    leftKonIdx = 0;
                else leftKonIdx = 1;
            }

            HOperatorSet.GenEmptyObj(out kont_stk_regs);
            HOperatorSet.GenEmptyRegion(out region1);

            for (int hv_i = 0; hv_i <= 1 && hv_i < row1.Length; hv_i++)
            {
                hv_kont_stk1_r1 = row1[hv_i];
                hv_kont_stk1_c1 = column1[hv_i];
                hv_kont_stk1_r2 = row2[hv_i];
                hv_kont_stk1_c2 = column2[hv_i];
                if ((int)hv_kont_stk1_r1.TupleLength().TupleGreater(0) != 0)
                {
                    if ((int)hv_kont_stk1_r1.TupleLessEqual(hv_kont_stk1_r2)
                            .TupleAnd(hv_kont_stk1_c1.TupleLessEqual(hv_kont_stk1_c2)) != 0)
                    {
                        //generate a rectangle, which ensures that the contacts are within it
                        ho_Rectangle.Dispose();
                        HOperatorSet.GenRectangle1(out ho_Rectangle, hv_kont_stk1_r1, hv_kont_stk1_c1,
                            hv_kont_stk1_r2, hv_kont_stk1_c2);

                        //gather the generated rectangle for highlighting results
                        ho_Rectangle1.Dispose();
                        ho_Rectangle1 = kont_stk_regs.CopyObj(1, -1);
                        kont_stk_regs.Dispose();
                        HOperatorSet.ConcatObj(ho_Rectangle1, ho_Rectangle, out kont_stk_regs);

                        //reduce the current 2.5D image with the contour rectangle
                        ho_ImageReduced.Dispose();
                        HOperatorSet.ReduceDomain(ImageCore, ho_Rectangle, out ho_ImageReduced);

                        //now only the rectangle region is 'left' in the 2.5D image -
                        //> only the contacts can be seen
                        //test if we can decrease the exposed time to get clear contacts, even
                        //if we removed them with e.g. a tape

                        //half-way between rectangle borders and EXPOSURE_SMOOTH
                        ho_ImageMean.Dispose();
                        HOperatorSet.MeanImage(ho_ImageReduced, out ho_ImageMean, smooth, smooth);

                        //gray value threshold between region and two boundaries given by EXPOSURE_SMOOTH
                        ho_Region.Dispose();
                        // "light" marks pixels brighter than their local mean by at least thresh.
                        // Subtracting them from the rectangle keeps everything that is not such a
                        // bright spot as the contact candidate.
                        HOperatorSet.DynThreshold(ho_ImageReduced, ho_ImageMean, out ho_Region, thresh, "light");

                        //create actual contact region by substracting the two boundaries from each other
                        ho_ImageMean.Dispose();
                        HOperatorSet.Difference(ho_Rectangle, ho_Region, out ho_ImageMean);

                        //capture connection between left and right drops (small noise in region on EXPOSURE_SMOOTH 19.5.25)
                        if (region_open > 0)
                        {
                            ho_Region.Dispose();
                            // An opening with radius region_open breaks thin bridges between the
                            // contact and adjacent drops. A value of 0 or less skips it.
                            HOperatorSet.OpeningCircle(ho_ImageMean, out ho_Region, region_open);
                            ho_ImageMean.Dispose();
                            ho_ImageMean = ho_Region.CopyObj(1, -1);
                        }

                        ho_Region.Dispose();
                        if (hv_i == leftKonIdx)
                        {
                            // Seeds Grassfire with a vertical line on the rectangle edge that
                            // faces the other contact: the right edge c2 for the left contact and
                            // the left edge c1 for the other. When leftKonIdx is -1, every
                            // rectangle uses c1.
                            HOperatorSet.GenRegionLine(out ho_Region, hv_kont_stk1_r1, hv_kont_stk1_c2, hv_kont_stk1_r2, hv_kont_stk1_c2);
                        }
                        else
                        {
                            HOperatorSet.GenRegionLine(out ho_Region, hv_kont_stk1_r1, hv_kont_stk1_c1, hv_kont_stk1_r2, hv_kont_stk1_c1);
                        }
                        ho_ContourRegion.Dispose();
                        GrassfireOperation.Grassfire(ho_ImageMean, ho_Region, ref ho_ContourRegion);

                        //Then we connect everything to delete isolated small parts which
                        //are more or less enlightened
                        ho_ImageMean.Dispose();
                        HOperatorSet.Connection(ho_ContourRegion, out ho_ImageMean);

                        //After that we delete the small regions - so that only our wanted one is left
                        ho_Region.Dispose();
                        HOperatorSet.SelectShapeStd(ho_ImageMean, out ho_Region, "max_area", 100);

                        //Now we have an object left, we select it
                        ho_ImageMean.Dispose();
                        HOperatorSet.SelectObj(ho_Region, out ho_ImageMean, 1);

                        //Finally 'reestablish' the original shape of the raw image with fillup
                        ho_Region.Dispose();
                        HOperatorSet.FillUp(ho_ImageMean, out ho_Region);


                        //=========================contact areas=====1==========================
                        //arrange coordinates of region in pdmchart_compute_contours for clipping
                        if (regionClip > 0 && leftKonIdx >= 0)
                        {
                            HOperatorSet.SmallestRectangle1(ho_Region, out hv_clipRowMin, out hv_clipColMin,
                                out hv_clipRowMax, out hv_clipColMax);
                            if (hv_i == leftKonIdx)
                            {
                                hv_clipStart = hv_clipColMin;
                                hv_clipEnd = hv_clipColMin + regionClip;
                            }
                            else
                            {
                                hv_clipStart = hv_clipColMax - regionClip;
                                hv_clipEnd = hv_clipColMax;
                            }

                            //filter region only containing region between starting coordinates
                            ho_ImageMean.Dispose();
                            // Clipping can cut the narrow link to a neighbouring drop. Connection
                            // and max_area then keep only the largest piece, so the center is not
                            // pulled toward the cut-off part.
                            HOperatorSet.ClipRegion(ho_Region, out ho_ImageMean, hv_clipRowMin, hv_clipStart, hv_clipRowMax, hv_clipEnd);
                            ho_Region.Dispose();
                            //separate contact region and connecting drop
                            HOperatorSet.Connection(ho_ImageMean, out ho_Region);
                            ho_ImageMean.Dispose();
                            HOperatorSet.SelectShapeStd(ho_Region, out ho_ImageMean, "max_area", 100);
                            ho_Region.Dispose();
                            //Now we have an object left, we select it
                            HOperatorSet.SelectObj(ho_ImageMean, out ho_Region, 1);
                        }


                        //Now calculat the fast out shape of our contiguous 'saucer'
                        HOperatorSet.AreaCenter(ho_Region, out hv_Area, out hv_kont_stk1_r1, out hv_kont_stk1_c1);

                        //union saucer regions of kontaktstuecke left and right
                        ho_ImageMean.Dispose();
                        HOperatorSet.Union2(region1, ho_Region, out ho_ImageMean);
                        region1.Dispose();
                        region1 = ho_ImageMean.CopyObj(1, -1);

                        r_centers[hv_i] = hv_kont_stk1_r1.TupleSelect(0);
                        c_centers[hv_i] = hv_kont_stk1_c1.TupleSelect(0);
                    }
                }
            }

            ho_Rectangle.Dispose();
            ho_Rectangle1.Dispose();
            ho_ImageReduced.Dispose();
            ho_Region.Dispose();
            ho_ImageMean.Dispose();
            ho_ContourRegion.Dispose();
        }

        /// <summary>
        /// Builds a filled region above a line tilted by alpha that passes lineShift rows above the
        /// first contact center and spans the full image width.
        /// </summary>
        public static void calcBase(HTuple alpha, HTuple r_centers, HTuple c_centers,
            HTuple width, out HObject region_union, double lineShift)
        {
            //Base with alpha angle
            HTuple hv_AlphaNeg = new HTuple();
            HTuple hv_RowLeft = new HTuple();
            HTuple hv_RowRight = new HTuple();

            HOperatorSet.GenEmptyObj(out HObject ho_Line);
            HOperatorSet.GenEmptyObj(out HObject ho_Line2);
            HOperatorSet.GenEmptyObj(out region_union);

            hv_AlphaNeg = -alpha;
            // RowLeft and RowRight are where a line through the first contact center, raised by
            // lineShift rows and sloped by tan(-alpha), meets columns 0 and width-1. Example:
            // r=300, c=100, lineShift=20, width=501, tan(-alpha)=0.1 gives RowLeft=270 and
            // RowRight=320. Alpha is in radians, and only the first center is used.
            hv_RowLeft = r_centers[0].D - lineShift - ((hv_AlphaNeg.TupleTan()).D * c_centers[0].D);
            hv_RowRight = r_centers[0].D - lineShift + ((hv_AlphaNeg.TupleTan()).D * ((width.D - 1) - c_centers[0].D));

            ho_Line.Dispose();
            HOperatorSet.GenRegionLine(out ho_Line, hv_RowLeft, 0, hv_RowRight, width - 1);
            ho_Line2.Dispose();
            HOperatorSet.GenRegionLine(out ho_Line2, 0, 0, hv_RowLeft, 0);
            region_union.Dispose();
            HOperatorSet.Union2(ho_Line, ho_Line2, out region_union);

            ho_Line.Dispose();
            HOperatorSet.GenRegionLine(out ho_Line, 0, 0, 0, width - 1);
            ho_Line2.Dispose();
            ho_Line2 = region_union.CopyObj(1, -1);
            region_union.Dispose();
            HOperatorSet.Union2(ho_Line, ho_Line2, out region_union);

            ho_Line.Dispose();
            HOperatorSet.GenRegionLine(out ho_Line, 0, width - 1, hv_RowRight, width - 1);
            ho_Line2.Dispose();
            ho_Line2 = region_union.CopyObj(1, -1);
            region_union.Dispose();
            HOperatorSet.Union2(ho_Line, ho_Line2, out region_union);

            ho_Line.Dispose();
            // The tilted line, left edge, top edge and right edge share their end points and so
            // form a closed outline. FillUp turns it into the solid area between row 0 and the
            // tilted line. If the outline does not close, the result is only the lines.
            HOperatorSet.FillUp(region_union, out ho_Line);
            region_union.Dispose();
            region_union = ho_Line.CopyObj(1, -1);

            ho_Line.Dispose();
            ho_Line2.Dispose();
        }

        /// <summary>
        /// Finds a bright roughly circular sensor spot. A histogram-based first threshold locates
        /// it, a circle around it limits the second threshold to GrayThresh, and the convex hull
        /// gives the contour.
        /// </summary>
        public static void DetectSensor_Optical(HObject image_reduced, double ContourSmoothing, double GrayThresh,
                                         double m, out HObject AuxCircle, out HObject Contours)
        {
            HOperatorSet.GenEmptyObj(out HObject ho_Region);
            HOperatorSet.GenEmptyObj(out HObject ho_ConnectedRegions);
            HTuple hv_Area = new HTuple(), hv_Row = new HTuple(), hv_Column = new HTuple(),
                    hv_Circularity = new HTuple();

            HOperatorSet.GenEmptyObj(out AuxCircle);
            HOperatorSet.GenEmptyObj(out Contours);

            ho_Region.Dispose();
            // The lower bound comes from the brightest pixels in the histogram, and the upper
            // bound is m.
            HOperatorSet.Threshold(image_reduced, out ho_Region, CalcInitGraySensor_Optical(image_reduced, ContourSmoothing), m);
            ho_ConnectedRegions.Dispose();
            HOperatorSet.Connection(ho_Region, out ho_ConnectedRegions);
            ho_Region.Dispose();
            // Drops single-pixel specks, and the upper limit is just a very large value.
            HOperatorSet.SelectShape(ho_ConnectedRegions, out ho_Region, "area", "and", 2, 9999999999);
            ho_ConnectedRegions.Dispose();
            HOperatorSet.Union1(ho_Region, out ho_ConnectedRegions);
            ho_Region.Dispose();
            HOperatorSet.ShapeTrans(ho_ConnectedRegions, out ho_Region, "convex");
            HOperatorSet.AreaCenter(ho_Region, out hv_Area, out hv_Row, out hv_Column);
            ho_ConnectedRegions.Dispose();
            // The circle is used only when AreaCenter returns exactly one center. Otherwise the
            // second threshold runs over the whole reduced image.
            if (hv_Row.Length == 1)
            {
                // Example: ContourSmoothing=100 gives a circle radius of about 104.5.
                HOperatorSet.GenCircle(out AuxCircle, hv_Row, hv_Column, ContourSmoothing * 1.0451807228915662);
                ho_Region.Dispose();
                HOperatorSet.ReduceDomain(image_reduced, AuxCircle, out ho_Region);
                HOperatorSet.Threshold(ho_Region, out ho_ConnectedRegions, GrayThresh, m);
            }
            else
            {
                HOperatorSet.Threshold(image_reduced, out ho_ConnectedRegions, GrayThresh, m);
            }
            HOperatorSet.ShapeTrans(ho_ConnectedRegions, out Contours, "convex");
            HOperatorSet.Circularity(Contours, out hv_Circularity);
            // A hull that is less than 0.97 circular is smoothed by an opening. Example:
            // ContourSmoothing=100 gives round(90.81)-0.5 = 90.5.
            if (hv_Circularity.D < 0.97)
            {
                ho_Region.Dispose();
                ho_Region = Contours.CopyObj(1, -1);
                Contours.Dispose();
                HOperatorSet.OpeningCircle(ho_Region, out Contours, (System.Math.Round(ContourSmoothing * 0.9081325301204819)) - 0.5);
            }
            ho_Region.Dispose();
            ho_ConnectedRegions.Dispose();
        }
        /// <summary>
        /// Returns a gray value just below the brightest pixels that fill an area proportional to
        /// radius².
        /// </summary>
        public static int CalcInitGraySensor_Optical(HObject Image, double radius)
        {
            HTuple hv_Histo = new HTuple(), hv_Type = new HTuple(),
               hv_Min = new HTuple(), hv_Max = new HTuple(), hv_Range = new HTuple();

            // The first output is the absolute histogram, so each bin holds a pixel count.
            HOperatorSet.GrayHisto(Image, Image, out hv_Histo, out _);
            int sum = 0;
            int grayVal = hv_Histo.Length - 1;

            // Adds histogram bins from the brightest gray value downward until at least
            // 0.0486*radius² pixels are counted. Example: radius=100 needs about 486 pixels.
            // Because the decrement follows the add, the result is one bin below the last bin
            // summed. If the whole image holds fewer pixels, the result is -1.
            while (sum < 0.04857381332559152 * radius * radius && grayVal >= 0)
            {
                // Calculate the sum of the histogram values
                sum += hv_Histo[grayVal].I;
                grayVal -= 1;
            }
            HOperatorSet.GetImagePointer1(Image, out _, out hv_Type, out _, out _);
            if (hv_Type.S.Equals("uint2"))
            {
                HOperatorSet.MinMaxGray(Image, Image, 0, out hv_Min, out hv_Max, out hv_Range);
                // The gray value range of the input image is 12 bit, because it considers it as 16 bit
                // The resulting grass fire threshold is then adapted to 12 bit
                grayVal = (int)System.Math.Round((((hv_Max.D - hv_Min.D) / 255.0) * grayVal) + hv_Min.D);
            }
            return grayVal;
        }
    }
}
