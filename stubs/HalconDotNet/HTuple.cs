// Stand-in for MVTec HALCON's HalconDotNet (HTuple): only the members that RegionCalc, its tests
// and its example call. A machine with HALCON references halcondotnet.dll instead.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    //control tuple of integer (long), double or string values
    public class HTuple
    {
        private readonly List<object> v;

        public HTuple() { v = new List<object>(); }
        public HTuple(params double[] values) { v = values.Cast<object>().ToList(); }
        internal HTuple(IEnumerable<object> values) { v = values.ToList(); }

        public static implicit operator HTuple(long l) => new HTuple(new object[] { l });
        public static implicit operator HTuple(double d) => new HTuple(new object[] { d });
        public static implicit operator HTuple(string s) => new HTuple(new object[] { s });
        public static explicit operator int(HTuple t) => t.I;

        //setting past the end extends the tuple with 0
        public HTuple this[int i]
        {
            get => new HTuple(new[] { v[i] });
            set { while (v.Count <= i) v.Add(0L); v[i] = value.v[0]; }
        }

        public int Length => v.Count;
        public double D => Convert.ToDouble(v[0]);
        public int I => Convert.ToInt32(v[0]);
        public string S => (string)v[0];

        public HTuple TupleLength() => (long)v.Count;
        public HTuple TupleSelect(int i) => this[i];
        public HTuple TupleTan() => new HTuple(v.Select(x => (object)Math.Tan(Convert.ToDouble(x))));
        /// <summary>
        /// Only the first value of each tuple is used here, while HALCON's tuple_and works element
        /// by element.
        /// </summary>
        public HTuple TupleAnd(HTuple t) => I != 0 && t.I != 0 ? 1 : 0;
        public HTuple TupleGreater(HTuple t) => Compare(t) > 0 ? 1 : 0;
        public HTuple TupleLessEqual(HTuple t) => Compare(t) <= 0 ? 1 : 0;

        public static HTuple operator -(HTuple t) => Map(t, t, (a, b) => -a);
        public static HTuple operator +(HTuple a, HTuple b) => Map(a, b, (x, y) => x + y);
        public static HTuple operator -(HTuple a, HTuple b) => Map(a, b, (x, y) => x - y);

        //lexicographic comparison of the numbers
        private int Compare(HTuple t)
        {
            for (int i = 0; i < Math.Min(Length, t.Length); i++)
            {
                int c = Convert.ToDouble(v[i]).CompareTo(Convert.ToDouble(t.v[i]));
                if (c != 0) return c;
            }
            return Length.CompareTo(t.Length);
        }

        //element-wise, a single value paired with each element; integers stay integers
        private static HTuple Map(HTuple a, HTuple b, Func<double, double, double> f)
        {
            return new HTuple(Enumerable.Range(0, Math.Max(a.Length, b.Length)).Select(i =>
            {
                object x = a.v[a.Length == 1 ? 0 : i], y = b.v[b.Length == 1 ? 0 : i];
                double r = f(Convert.ToDouble(x), Convert.ToDouble(y));
                return x is long && y is long ? (object)(long)r : r;
            }));
        }
    }
}
