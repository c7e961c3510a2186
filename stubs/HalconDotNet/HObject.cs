// Stand-in for MVTec HALCON's HalconDotNet (HObject): only the members that RegionCalc, its tests
// and its example call. A machine with HALCON references halcondotnet.dll instead.
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    //one iconic object, never changed once made: a region, or an image with its domain
    internal sealed class Iconic
    {
        public readonly HashSet<(int R, int C)> Pixels;    //the region, or the image's domain
        public readonly int[,] Gray;                        //[row, column]; null for a region
        public readonly string Type;                        //"byte" or "uint2"

        public Iconic(IEnumerable<(int, int)> pixels, int[,] gray = null, string type = null)
        {
            Pixels = new HashSet<(int R, int C)>(pixels);
            Gray = gray;
            Type = type;
        }
    }

    //tuple of iconic objects
    public class HObject
    {
        internal readonly Iconic[] Objs;

        internal HObject(IEnumerable<Iconic> objs) { Objs = objs.ToArray(); }

        //index from 1; numObj -1 copies all objects from index on
        public HObject CopyObj(int index, int numObj) =>
            new HObject(Objs.Skip(index - 1).Take(numObj < 0 ? Objs.Length : numObj));

        //the objects are shared and never changed, so another HObject that holds them keeps them
        public void Dispose() { }
    }
}
