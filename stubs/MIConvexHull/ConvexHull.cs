// Stand-in for MIConvexHull's 2D convex hull (MIConvexHull is served by no registry here): the
// hull of the points by Andrew's monotone chain, vertices in counter-clockwise order, points
// within the tolerance of a hull edge left out.
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public class DefaultVertex2D
    {
        public DefaultVertex2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    public class ConvexHullCreationResult<TVertex>
    {
        public ConvexHullCreationResult(IList<TVertex> result)
        {
            Result = result;
        }

        public IList<TVertex> Result { get; }
    }

    public static class ConvexHull
    {
        public static ConvexHullCreationResult<DefaultVertex2D> Create2D(IList<double[]> data, double tolerance)
        {
            var points = data.Select(p => new DefaultVertex2D(p[0], p[1])).OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (points.Count < 3)
                return new ConvexHullCreationResult<DefaultVertex2D>(points);
            var hull = new List<DefaultVertex2D>();
            // The lower chain left to right, then the upper chain right to left; a point is
            // dropped when it does not turn left by more than the tolerance.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in points)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= tolerance)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
                points.Reverse();
            }
            return new ConvexHullCreationResult<DefaultVertex2D>(hull);
        }

        private static double Cross(DefaultVertex2D o, DefaultVertex2D a, DefaultVertex2D b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
