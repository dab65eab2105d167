using System;
using MathNet.Numerics.LinearAlgebra.Double;
using Accord.Math;


namespace Talrodex.Core
{
    /// <summary>
    /// The distance uses only the first three components. Both arrays must hold at least three, and
    /// any further components are ignored.
    /// </summary>
    [Serializable]
    public class DistanceIntensity : Accord.Math.Distances.IMetric<double[]>, Accord.Math.Distances.IDistance<double[]>, Accord.Math.Distances.IDistance<double[], double[]>
    {
        #region IDistance<double,double> Members

        /// <summary>
        ///   Computes the Euclidean distance between the first three components of two points.
        /// </summary>
        /// 
        /// <param name="x">A point in space.</param>
        /// <param name="y">A point in space.</param>
        /// 
        /// <returns>The distance between x and y.</returns>
        /// 
        public double Distance(double[] x, double[] y)
        {
            double r = 0;

            for (int i = 0; i < 3; i++)
                r += Math.Pow(x[i] - y[i], 2);

            return Math.Sqrt(r);
        }

        #endregion
    }
}
