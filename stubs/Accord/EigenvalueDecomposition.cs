// Stand-in for Accord.NET's EigenvalueDecomposition (Accord is served by no registry here),
// handing on to MathNet.Numerics' Evd.
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Math.Decompositions
{
    /// <summary>
    /// Eigenvalues in ascending order, with one eigenvector per column in the same order.
    /// </summary>
    public class EigenvalueDecomposition
    {
        public EigenvalueDecomposition(double[,] matrix)
        {
            var evd = Matrix<double>.Build.DenseOfArray(matrix).Evd();
            double[] values = evd.EigenValues.Select(v => v.Real).ToArray();
            int[] order = Enumerable.Range(0, values.Length).OrderBy(i => values[i]).ToArray();
            RealEigenvalues = order.Select(i => values[i]).ToArray();
            Eigenvectors = new double[values.Length, values.Length];
            for (int j = 0; j < order.Length; j++)
                for (int i = 0; i < values.Length; i++)
                    Eigenvectors[i, j] = evd.EigenVectors[i, order[j]];
        }

        public double[,] Eigenvectors { get; }

        public double[] RealEigenvalues { get; }
    }
}
