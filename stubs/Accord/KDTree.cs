// Stand-in for Accord.NET's KDTree (Accord is served by no registry here): an exact search by a
// scan of all points, Euclidean over all coordinates, safe to query from several threads.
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

        public KDTree(double[][] points)
        {
            nodes = points.Select(p => new KDTreeNode<T> { Position = p }).ToArray();
        }

        private IEnumerable<NodeDistance<KDTreeNode<T>>> Distances(double[] position)
        {
            return nodes.Select(n => new NodeDistance<KDTreeNode<T>>(n, Euclidean(position, n.Position)));
        }

        /// <summary>
        /// The given number of nearest points, or every point when there are fewer.
        /// </summary>
        public KDTreeNodeCollection<KDTreeNode<T>> Nearest(double[] position, int neighbors)
        {
            return new KDTreeNodeCollection<KDTreeNode<T>>(Distances(position).OrderBy(d => d.Distance).Take(neighbors).ToList());
        }

        /// <summary>
        /// Every point within the radius, nearest first.
        /// </summary>
        public List<NodeDistance<KDTreeNode<T>>> Nearest(double[] position, double radius)
        {
            return Distances(position).Where(d => d.Distance <= radius).OrderBy(d => d.Distance).ToList();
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
