using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;

namespace XNAUtils
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Octree
    {
        /// <summary>
        /// A leaf holds its items and their count; an inner node holds eight children that split
        /// its box in halves along each axis. An item lies in every leaf whose box it touches.
        /// </summary>
        public class Node<T>
        {
            public readonly BoundingBox Box;
            public readonly int Count;
            public readonly FSharpList<T> Items;
            public readonly Node<T>[] Children;

            Node(BoundingBox box, int count, FSharpList<T> items, Node<T>[] children)
            {
                Box = box;
                Count = count;
                Items = items;
                Children = children;
            }

            public bool IsLeaf
            {
                get { return Children == null; }
            }

            public static Node<T> NewLeaf(BoundingBox box, int count, FSharpList<T> items)
            {
                return new Node<T>(box, count, items, null);
            }

            public static Node<T> NewNode(BoundingBox box, Node<T>[] children)
            {
                return new Node<T>(box, 0, FSharpList<T>.Empty, children);
            }
        }

        /// <summary>
        /// True when some item passes itemTest in a leaf reached through boxes that all pass
        /// boxTest.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static bool checkIntersection<T>(FSharpFunc<BoundingBox, bool> boxTest, FSharpFunc<T, bool> itemTest, Node<T> node)
        {
            if (!boxTest.Invoke(node.Box))
                return false;
            if (node.IsLeaf)
                return ListModule.Exists<T>(itemTest, node.Items);
            foreach (Node<T> child in node.Children)
            {
                if (checkIntersection<T>(boxTest, itemTest, child))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds item to the leaves under node whose boxes it touches; depth is node's depth, 0 at
        /// the root. A leaf at depth below maxDepth that would hold more than maxItemsPerLeaf
        /// items splits into eight children, and its items are inserted into them again.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1 })]
        public static Node<T> insert<T>(int maxDepth, int maxItemsPerLeaf, FSharpFunc<BoundingBox, FSharpFunc<T, bool>> boxTouchesItem, Node<T> node, T item, int depth)
        {
            if (!node.IsLeaf)
            {
                Node<T>[] children = new Node<T>[8];
                for (int i = 0; i < 8; i++)
                {
                    Node<T> child = node.Children[i];
                    children[i] = FSharpFunc<BoundingBox, T>.InvokeFast<bool>(boxTouchesItem, child.Box, item)
                        ? insert<T>(maxDepth, maxItemsPerLeaf, boxTouchesItem, child, item, depth + 1)
                        : child;
                }
                return Node<T>.NewNode(node.Box, children);
            }
            FSharpList<T> items = FSharpList<T>.Cons(item, node.Items);
            if (node.Count < maxItemsPerLeaf || depth >= maxDepth)
                return Node<T>.NewLeaf(node.Box, node.Count + 1, items);
            // Bit 0 of a child's index picks the upper half in x, bit 1 in y, bit 2 in z.
            Vector3 min = node.Box.Min, center = (node.Box.Min + node.Box.Max) * 0.5f, max = node.Box.Max;
            Node<T>[] leaves = new Node<T>[8];
            for (int i = 0; i < 8; i++)
            {
                Vector3 low = new Vector3((i & 1) == 0 ? min.X : center.X, (i & 2) == 0 ? min.Y : center.Y, (i & 4) == 0 ? min.Z : center.Z);
                Vector3 high = new Vector3((i & 1) == 0 ? center.X : max.X, (i & 2) == 0 ? center.Y : max.Y, (i & 4) == 0 ? center.Z : max.Z);
                leaves[i] = Node<T>.NewLeaf(new BoundingBox(low, high), 0, FSharpList<T>.Empty);
            }
            Node<T> split = Node<T>.NewNode(node.Box, leaves);
            foreach (T x in items)
                split = insert<T>(maxDepth, maxItemsPerLeaf, boxTouchesItem, split, x, depth);
            return split;
        }
    }
}
