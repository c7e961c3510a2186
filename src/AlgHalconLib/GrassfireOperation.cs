using HalconDotNet;

namespace Cytatec.Alg.AlgHalconLib.Utils
{
    public class GrassfireOperation
    {
        //a fire lit on the seed's pixels in the region spreads through the region's 8-connected pixels;
        //result is all that burnt: the parts of the region that the seed touches (empty when it misses)
        public static void Grassfire(HObject region, HObject seed, ref HObject result)
        {
            HTuple hv_Area = new HTuple(), hv_SeedArea = new HTuple(), hv_RestArea = new HTuple();

            //the fire burns whole 8-connected parts of the region
            HOperatorSet.Connection(region, out HObject ho_Parts);
            // One region for the seed, so its area is counted once even when the seed holds
            // several overlapping regions.
            HOperatorSet.Union1(seed, out HObject ho_Seed);
            HOperatorSet.AreaCenter(ho_Seed, out hv_SeedArea, out _, out _);
            HOperatorSet.AreaCenter(ho_Parts, out hv_Area, out _, out _);
            HOperatorSet.GenEmptyRegion(out HObject ho_Burnt);

            // HALCON object indices run from 1 to the number of parts.
            for (int hv_i = 1; hv_i <= hv_Area.Length; hv_i++)
            {
                //a part burns when it holds a pixel of the seed
                HOperatorSet.SelectObj(ho_Parts, out HObject ho_Part, hv_i);
                HOperatorSet.Difference(ho_Seed, ho_Part, out HObject ho_Rest);
                HOperatorSet.AreaCenter(ho_Rest, out hv_RestArea, out _, out _);
                // The part holds seed pixels exactly when removing it shrinks the seed: a seed of
                // 10 pixels with 3 inside the part leaves a rest of 7.
                if (hv_RestArea.D < hv_SeedArea.D)
                {
                    HOperatorSet.Union2(ho_Burnt, ho_Part, out HObject ho_Union);
                    ho_Burnt.Dispose();
                    ho_Burnt = ho_Union;
                }
                ho_Part.Dispose();
                ho_Rest.Dispose();
            }

            //one region, empty when nothing burnt
            HOperatorSet.Union1(ho_Burnt, out result);
            ho_Parts.Dispose();
            ho_Seed.Dispose();
            ho_Burnt.Dispose();
        }
    }
}
