// Stand-in for Accord.NET's distance interfaces (Accord is served by no registry here).
namespace Accord.Math.Distances
{
    public interface IDistance<in T, in U>
    {
        double Distance(T x, U y);
    }

    public interface IDistance<in T> : IDistance<T, T>
    {
    }

    /// <summary>
    /// A distance that is also a metric.
    /// </summary>
    public interface IMetric<in T> : IDistance<T>
    {
    }
}
