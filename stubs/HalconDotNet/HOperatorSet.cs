// Stand-in for MVTec HALCON's HalconDotNet (HOperatorSet): only the operators that RegionCalc,
// GrassfireOperation, the tests and the example call, each computing on the pixels.
// A machine with HALCON references halcondotnet.dll instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HalconDotNet
{
    public class HOperatorSet
    {
        //=========================regions==========================
        public static void GenEmptyObj(out HObject emptyObject) => emptyObject = new HObject(new Iconic[0]);

        public static void GenEmptyRegion(out HObject emptyRegion) => emptyRegion = Region(new (int, int)[0]);

        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2) =>
            rectangle = Region(from r in Span(Rnd(row1), Rnd(row2)) from c in Span(Rnd(column1), Rnd(column2)) select (r, c));

        //8-connected digital line: one step a pixel along the longer axis
        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            int r0 = Rnd(beginRow), c0 = Rnd(beginCol), r1 = Rnd(endRow), c1 = Rnd(endCol);
            int n = Math.Max(Math.Abs(r1 - r0), Math.Abs(c1 - c0));
            regionLines = Region(Span(0, n).Select(i => (Rnd(r0 + (r1 - r0) * (double)i / Math.Max(n, 1)),
                Rnd(c0 + (c1 - c0) * (double)i / Math.Max(n, 1)))));
        }

        public static void GenCircle(out HObject circle, HTuple row, HTuple column, HTuple radius) =>
            circle = Region(Circle(row.D, column.D, radius.D));

        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat) =>
            objectsConcat = new HObject(objects1.Objs.Concat(objects2.Objs));

        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index) =>
            objectSelected = new HObject(new[] { objects.Objs[index.I - 1] });

        public static void Union1(HObject region, out HObject regionUnion) => regionUnion = Region(All(region));

        //each region of region1 united with all regions of region2; no region1, no result
        public static void Union2(HObject region1, HObject region2, out HObject regionUnion) =>
            regionUnion = Each(region1, p => p.Concat(All(region2)));

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            var s = All(sub);
            regionDifference = Each(region, p => p.Where(x => !s.Contains(x)));
        }

        public static void ClipRegion(HObject region, out HObject regionClipped, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            int r1 = Rnd(row1), c1 = Rnd(column1), r2 = Rnd(row2), c2 = Rnd(column2);
            regionClipped = Each(region, p => p.Where(x => x.R >= r1 && x.R <= r2 && x.C >= c1 && x.C <= c2));
        }

        //8-connected components, in the order of their first pixel
        public static void Connection(HObject region, out HObject connectedRegions)
        {
            var parts = new List<Iconic>();
            foreach (var p in region.Objs.Select(x => x.Pixels))
            {
                var left = new HashSet<(int R, int C)>(p);
                foreach (var start in p.OrderBy(x => x))
                    if (left.Contains(start))
                    {
                        var part = Grow(start, left.Contains, 8);
                        left.ExceptWith(part);
                        parts.Add(new Iconic(part));
                    }
            }
            connectedRegions = new HObject(parts);
        }

        //holes filled: all that the 4-connected background around the region does not reach
        public static void FillUp(HObject region, out HObject regionFillUp) => regionFillUp = Each(region, p =>
        {
            if (p.Count == 0) return p;
            int r0 = p.Min(x => x.R) - 1, r1 = p.Max(x => x.R) + 1, c0 = p.Min(x => x.C) - 1, c1 = p.Max(x => x.C) + 1;
            var outside = Grow((r0, c0), x => x.R >= r0 && x.R <= r1 && x.C >= c0 && x.C <= c1 && !p.Contains(x), 4);
            return from r in Span(r0, r1) from c in Span(c0, c1) where !outside.Contains((r, c)) select (r, c);
        });

        //"convex": the pixels whose centres lie in the convex hull of the region's pixel centres
        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type) => regionTrans = Each(region, p =>
        {
            // The type argument is ignored, so every call gives the convex hull, whatever type is
            // passed. HALCON's shape_trans picks the shape by type, for example "convex",
            // "rectangle1" or "inner_circle".
            var sorted = p.OrderBy(x => x).ToList();
            var hull = Chain(sorted).Concat(Chain(Enumerable.Reverse(sorted))).ToList();
            var lo = new Dictionary<int, double>();
            var hi = new Dictionary<int, double>();
            for (int i = 0; i < hull.Count; i++)
            {
                var a = hull[i];
                var b = hull[Math.Min(i + 1, hull.Count - 1)];
                for (int r = Math.Min(a.R, b.R); r <= Math.Max(a.R, b.R); r++)
                    foreach (double c in a.R == b.R ? new double[] { a.C, b.C } : new[] { a.C + (r - a.R) * (b.C - a.C) / (double)(b.R - a.R) })
                    {
                        lo[r] = Math.Min(c, lo.GetValueOrDefault(r, c));
                        hi[r] = Math.Max(c, hi.GetValueOrDefault(r, c));
                    }
            }
            return lo.Keys.SelectMany(r => Span((int)Math.Ceiling(lo[r] - 1e-9), (int)Math.Floor(hi[r] + 1e-9)).Select(c => (r, c)));
        });

        //erosion, then dilation, by the disc of that radius
        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            var disc = Circle(0, 0, radius.D).ToList();
            regionOpening = Each(region, p => p.Where(x => disc.All(d => p.Contains((x.R + d.Item1, x.C + d.Item2))))
                .ToList().SelectMany(x => disc.Select(d => (x.R + d.Item1, x.C + d.Item2))));
        }

        //=========================region features==========================
        //"area", "and": the regions whose area lies in min..max
        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max) =>
            selectedRegions = new HObject(regions.Objs.Where(x => x.Pixels.Count >= min.D && x.Pixels.Count <= max.D));

        //"max_area": the largest region
        public static void SelectShapeStd(HObject regions, out HObject selectedRegions, HTuple shape, HTuple percent) =>
            selectedRegions = new HObject(regions.Objs.OrderByDescending(x => x.Pixels.Count).Take(1));

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            area = Feature(regions, p => p.Count);
            row = Feature(regions, p => p.Count == 0 ? 0.0 : p.Average(x => x.R));
            column = Feature(regions, p => p.Count == 0 ? 0.0 : p.Average(x => x.C));
        }

        public static void SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            row1 = Feature(regions, p => p.Count == 0 ? 0 : p.Min(x => x.R));
            column1 = Feature(regions, p => p.Count == 0 ? 0 : p.Min(x => x.C));
            row2 = Feature(regions, p => p.Count == 0 ? 0 : p.Max(x => x.R));
            column2 = Feature(regions, p => p.Count == 0 ? 0 : p.Max(x => x.C));
        }

        //area / (max² · π), max: the greatest distance of a pixel from the centre; at most 1
        public static void Circularity(HObject regions, out HTuple circularity) => circularity = Feature(regions, p =>
        {
            if (p.Count == 0) return 0.0;
            double r = p.Average(x => x.R), c = p.Average(x => x.C);
            return Math.Min(1, p.Count / (p.Max(x => (x.R - r) * (x.R - r) + (x.C - c) * (x.C - c)) * Math.PI));
        });

        //=========================images==========================
        //binary PGM (P5): maxval up to 255 gives "byte", above "uint2" (two bytes, big-endian)
        public static void ReadImage(out HObject image, HTuple fileName)
        {
            // Only binary PGM is read here, with the name used exactly as given. HALCON's
            // read_image reads many formats, such as TIFF, PNG, JPEG and BMP, and can find a file
            // whose extension is left off.
            byte[] b = File.ReadAllBytes(fileName.S);
            int pos = 0;
            string Token()
            {
                while (char.IsWhiteSpace((char)b[pos]) || b[pos] == '#')
                    pos = b[pos] == '#' ? Array.IndexOf(b, (byte)'\n', pos) : pos + 1;
                int start = pos;
                while (!char.IsWhiteSpace((char)b[pos])) pos++;
                return Encoding.ASCII.GetString(b, start, pos - start);
            }
            if (Token() != "P5") throw new InvalidDataException(fileName.S + " is no binary PGM (P5) file");
            int w = int.Parse(Token()), h = int.Parse(Token()), bytes = int.Parse(Token()) > 255 ? 2 : 1;
            pos++;      //the one white space before the pixels
            var g = new int[h, w];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++, pos += bytes)
                    g[r, c] = bytes == 1 ? b[pos] : b[pos] << 8 | b[pos + 1];
            image = new HObject(new[] { new Iconic(from r in Span(0, h - 1) from c in Span(0, w - 1) select (r, c), g, bytes == 1 ? "byte" : "uint2") });
        }

        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var im = image.Objs[0];
            pointer = 0;    //no raw pointer in this stand-in
            type = im.Type;
            width = im.Gray.GetLength(1);
            height = im.Gray.GetLength(0);
        }

        //domain ∩ region
        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            var s = All(region);
            imageReduced = new HObject(image.Objs.Select(x => new Iconic(x.Pixels.Where(s.Contains), x.Gray, x.Type)));
        }

        //domain pixels with minGray <= gray <= maxGray
        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray) =>
            region = new HObject(image.Objs.Select(x => new Iconic(x.Pixels.Where(p => x.Gray[p.R, p.C] >= minGray.D && x.Gray[p.R, p.C] <= maxGray.D))));

        //mean over the maskWidth × maskHeight mask, clipped at the image's border
        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight) =>
            imageMean = new HObject(image.Objs.Select(x =>
            {
                int h = x.Gray.GetLength(0), w = x.Gray.GetLength(1), hh = (int)(maskHeight.D / 2), hw = (int)(maskWidth.D / 2);
                var m = new int[h, w];
                foreach (var (r, c) in x.Pixels)
                {
                    var mask = from i in Span(Math.Max(0, r - hh), Math.Min(h - 1, r + hh))
                               from j in Span(Math.Max(0, c - hw), Math.Min(w - 1, c + hw)) select x.Gray[i, j];
                    m[r, c] = Rnd(mask.Average());
                }
                return new Iconic(x.Pixels, m, x.Type);
            }));

        //"light": gray >= threshold image's gray + offset
        public static void DynThreshold(HObject origImage, HObject thresholdImage, out HObject regionDynThresh, HTuple offset, HTuple lightDark)
        {
            // This stub reads only the first object of each image and ignores lightDark, so it
            // always selects "light". HALCON's dyn_threshold works on every image of the tuple and
            // also offers "dark", "equal" and "not_equal".
            Iconic o = origImage.Objs[0], t = thresholdImage.Objs[0];
            regionDynThresh = Region(o.Pixels.Where(p => t.Pixels.Contains(p) && o.Gray[p.R, p.C] >= t.Gray[p.R, p.C] + offset.D));
        }

        //256 bins: the gray value for "byte", (gray - min) * 255 / (max - min) rounded down for "uint2"
        public static void GrayHisto(HObject regions, HObject image, out HTuple absoluteHisto, out HTuple relativeHisto)
        {
            var im = image.Objs[0];
            var gray = Grays(regions, im);
            int min = gray.DefaultIfEmpty().Min(), range = Math.Max(gray.DefaultIfEmpty().Max() - min, 1);
            var histo = new long[256];
            foreach (int g in gray)
                histo[im.Type == "byte" ? g : (g - min) * 255 / range]++;
            absoluteHisto = new HTuple(histo.Cast<object>());
            relativeHisto = new HTuple(histo.Select(n => (object)((double)n / Math.Max(gray.Count, 1))));
        }

        public static void MinMaxGray(HObject regions, HObject image, HTuple percent, out HTuple min, out HTuple max, out HTuple range)
        {
            // percent is ignored here. HALCON's min_max_gray first cuts off that percentage of the
            // histogram at both ends, so the two agree only when percent is 0, as in the example's
            // call.
            var gray = Grays(regions, image.Objs[0]);
            min = (double)gray.Min();
            max = (double)gray.Max();
            range = max - min;
        }

        //=========================helpers==========================
        private static int Rnd(HTuple t) => (int)Math.Floor(t.D + 0.5);

        private static IEnumerable<int> Span(int from, int to) => Enumerable.Range(from, Math.Max(to - from + 1, 0));

        private static HObject Region(IEnumerable<(int, int)> pixels) => new HObject(new[] { new Iconic(pixels) });

        private static HObject Each(HObject regions, Func<HashSet<(int R, int C)>, IEnumerable<(int, int)>> f) =>
            new HObject(regions.Objs.Select(x => new Iconic(f(x.Pixels))));

        //one value a region; integers as long, as in every HTuple
        private static HTuple Feature(HObject regions, Func<HashSet<(int R, int C)>, object> f) =>
            new HTuple(regions.Objs.Select(x => f(x.Pixels)).Select(v => v is int i ? (long)i : v));

        //all pixels of all regions (of an image: its domain)
        private static HashSet<(int R, int C)> All(HObject objects) =>
            new HashSet<(int R, int C)>(objects.Objs.SelectMany(x => x.Pixels));

        //gray values of the regions' pixels in the image's domain
        private static List<int> Grays(HObject regions, Iconic image) =>
            All(regions).Where(image.Pixels.Contains).Select(p => image.Gray[p.R, p.C]).ToList();

        private static IEnumerable<(int, int)> Circle(double row, double column, double radius) =>
            from r in Span((int)Math.Floor(row - radius), (int)Math.Ceiling(row + radius))
            from c in Span((int)Math.Floor(column - radius), (int)Math.Ceiling(column + radius))
            where (r - row) * (r - row) + (c - column) * (c - column) <= radius * radius
            select (r, c);

        //the pixels that a fire lit on start reaches through the 4- or 8-neighbours that ok lets burn
        private static HashSet<(int R, int C)> Grow((int R, int C) start, Func<(int R, int C), bool> ok, int neighbours)
        {
            var burnt = new HashSet<(int R, int C)> { start };
            var front = new List<(int R, int C)> { start };
            for (int i = 0; i < front.Count; i++)
                for (int dr = -1; dr <= 1; dr++)
                    for (int dc = -1; dc <= 1; dc++)
                    {
                        var q = (front[i].R + dr, front[i].C + dc);
                        if ((neighbours == 8 || dr == 0 || dc == 0) && ok(q) && burnt.Add(q)) front.Add(q);
                    }
            return burnt;
        }

        //one half of the monotone chain convex hull
        private static List<(int R, int C)> Chain(IEnumerable<(int R, int C)> sorted)
        {
            var h = new List<(int R, int C)>();
            foreach (var q in sorted)
            {
                while (h.Count >= 2 && (h[^1].R - h[^2].R) * (q.C - h[^2].C) - (h[^1].C - h[^2].C) * (q.R - h[^2].R) <= 0)
                    h.RemoveAt(h.Count - 1);
                h.Add(q);
            }
            return h;
        }
    }
}
