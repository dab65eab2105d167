// Stand-in for the Accord.NET matrix helpers that Talrodex.Core calls (Accord is served by no
// registry here).
using System.Linq;

namespace Accord.Math
{
    public static class Matrix
    {
        public static int Rows<T>(this T[][] matrix) => matrix.Length;

        public static int Columns<T>(this T[][] matrix) => matrix.Length == 0 ? 0 : matrix[0].Length;

        public static T[] GetRow<T>(this T[][] matrix, int index) => matrix[index];

        public static T[][] GetRows<T>(this T[][] matrix, int[] indexes) => indexes.Select(i => matrix[i]).ToArray();

        public static T[] GetColumn<T>(this T[,] matrix, int index)
        {
            var column = new T[matrix.GetLength(0)];
            for (int i = 0; i < column.Length; i++)
                column[i] = matrix[i, index];
            return column;
        }

        public static double Sum(this double[] vector) => Enumerable.Sum(vector);

        /// <summary>
        /// Sorts the array in place, ascending.
        /// </summary>
        public static void Sort<T>(this T[] values) => System.Array.Sort(values);
    }

    public static class Elementwise
    {
        public static double[] Pow(double[] values, double exponent) => values.Select(v => System.Math.Pow(v, exponent)).ToArray();
    }
}
