// Stand-in for Accord.NET's KDTree (Accord is served by no registry here): a k-d tree built once
// by splitting on the median of one coordinate at a time, with an exact search, Euclidean over
// all coordinates, safe to query from several threads.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Accord.Collections
{
    public static class KDTree
    {
        public static KDTree<T> FromData<T>(double[][] points) => new KDTree<T>(points);

        public static KDTree<double> FromData(double[][] points) => new KDTree<double>(points);
    }

    public class KDTreeNode<T>
    {
        public double[] Position { get; set; }

        public T Value { get; set; }
    }

    public struct NodeDistance<TNode>
    {
        public NodeDistance(TNode node, double distance)
        {
            Node = node;
            Distance = distance;
        }

        public TNode Node { get; }

        public double Distance { get; }
    }

    /// <summary>
    /// Nodes with their distances, nearest first.
    /// </summary>
    public class KDTreeNodeCollection<TNode> : IEnumerable<NodeDistance<TNode>>
    {
        private readonly List<NodeDistance<TNode>> items;

        public KDTreeNodeCollection(List<NodeDistance<TNode>> items)
        {
            this.items = items;
        }

        public int Count => items.Count;

        public NodeDistance<TNode> this[int index] => items[index];

        public double Maximum => items[items.Count - 1].Distance;

        public TNode Farthest => items[items.Count - 1].Node;

        public IEnumerator<NodeDistance<TNode>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class KDTree<T>
    {
        private readonly KDTreeNode<T>[] nodes;

        // The point indices in tree order: each range's median is its node, splitting on
        // coordinate depth % dimensions, with the lower half before it and the upper half after.
        private readonly int[] order;

        private readonly int dimensions;

        public KDTree(double[][] points)
        {
            nodes = points.Select(p => new KDTreeNode<T> { Position = p }).ToArray();
            order = Enumerable.Range(0, nodes.Length).ToArray();
            dimensions = nodes.Length == 0 ? 1 : nodes[0].Position.Length;
            Build(0, nodes.Length, 0);
        }

        private void Build(int start, int end, int depth)
        {
            if (end - start < 2)
                return;
            int axis = depth % dimensions;
            System.Array.Sort(order, start, end - start, Comparer<int>.Create((a, b) => nodes[a].Position[axis].CompareTo(nodes[b].Position[axis])));
            int middle = (start + end) / 2;
            Build(start, middle, depth + 1);
            Build(middle + 1, end, depth + 1);
        }

        /// <summary>
        /// Keeps in found the at most count nearest points within the radius, ordered by distance
        /// and then by index, and skips each subtree whose splitting plane lies farther than the
        /// radius or, once count are found, than the farthest of them.
        /// </summary>
        private void Search(double[] position, int start, int end, int depth, SortedSet<(double Distance, int Index)> found, int count, double radius)
        {
            if (start >= end)
                return;
            int middle = (start + end) / 2;
            int index = order[middle];
            double distance = Euclidean(position, nodes[index].Position);
            if (distance <= radius && (found.Count < count || (distance, index).CompareTo(found.Max) < 0))
            {
                found.Add((distance, index));
                if (found.Count > count)
                    found.Remove(found.Max);
            }
            int axis = depth % dimensions;
            double offset = position[axis] - nodes[index].Position[axis];
            bool lowerFirst = offset < 0;
            Search(position, lowerFirst ? start : middle + 1, lowerFirst ? middle : end, depth + 1, found, count, radius);
            double bound = found.Count < count ? radius : System.Math.Min(radius, found.Max.Distance);
            if (System.Math.Abs(offset) <= bound)
                Search(position, lowerFirst ? middle + 1 : start, lowerFirst ? end : middle, depth + 1, found, count, radius);
        }

        private List<NodeDistance<KDTreeNode<T>>> Search(double[] position, int count, double radius)
        {
            var found = new SortedSet<(double Distance, int Index)>();
            Search(position, 0, nodes.Length, 0, found, count, radius);
            return found.Select(f => new NodeDistance<KDTreeNode<T>>(nodes[f.Index], f.Distance)).ToList();
        }

        /// <summary>
        /// The given number of nearest points, or every point when there are fewer.
        /// </summary>
        public KDTreeNodeCollection<KDTreeNode<T>> Nearest(double[] position, int neighbors)
        {
            return new KDTreeNodeCollection<KDTreeNode<T>>(Search(position, neighbors, double.PositiveInfinity));
        }

        /// <summary>
        /// Every point within the radius, nearest first.
        /// </summary>
        public List<NodeDistance<KDTreeNode<T>>> Nearest(double[] position, double radius)
        {
            return Search(position, int.MaxValue, radius);
        }

        private static double Euclidean(double[] x, double[] y)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++)
                sum += (x[i] - y[i]) * (x[i] - y[i]);
            return System.Math.Sqrt(sum);
        }
    }
}
