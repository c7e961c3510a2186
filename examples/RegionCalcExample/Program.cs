using System;
using System.Globalization;
using System.Linq;
using HalconDotNet;
using static System.FormattableString;

namespace Cytatec.Alg.Ixdalin.XT1200.Example
{
    //runs RegionCalc's calls on a binary PGM image (8 or 16 bit), as a caller on the tablet would
    public class Program
    {
        //defaults of the optional arguments
        const double THRESH = 100;          //CalcKontaktstueckCenters: highest gray of a contact
        const double DYN_THRESH = 30;       //CalcKontaktstueckCenters2: offset of the dynamic threshold
        const double SMOOTH = 5;            //CalcKontaktstueckCenters2: mean filter size
        const double REGION_OPEN = 0;       //CalcKontaktstueckCenters2: opening radius, 0 for none
        const double REGION_CLIP = 0;       //width of each contact's outer strip that is kept, 0 for all
        const double SENSOR_RADIUS = 10;    //DetectSensor_Optical: ContourSmoothing, the sensor's radius
        const double GRAY_THRESH = 100;     //DetectSensor_Optical: gray threshold inside the circle

        const string USAGE = "usage: RegionCalcExample image.pgm row1 column1 row2 column2 row1 column1 row2 column2"
            + " [thresh dynThresh smooth regionOpen regionClip sensorRadius grayThresh]";

        public static int Main(string[] args)
        {
            double[] defaults = { THRESH, DYN_THRESH, SMOOTH, REGION_OPEN, REGION_CLIP, SENSOR_RADIUS, GRAY_THRESH };
            double[] v;
            HObject ho_Image;
            try
            {
                // Invariant culture, so "1.5" parses the same on any locale; a bad number, a wrong
                // count or an unreadable file all end in the usage text and exit code 1.
                v = args.Skip(1).Select(a => double.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                if (v.Length < 8 || v.Length > 15)
                    throw new ArgumentException();
                // The missing optional numbers come from the tail of defaults: with 10 numbers,
                // thresh and dynThresh are given and the five from smooth on are added, making 15.
                v = v.Concat(defaults.Skip(v.Length - 8)).ToArray();
                HOperatorSet.ReadImage(out ho_Image, args[0]);
            }
            catch (Exception)
            {
                Console.Error.WriteLine(USAGE);
                return 1;
            }

            //the two contact rectangles
            HTuple hv_Row1 = new HTuple(v[0], v[4]), hv_Column1 = new HTuple(v[1], v[5]),
                   hv_Row2 = new HTuple(v[2], v[6]), hv_Column2 = new HTuple(v[3], v[7]);

            // v[8] to v[14] are thresh, dynThresh, smooth, regionOpen, regionClip, sensorRadius
            // and grayThresh.
            RegionCalc.CalcKontaktstueckCenters(hv_Row1, hv_Column1, hv_Row2, hv_Column2, v[8], out _,
                out HObject ho_Contacts, out HTuple hv_Rows, out HTuple hv_Columns, v[12], ho_Image);
            PrintContacts("CalcKontaktstueckCenters", hv_Rows, hv_Columns, ho_Contacts);

            RegionCalc.CalcKontaktstueckCenters2(hv_Row1, hv_Column1, hv_Row2, hv_Column2, v[9], v[10], v[11], out _,
                out HObject ho_Contacts2, out HTuple hv_Rows2, out HTuple hv_Columns2, v[12], ho_Image);
            PrintContacts("CalcKontaktstueckCenters2", hv_Rows2, hv_Columns2, ho_Contacts2);

            //base line through both centres of the first call
            HOperatorSet.GetImagePointer1(ho_Image, out _, out _, out HTuple hv_Width, out _);
            // The row difference is taken as first minus second, so the angle grows upward while
            // rows grow downward; centres on the same row give 0.
            double alpha = Math.Atan2(hv_Rows[0].D - hv_Rows[1].D, hv_Columns[1].D - hv_Columns[0].D);
            RegionCalc.calcBase(alpha, hv_Rows, hv_Columns, hv_Width, out HObject ho_Base, 0);
            HOperatorSet.AreaCenter(ho_Base, out HTuple hv_Area, out _, out _);
            Console.WriteLine(Invariant($"calcBase: base area {hv_Area.D}"));

            //the sensor, up to the image's highest gray
            HOperatorSet.MinMaxGray(ho_Image, ho_Image, 0, out _, out HTuple hv_Max, out _);
            Console.WriteLine(Invariant($"CalcInitGraySensor_Optical: starting gray {RegionCalc.CalcInitGraySensor_Optical(ho_Image, v[13])}"));
            RegionCalc.DetectSensor_Optical(ho_Image, v[13], v[14], hv_Max.D, out _, out HObject ho_Contours);
            HOperatorSet.AreaCenter(ho_Contours, out hv_Area, out HTuple hv_Row, out HTuple hv_Column);
            Console.WriteLine(Invariant($"DetectSensor_Optical: contour area {hv_Area.D}, centre ({hv_Row.D}, {hv_Column.D})"));
            return 0;
        }

        private static void PrintContacts(string call, HTuple rows, HTuple columns, HObject contacts)
        {
            HOperatorSet.AreaCenter(contacts, out HTuple hv_Area, out _, out _);
            // Invariant formatting keeps a decimal point whatever the locale.
            Console.WriteLine(Invariant($"{call}: centres ({rows[0].D}, {columns[0].D}) ({rows[1].D}, {columns[1].D}), contact area {hv_Area.D}"));
        }
    }
}
