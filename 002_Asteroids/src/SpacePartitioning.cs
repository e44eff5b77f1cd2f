/*
 * Builds a k-d tree over integer item ids and answers sphere-overlap queries against it.
 * mkPartition copies the id array, then recursively sorts each slice along X, Y or Z in turn and
 * splits it at its middle element. Every node records its slice's start, length and largest item
 * radius. The tree and the reordered copy are returned together in a Root, and every node range
 * indexes into that copy. intersectingItemsOf and intersectingBoxesOf descend from the root,
 * skipping a child whenever the query sphere, widened by the node's largest radius, lies wholly on
 * the other side of the split; allBoxesOf lists every leaf.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Asteroids
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class SpacePartitioning
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class Node : IEquatable<Node>, IStructuralEquatable, IComparable<Node>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Only the nested Leaf and Internal classes derive from Node, so every instance is one of
      /// those two cases, and each type test and cast below splits on them.
      /// </summary>
      [DebuggerNonUserCode]
      internal Node()
      {
      }
      /// <summary>
      /// Wraps one range description as a terminal node; a query that reaches it reports every id
      /// in that range.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static Node NewLeaf(NodeData item)
      {
        // The Leaf constructor is internal, so this factory and NewInternal are the way code
        // outside the assembly builds nodes.
        return new Leaf(item);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsLeaf
      {
        [DebuggerNonUserCode]
        get
        {
          return this is Leaf;
        }
      }
      /// <summary>
      /// Builds a split node from the NodeData for the whole subtree, the axis, the split
      /// coordinate, and then the lower and upper children, in the order of the Internal fields
      /// item1 to item5.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static Node NewInternal(NodeData item1, Plane item2, float item3, Node item4, Node item5)
      {
        return new Internal(item1, item2, item3, item4, item5);
      }
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public bool IsInternal
      {
        [DebuggerNonUserCode]
        get
        {
          return this is Internal;
        }
      }
      /// <summary>
      /// Internal maps to 0 and Leaf to 1. CompareTo and GetHashCode use the same numbering, so
      /// changing it would reorder the cases and change hashes.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          int result;
          if (this is Leaf)
          {
            result = 1;
          }
          else
          {
            result = 0;
          }
          return result;
        }
      }
      /// <summary>
      /// Renders the node with the F# core printf "%+0.8A" structured format, used by the
      /// DebuggerDisplay attribute.
      /// </summary>
      [DebuggerNonUserCode, SpecialName]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Node, string>>(new PrintfFormat<FSharpFunc<Node, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      /// <summary>
      /// Orders nodes first by case and then field by field. For two Internal nodes, the NodeData,
      /// plane, split value, lower child and upper child are compared in turn, and the first
      /// nonzero result wins; two leaves compare by their NodeData. A non-null node sorts after
      /// null.
      /// </summary>
      public int CompareTo(Node obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag;
            if (this is Leaf)
            {
              tag = 1;
            }
            else
            {
              tag = 0;
            }
            int otherTag;
            if (obj is Leaf)
            {
              otherTag = 1;
            }
            else
            {
              otherTag = 0;
            }

            // Different cases fall through to tag - otherTag: Internal (0) against Leaf (1) gives
            // -1, so split nodes sort before leaves.
            if (tag == otherTag)
            {
              if (this is Internal)
              {
                Internal thisNode = (Internal) this;
                Internal thatNode = (Internal) obj;
                // The comparer is fetched again before each field, but it is the same F# generic
                // comparer every time.
                IComparer comparer = LanguagePrimitives.GenericComparer;
                NodeData item1 = thisNode.item1;
                NodeData otherItem1 = thatNode.item1;
                int dataResult = item1.CompareTo(otherItem1, comparer);
                if (dataResult < 0)
                {
                  return dataResult;
                }
                if (dataResult > 0)
                {
                  return dataResult;
                }
                comparer = LanguagePrimitives.GenericComparer;
                Plane item2 = thisNode.item2;
                Plane otherItem2 = thatNode.item2;
                int planeResult = item2.CompareTo(otherItem2, comparer);
                if (planeResult < 0)
                {
                  return planeResult;
                }
                if (planeResult > 0)
                {
                  return planeResult;
                }
                comparer = LanguagePrimitives.GenericComparer;
                float item3 = thisNode.item3;
                float otherItem3 = thatNode.item3;
                int splitResult;
                // The three explicit tests settle every ordinary float. Only when a NaN makes all
                // of them false is the generic comparer asked to rank the values.
                if (item3 < otherItem3)
                {
                  splitResult = -1;
                }
                else if (item3 > otherItem3)
                {
                  splitResult = 1;
                }
                else if (item3 == otherItem3)
                {
                  splitResult = 0;
                }
                else
                {
                  splitResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, item3, otherItem3);
                }
                if (splitResult < 0)
                {
                  return splitResult;
                }
                if (splitResult > 0)
                {
                  return splitResult;
                }
                comparer = LanguagePrimitives.GenericComparer;
                // Children compare recursively, so comparing two trees walks both until the first
                // difference, and walks them completely when they are equal.
                Node item4 = thisNode.item4;
                Node otherItem4 = thatNode.item4;
                int lowerResult = item4.CompareTo(otherItem4, comparer);
                if (lowerResult < 0)
                {
                  return lowerResult;
                }
                if (lowerResult > 0)
                {
                  return lowerResult;
                }
                comparer = LanguagePrimitives.GenericComparer;
                item4 = thisNode.item5;
                otherItem4 = thatNode.item5;
                return item4.CompareTo(otherItem4, comparer);
              }
              // Reached only when both nodes share the Leaf tag, so both casts succeed.
              Leaf thisLeaf = (Leaf) this;
              Leaf thatLeaf = (Leaf) obj;
              IComparer leafComparer = LanguagePrimitives.GenericComparer;
              NodeData item = thisLeaf.item;
              NodeData otherItem = thatLeaf.item;
              return item.CompareTo(otherItem, leafComparer);
            }
            return tag - otherTag;
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Node) obj);
      }
      /// <summary>
      /// Folds each field's hash into an accumulator. Each step adds the constant, the field's
      /// hash, and the previous value shifted left 6 and right 2. Internal starts from 0 and folds
      /// the upper child, lower child, split, plane and then the data. Leaf starts from 1, so the
      /// case itself also feeds the result.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int gh = 0;
          Internal internalNode;
          NodeData data;
          if (this is Internal)
          {
            internalNode = (Internal) this;
            gh = 0;
            // Hashing recurses through both children, so the cost grows with the number of nodes
            // in the subtree.
            gh = -1640531527 + (internalNode.item5.GetHashCode(comp) + ((gh << 6) + (gh >> 2)));
            gh = -1640531527 + (internalNode.item4.GetHashCode(comp) + ((gh << 6) + (gh >> 2)));
            gh = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, internalNode.item3) + ((gh << 6) + (gh >> 2)));
            gh = -1640531527 + (internalNode.item2.GetHashCode(comp) + ((gh << 6) + (gh >> 2)));
            int seed = -1640531527;
            data = internalNode.item1;
            gh = seed + (data.GetHashCode(comp) + ((gh << 6) + (gh >> 2)));
          }
          else
          {
            Leaf leaf = (Leaf) this;
            gh = 1;
            int leafSeed = -1640531527;
            data = leaf.item;
            gh = leafSeed + (data.GetHashCode(comp) + ((gh << 6) + (gh >> 2)));
          }
          return gh;
        }
        return 0;
      }
      /// <summary>
      /// Uses the F# generic equality comparer, so the hash agrees with Equals(Node), which uses
      /// the same comparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The supplied comparer is not passed on; this delegates to the typed CompareTo, which uses
      /// the F# generic comparer throughout.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        return this.CompareTo((Node) obj);
      }
      /// <summary>
      /// Equal when both are the same case with equal fields.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        Node node = obj as Node;
        if (node == null || node.Tag != this.Tag)
        {
          return false;
        }
        // The tag check above guarantees that the other node is the same case, so the casts below
        // succeed.
        if (this is Leaf)
        {
          return ((Leaf) this).item.Equals(((Leaf) node).item, comp);
        }
        Internal thisNode = (Internal) this;
        Internal thatNode = (Internal) node;
        // The split values are compared with ==, so a NaN split makes two otherwise identical
        // internal nodes unequal through this path.
        return thisNode.item1.Equals(thatNode.item1, comp) && thisNode.item2.Equals(thatNode.item2, comp) && thisNode.item3 == thatNode.item3
          && thisNode.item4.Equals(thatNode.item4, comp) && thisNode.item5.Equals(thatNode.item5, comp);
      }
      public bool Equals(Node obj)
      {
        return this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Any argument that is not a Node, including null, is unequal without reaching the comparer
      /// overload.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        Node node = obj as Node;
        bool result;
        if (node != null)
        {
          result = this.Equals(node);
        }
        else
        {
          result = false;
        }
        return result;
      }
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      [Serializable]
      [DebuggerTypeProxy(typeof (NodeModule_Internal_DebugTypeProxy))]
      public class Internal : Node
      {
        /// <summary>
        /// Describes the subtree's whole item range (start, length and largest radius), not just
        /// one side of the split.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly NodeData item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Plane item2;
        /// <summary>
        /// Coordinate on the item2 axis at which the range was split. It equals the position of the
        /// first id in the upper child.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly float item3;
        /// <summary>
        /// Lower child holding the first half of the sorted range; every id in it has an axis
        /// coordinate at or below item3.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Node item4;
        /// <summary>
        /// Upper child holding the rest of the range; every id in it has an axis coordinate at or
        /// above item3.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Node item5;
        [DebuggerNonUserCode]
        internal Internal(NodeData item1, Plane item2, float item3, Node item4, Node item5)
        {
          // All five fields are readonly, so a node never changes after construction and subtrees
          // can be shared.
          this.item1 = item1;
          this.item2 = item2;
          this.item3 = item3;
          this.item4 = item4;
          this.item5 = item5;
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public NodeData Item1
        {
          [DebuggerNonUserCode]
          get
          {
            return item1;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public Plane Item2
        {
          [DebuggerNonUserCode]
          get
          {
            return item2;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
        [DebuggerNonUserCode]
        public float Item3
        {
          [DebuggerNonUserCode]
          get
          {
            return item3;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 3)]
        [DebuggerNonUserCode]
        public Node Item4
        {
          [DebuggerNonUserCode]
          get
          {
            return item4;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 4)]
        [DebuggerNonUserCode]
        public Node Item5
        {
          [DebuggerNonUserCode]
          get
          {
            return item5;
          }
        }
      }
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [SpecialName]
      [Serializable]
      [DebuggerTypeProxy(typeof (NodeModule_Leaf_DebugTypeProxy))]
      public class Leaf : Node
      {
        /// <summary>
        /// This leaf's range into Root.items.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly NodeData item;
        [DebuggerNonUserCode]
        internal Leaf(NodeData item)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public NodeData Item
        {
          [DebuggerNonUserCode]
          get
          {
            return item;
          }
        }
      }
      /// <summary>
      /// Lets the debugger show the hidden Internal fields under their property names.
      /// </summary>
      [SpecialName]
      internal class NodeModule_Internal_DebugTypeProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Internal _obj;
        [DebuggerNonUserCode]
        public NodeModule_Internal_DebugTypeProxy(Internal obj)
        {
          this._obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public NodeData Item1
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item1;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public Plane Item2
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item2;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 2)]
        [DebuggerNonUserCode]
        public float Item3
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item3;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 3)]
        [DebuggerNonUserCode]
        public Node Item4
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item4;
          }
        }
        [CompilationMapping(SourceConstructFlags.Field, 0, 4)]
        [DebuggerNonUserCode]
        public Node Item5
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item5;
          }
        }
      }
      /// <summary>
      /// Lets the debugger show the hidden Leaf field under its property name.
      /// </summary>
      [SpecialName]
      internal class NodeModule_Leaf_DebugTypeProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Leaf _obj;
        [DebuggerNonUserCode]
        public NodeModule_Leaf_DebugTypeProxy(Leaf obj)
        {
          this._obj = obj;
        }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public NodeData Item
        {
          [DebuggerNonUserCode]
          get
          {
            return this._obj.item;
          }
        }
      }
    }

    /// <summary>
    /// Names the axis a node splits on. Each case is one shared instance created once below, and
    /// the integer tag (X 0, Y 1, Z 2) drives equality, hashing and ordering.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class Plane : IEquatable<Plane>, IStructuralEquatable, IComparable<Plane>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;
      /// <summary>
      /// PlaneX, PlaneY and PlaneZ always return these instances, so two planes of the same case
      /// are also the same reference.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Plane _unique_PlaneX = new Plane(0);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Plane _unique_PlaneY = new Plane(1);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly Plane _unique_PlaneZ = new Plane(2);

      public static class Tags
      {
        public const int PlaneX = 0;
        public const int PlaneY = 1;
        public const int PlaneZ = 2;
      }

      [DebuggerNonUserCode]
      internal Plane(int _tag)
      {
        this._tag = _tag;
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Plane PlaneZ
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get
        {
          return SpacePartitioning.Plane._unique_PlaneZ;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsPlaneZ
      {
        [DebuggerNonUserCode]
        get
        {
          return this.Tag == 2;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Plane PlaneY
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return SpacePartitioning.Plane._unique_PlaneY;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsPlaneY
      {
        [DebuggerNonUserCode]
        get
        {
          return this.Tag == 1;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static Plane PlaneX
      {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        get
        {
          return SpacePartitioning.Plane._unique_PlaneX;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsPlaneX
      {
        [DebuggerNonUserCode]
        get
        {
          return this.Tag == 0;
        }
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return this._tag;
        }
      }
      [DebuggerNonUserCode, SpecialName]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Plane, string>>(new PrintfFormat<FSharpFunc<Plane, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }
      /// <summary>
      /// The hash is the tag itself: 0, 1 or 2.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int result = 0;
          switch (this.Tag)
          {
            case 0:
            {
              result = 0;
              break;
            }
            case 1:
            {
              result = 1;
              break;
            }
            case 2:
            {
              result = 2;
              break;
            }
          }
          return result;
        }
        return 0;
      }
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Equality reduces to comparing tags; an argument that is not a Plane gives false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Plane other = obj as Plane;
          if (other != null)
          {
            int tag = this._tag;
            int other_tag = other._tag;
            return tag == other_tag;
          }
          return false;
        }
        return obj == null;
      }
      public bool Equals(Plane obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag = this._tag;
            int other_tag = obj._tag;
            return tag == other_tag;
          }
          return false;
        }
        return obj == null;
      }
      public sealed override bool Equals(object obj)
      {
        Plane other = obj as Plane;
        bool result;
        if (other != null)
        {
          result = this.Equals(other);
        }
        else
        {
          result = false;
        }
        return result;
      }
      /// <summary>
      /// Orders by tag difference, so X &lt; Y &lt; Z; for example, PlaneZ against PlaneX gives 2.
      /// A non-null plane sorts after null.
      /// </summary>
      public int CompareTo(Plane obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int tag = this._tag;
            int other_tag = obj._tag;
            if (tag == other_tag)
            {
              return 0;
            }
            return tag - other_tag;
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Plane) obj);
      }
      /// <summary>
      /// The comparer goes unused because tags are plain integers.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        Plane other_obj = (Plane) obj;
        if (this != null)
        {
          if ((Plane) obj != null)
          {
            int tag = this._tag;
            int other_tag = other_obj._tag;
            if (tag == other_tag)
            {
              return 0;
            }
            return tag - other_tag;
          }
          return 1;
        }
        if ((Plane) obj != null)
        {
          return -1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Describes one node's slice of Root.items. first is the start index, count is the number of
    /// ids, and radius is the largest item radius in the slice. radius is 0 when the slice is empty
    /// or every radius is below 0.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public struct NodeData : IEquatable<NodeData>, IStructuralEquatable, IComparable<NodeData>, IComparable, IStructuralComparable
    {
      internal int _first;
      internal int _count;
      internal float _radius;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int first
      {
        get
        {
          return _first;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int count
      {
        get
        {
          return _count;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public float radius
      {
        get
        {
          return _radius;
        }
      }
      /// <summary>
      /// The fields are set only here, and the properties above expose them read-only.
      /// </summary>
      public NodeData(int first, int count, float radius)
      {
        this._first = first;
        this._count = count;
        this._radius = radius;
      }
      /// <summary>
      /// Lexicographic order on first, then count, then radius. For example, (0, 5, 2.0) sorts
      /// before (0, 6, 1.0) because count decides before radius is examined.
      /// </summary>
      public int CompareTo(NodeData obj)
      {
        ref NodeData other = ref obj;
        IComparer comparer = LanguagePrimitives.GenericComparer;
        int first = this.first;
        int otherFirst = other.first;
        int firstResult;
        if (first < otherFirst)
        {
          firstResult = -1;
        }
        else
        {
          firstResult = (first > otherFirst) ? 1 : 0;
        }
        if (firstResult < 0)
        {
          return firstResult;
        }
        if (firstResult > 0)
        {
          return firstResult;
        }
        comparer = LanguagePrimitives.GenericComparer;
        int count = this.count;
        int otherCount = other.count;
        int countResult;
        if (count < otherCount)
        {
          countResult = -1;
        }
        else
        {
          countResult = (count > otherCount) ? 1 : 0;
        }
        if (countResult < 0)
        {
          return countResult;
        }
        if (countResult > 0)
        {
          return countResult;
        }
        comparer = LanguagePrimitives.GenericComparer;
        float radius = this.radius;
        float otherRadius = other.radius;
        if (radius < otherRadius)
        {
          return -1;
        }
        if (radius > otherRadius)
        {
          return 1;
        }
        if (radius == otherRadius)
        {
          return 0;
        }
        // Reached only when a NaN radius makes <, > and == all false.
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, radius, otherRadius);
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((NodeData) obj);
      }
      /// <summary>
      /// Same ordering as the typed overload, except that the caller's comparer ranks NaN radii.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        NodeData other_this = (NodeData) obj;
        ref NodeData other = ref other_this;
        int first = this.first;
        int otherFirst = other.first;
        int firstResult;
        if (first < otherFirst)
        {
          firstResult = -1;
        }
        else
        {
          firstResult = (first > otherFirst) ? 1 : 0;
        }
        if (firstResult < 0)
        {
          return firstResult;
        }
        if (firstResult > 0)
        {
          return firstResult;
        }
        int count = this.count;
        int otherCount = other.count;
        int countResult;
        if (count < otherCount)
        {
          countResult = -1;
        }
        else
        {
          countResult = (count > otherCount) ? 1 : 0;
        }
        if (countResult < 0)
        {
          return countResult;
        }
        if (countResult > 0)
        {
          return countResult;
        }
        float radius = this.radius;
        float otherRadius = other.radius;
        if (radius < otherRadius)
        {
          return -1;
        }
        if (radius > otherRadius)
        {
          return 1;
        }
        if (radius == otherRadius)
        {
          return 0;
        }
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, radius, otherRadius);
      }
      /// <summary>
      /// Mixes radius, then count, then first with the same shift-and-add step as Node, starting
      /// from 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int result = 0;
        result = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.radius) + ((result << 6) + (result >> 2)));
        result = -1640531527 + (this.count + ((result << 6) + (result >> 2)));
        result = -1640531527 + (this.first + ((result << 6) + (result >> 2)));
        return result;
      }
      public override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The radius is compared with ==, so two values with NaN radii are unequal through this
      /// overload.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (!(obj is NodeData))
        {
          return false;
        }
        NodeData other = (NodeData) obj;
        if (this.first == other.first)
        {
          if (this.count == other.count)
          {
            return this.radius == other.radius;
          }
          return false;
        }
        return false;
      }
      /// <summary>
      /// Two NaN radii count as equal here, because the NaN check passes for both before == is
      /// tried.
      /// </summary>
      public bool Equals(NodeData obj)
      {
        ref NodeData other = ref obj;
        if (this.first == other.first)
        {
          if (this.count == other.count)
          {
            float radius = this.radius;
            float otherRadius = other.radius;
            bool result;
            // radius != radius holds only when radius is NaN.
            if (radius != radius)
            {
              result = !(otherRadius == otherRadius);
            }
            else
            {
              result = false;
            }
            if (result)
            {
              return true;
            }
            return radius == otherRadius;
          }
          return false;
        }
        return false;
      }
      /// <summary>
      /// Boxed values of other types give false; NodeData values go through the NaN-aware typed
      /// overload.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (!(obj is NodeData))
        {
          return false;
        }
        return this.Equals((NodeData) obj);
      }
    }
    /// <summary>
    /// Cycles the split axis X to Y to Z and back to X, so successive tree levels split on
    /// successive axes. The fallthrough covers Z.
    /// </summary>
    public static Plane nextPlane(Plane plane)
    {
      switch (plane.Tag)
      {
        case 0:
          return Plane.PlaneY;
        case 1:
          return Plane.PlaneZ;
      }
      return Plane.PlaneX;
    }
    /// <summary>
    /// Pairs the tree with the reordered id array that its node ranges index into. The two must
    /// stay together, because a node's first and count mean nothing against any other array.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Root : IEquatable<Root>, IStructuralEquatable, IComparable<Root>, IComparable, IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Node _node;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int[] _items;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Node node
      {
        get
        {
          return _node;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int[] items
      {
        get
        {
          return _items;
        }
      }
      public Root(Node node, int[] items)
      {
        this._node = node;
        this._items = items;
      }
      /// <summary>
      /// Orders by tree first, then by the items arrays through F# generic comparison.
      /// </summary>
      public int CompareTo(Root obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            IComparer comparer = LanguagePrimitives.GenericComparer;
            Node node = this.node;
            Node otherNode = obj.node;
            int nodeResult = node.CompareTo(otherNode, comparer);
            if (nodeResult < 0)
            {
              return nodeResult;
            }
            if (nodeResult > 0)
            {
              return nodeResult;
            }
            // The arrays are compared only when the trees tie.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, this.items, obj.items);
          }
          return 1;
        }
        if (obj != null)
        {
          return -1;
        }
        return 0;
      }
      public int CompareTo(object obj)
      {
        return this.CompareTo((Root) obj);
      }
      public int CompareTo(object obj, IComparer comp)
      {
        Root other_node = (Root) obj;
        if (this != null)
        {
          if ((Root) obj != null)
          {
            Node node = this.node;
            Node otherNode = other_node.node;
            int nodeResult = node.CompareTo(otherNode, comp);
            if (nodeResult < 0)
            {
              return nodeResult;
            }
            if (nodeResult > 0)
            {
              return nodeResult;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, this.items, other_node.items);
          }
          return 1;
        }
        if ((Root) obj != null)
        {
          return -1;
        }
        return 0;
      }
      /// <summary>
      /// Hashes items and then node with the same mixing step; the array hash comes from the F#
      /// generic hash with the given comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int result = 0;
          result = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.items) + ((result << 6) + (result >> 2)));
          result = -1640531527 + (this.node.GetHashCode(comp) + ((result << 6) + (result >> 2)));
          return result;
        }
        return 0;
      }
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          Root other = obj as Root;
          if (other != null)
          {
            Node node = this.node;
            Node otherNode = other.node;
            if (node.Equals(otherNode, comp))
            {
              // The arrays are compared by content through the given comparer, not by reference.
              return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, this.items, other.items);
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }
      /// <summary>
      /// Compares the trees with Node.Equals and then the arrays with F# structural equality, so
      /// two distinct Root objects with equal contents are equal.
      /// </summary>
      public bool Equals(Root obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (this.node.Equals(obj.node))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.items, obj.items);
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }
      public sealed override bool Equals(object obj)
      {
        Root other = obj as Root;
        bool result;
        if (other != null)
        {
          result = this.Equals(other);
        }
        else
        {
          result = false;
        }
        return result;
      }
    }
    /// <summary>
    /// Orders item ids by the X coordinate that getPos returns. getPos runs for both ids on every
    /// comparison, and equal or NaN coordinates compare as 0.
    /// </summary>
    [SpecialName]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class PosComparerX : IComparer<int>
    {
      public FSharpFunc<int, Vector3> getPos;
      public PosComparerX(FSharpFunc<int, Vector3> getPos)
      {
        this.getPos = getPos;
      }

      public int Compare(int x, int y)
      {
        float left = this.getPos.Invoke(x).X;
        float right = this.getPos.Invoke(y).X;
        if (left < right)
        {
          return -1;
        }
        if (left > right)
        {
          return 1;
        }
        return 0;
      }
    }
    /// <summary>
    /// Same as PosComparerX, but orders by the Y coordinate.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    [SpecialName]
    internal sealed class PosComparerY : IComparer<int>
    {
      public FSharpFunc<int, Vector3> getPos;
      public PosComparerY(FSharpFunc<int, Vector3> getPos)
      {
        this.getPos = getPos;
      }

      public int Compare(int x, int y)
      {
        float left = this.getPos.Invoke(x).Y;
        float right = this.getPos.Invoke(y).Y;
        if (left < right)
        {
          return -1;
        }
        if (left > right)
        {
          return 1;
        }
        return 0;
      }
    }

    /// <summary>
    /// Same as PosComparerX, but orders by the Z coordinate.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [Serializable]
    [SpecialName]
    internal sealed class PosComparerZ : IComparer<int>
    {
      public FSharpFunc<int, Vector3> getPos;
      public PosComparerZ(FSharpFunc<int, Vector3> getPos)
      {
        this.getPos = getPos;
      }

      public int Compare(int x, int y)
      {
        float left = this.getPos.Invoke(x).Z;
        float right = this.getPos.Invoke(y).Z;
        if (left < right)
        {
          return -1;
        }
        if (left > right)
        {
          return 1;
        }
        return 0;
      }
    }
    /// <summary>
    /// Returns the largest getRadius value over items[first] to items[first + count - 1], starting
    /// from 0. For example, radii 1.5, 4 and 2 give 4.
    /// </summary>
    internal class SafeMaxLenClosure : OptimizedClosures.FSharpFunc<int, int, float>
    {
      public FSharpFunc<int, float> getRadius;
      public int[] items;
      internal SafeMaxLenClosure(FSharpFunc<int, float> getRadius, int[] items)
      {
        this.getRadius = getRadius;
        this.items = items;
      }

      public override float Invoke(int first, int count)
      {
        float result = 0f;
        int i = first;
        // last is inclusive. With count 0 it is first - 1, so the guard skips the loop and 0 is
        // returned.
        int last = first + count - 1;
        if (last >= i)
        {
          do
          {
            // Radii are looked up through the ids stored in the array, not through the array
            // positions.
            float itemRadius = this.getRadius.Invoke(this.items[i]);
            if (itemRadius > result)
            {
              result = itemRadius;
            }
            i = i + 1;
          }
          while (i != last + 1);
        }
        return result;
      }
    }
    /// <summary>
    /// Recursive builder. Each call turns items[first_item] to items[first_item + item_count - 1]
    /// into a subtree, reordering that slice of the shared array in place.
    /// </summary>
    internal class RecurseClosure : OptimizedClosures.FSharpFunc<int, int, Plane, int, Node>
    {
      public int count_limit;
      public int max_depth;
      public FSharpFunc<int, Vector3> getPos;
      public int[] items;
      public IComparer<int> sorterX;
      public IComparer<int> sorterY;
      public IComparer<int> sorterZ;
      public FSharpFunc<int, FSharpFunc<int, float>> getMaxRadius;
      internal RecurseClosure(int count_limit, int max_depth, FSharpFunc<int, Vector3> getPos, int[] items, IComparer<int> sorterX, IComparer<int> sorterY, IComparer<int> sorterZ, FSharpFunc<int, FSharpFunc<int, float>> getMaxRadius)
      {
        this.count_limit = count_limit;
        this.max_depth = max_depth;
        this.getPos = getPos;
        this.items = items;
        this.sorterX = sorterX;
        this.sorterY = sorterY;
        this.sorterZ = sorterZ;
        this.getMaxRadius = getMaxRadius;
      }

      public override Node Invoke(int first_item, int item_count, Plane plane, int depth)
      {
        // The maximum radius is taken before sorting. Sorting only permutes the slice, so the
        // value is the same either way, and it is stored on leaves and internal nodes alike.
        float maxRadius = FSharpFunc<int, int>.InvokeFast<float>(getMaxRadius, first_item, item_count);
        // Stops at a leaf once the slice is small enough or the depth limit is reached. When
        // count_limit is below 1, a one-item slice splits into 0 and 1 items, so only the depth
        // test ends the recursion.
        if (item_count <= count_limit || depth >= max_depth)
        {
          // A leaf keeps its slice in whatever order earlier sorts left it.
          return Node.NewLeaf(new NodeData(first_item, item_count, maxRadius));
        }
        switch (plane.Tag)
        {
          case 0:
          default:
          {
            // Sorting only this slice leaves ids outside it untouched, so the ranges of sibling
            // subtrees stay valid.
            Array.Sort<int>(items, first_item, item_count, sorterX);
            break;
          }
          case 1:
          {
            Array.Sort<int>(items, first_item, item_count, sorterY);
            break;
          }
          case 2:
            {
              Array.Sort<int>(items, first_item, item_count, sorterZ);
              break;
            }
        }
        // length is half the count, rounded down. For item_count 7, length is 3 and i is
        // first_item + 3, so the lower child gets 3 ids and the upper child gets 4.
        int length = item_count / 2;
        int i = first_item + length;
        float split;
        switch (plane.Tag)
        {
          case 0:
          default:
          {
            // The split value is the coordinate of the first id in the upper half. After the sort,
            // every lower id is at or below it and every upper id is at or above it, which is what
            // the queries rely on when pruning.
            split = getPos.Invoke(items[i]).X;
            break;
          }
          case 1:
          {
            split = getPos.Invoke(items[i]).Y;
            break;
          }
          case 2:
            {
              split = getPos.Invoke(items[i]).Z;
              break;
            }
        }

        // Both children switch to the next axis and go one level deeper.
        Plane plane_next = SpacePartitioning.nextPlane(plane);
        // The ranges [first_item, i) and [i, first_item + item_count) are disjoint and together
        // cover the slice, so each id lands in exactly one leaf. The lower child is built first.
        Node first = FSharpFunc<int, int>.InvokeFast<Plane, int, Node>(this, first_item, length, plane_next, depth + 1);
        Node second = FSharpFunc<int, int>.InvokeFast<Plane, int, Node>(this, i, item_count - length, plane_next, depth + 1);
        // All three branches build the same node; the stored plane value records the axis.
        switch (plane.Tag)
        {
          case 0:
          default:
          {
            return Node.NewInternal(new NodeData(first_item, item_count, maxRadius), plane, split, first, second);
          }
          case 1:
          {
            return Node.NewInternal(new NodeData(first_item, item_count, maxRadius), plane, split, first, second);
          }
          case 2:
            {
              return Node.NewInternal(new NodeData(first_item, item_count, maxRadius), plane, split, first, second);
            }
        }
      }
    }

    /// <summary>
    /// Query walker that calls callback with each id in every leaf the sphere at pos, with the
    /// given radius, might touch. Ids are not tested one by one, so any finer overlap test is up to
    /// the callback.
    /// </summary>
    [Serializable]
    internal class IntersectingItemsClosure : FSharpFunc<Node, Unit>
    {
      public Vector3 pos;
      public float radius;
      public Root partition;
      public FSharpFunc<int, Unit> callback;
      internal IntersectingItemsClosure(Vector3 pos, float radius, Root partition, FSharpFunc<int, Unit> callback)
      {
        this.pos = pos;
        this.radius = radius;
        this.partition = partition;
        this.callback = callback;
      }

      public override Unit Invoke(Node node)
      {
        // The lower side is handled by a recursive call and the upper side by looping, so the
        // stack grows by at most one frame per tree level.
        while (true)
        {
          Node.Leaf leaf;
          if (node is Node.Leaf)
          {
            leaf = (Node.Leaf) node;
            NodeData data = leaf.item;
            int i = data.first;
            int last = data.first + data.count - 1;
            if (last >= i)
            {
              do
              {
                // Ids are read from the partition's own array, whose order matches the ranges
                // stored in the nodes.
                this.callback.Invoke(this.partition.items[i]);
                i = i + 1;
              }
              while (i != last + 1);
            }
            // A leaf ends this walk; the null return stands for F# unit.
            return null;
          }
          Node.Internal internalNode = (Node.Internal) node;
          Node upper = internalNode.item5;
          Plane plane = internalNode.item2;
          Node lower = internalNode.item4;
          float split = internalNode.item3;
          // The radius used for pruning is the largest one over this node's whole range, which
          // covers every item in both children.
          NodeData splitData = internalNode.item1;
          switch (plane.Tag)
          {
            case 0:
            default:
            {
              // Skips the upper side when the sphere, widened by the node's largest item radius,
              // ends below the split, because every upper id lies at or above it. Example: pos.X
              // 10, radius 2, node radius 3 and split 20 give 15 < 20, so only lower is visited.
              if (pos.X + radius + splitData.radius < split)
              {
                node = lower;
              }
              else
              {
                // Mirror test for the lower side. With split 2 in the same example, 10 - 2 - 3 = 5
                // > 2 sends the walk only to upper. With split 12 neither test holds, so both
                // children are visited.
                if (pos.X - radius - splitData.radius > split)
                {
                  node = upper;
                }
                else
                {
                  this.Invoke(lower);
                  node = upper;
                }
              }
              break;
            }
            case 1:
            {
              // Same pruning as for X, applied to the Y coordinate.
              if (pos.Y + radius + splitData.radius < split)
              {
                node = lower;
              }
              else
              {
                if (pos.Y - radius - splitData.radius > split)
                {
                  node = upper;
                }
                else
                {
                  this.Invoke(lower);
                  node = upper;
                }
              }
              break;
            }
            case 2:
              {
                // Same pruning as for X, applied to the Z coordinate.
                if (pos.Z + radius + splitData.radius < split)
                {
                  node = lower;
                }
                else
                {
                  if (pos.Z - radius - splitData.radius > split)
                  {
                    node = upper;
                  }
                  else
                  {
                    this.Invoke(lower);
                    node = upper;
                  }
                }
                break;
              }
          }
        }
      }
    }

    /// <summary>
    /// Builds the partition. items is copied first so the caller's array keeps its order; the copy
    /// is sorted in place during the build and becomes Root.items. The root covers the whole copy,
    /// starts on the X axis at depth 0, and an empty array gives a single leaf with count 0 and
    /// radius 0 when count_limit is at least 0.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    public static SpacePartitioning.Root mkPartition(int count_limit, int max_depth, FSharpFunc<int, Vector3> getPos, FSharpFunc<int, float> getRadius, int[] items)
    {
      int[] items_copy = ArrayModule.Copy<int>(items);
      IComparer<int> sorterX = new PosComparerX(getPos);
      IComparer<int> sorterY = new PosComparerY(getPos);
      IComparer<int> sorterZ = new PosComparerZ(getPos);
      // The comparers and the radius helper capture the same copy that the Root returns, so every
      // sort and radius lookup during the build works on that array.
      FSharpFunc<int, FSharpFunc<int, float>> safe_max_len = new SafeMaxLenClosure(getRadius, items_copy);
      FSharpFunc<int, FSharpFunc<int, FSharpFunc<Plane, FSharpFunc<int, Node>>>> recurse = new RecurseClosure(count_limit, max_depth, getPos, items_copy, sorterX, sorterY, sorterZ, safe_max_len);
      // getPos and getRadius are called only during this build; queries later use only the stored
      // tree and array.
      return new Root(FSharpFunc<int, int>.InvokeFast<Plane, int, Node>(recurse, 0, items_copy.Length, Plane.PlaneX, 0), items_copy);
    }

    /// <summary>
    /// Descends to the leaf whose region holds pos and returns that leaf's data. It goes lower when
    /// the axis coordinate is below the split and upper otherwise, with no radius involved.
    /// </summary>
    internal static NodeData leafDataAt(Vector3 pos, Node node)
    {
      while (true)
      {
        // Leaf is the only other case, so leaving the loop means a leaf was reached.
        if (!(node is Node.Internal))
        {
          break;
        }
        Node.Internal internalNode = (Node.Internal) node;
        Node upper = internalNode.item5;
        Plane plane = internalNode.item2;
        Node lower = internalNode.item4;
        float split = internalNode.item3;
        switch (plane.Tag)
        {
          case 0:
          {
            if (pos.X < split)
            {
              node = lower;
            }
            else
            {
              node = upper;
            }
            break;
          }
          case 1:
          {
            if (pos.Y < split)
            {
              node = lower;
            }
            else
            {
              node = upper;
            }
            break;
          }
          case 2:
            {
              if (pos.Z < split)
              {
                node = lower;
                continue;
              }
              node = upper;
              break;
            }
        }
      }

      // The loop exits only on a non-Internal node, which is always a Leaf.
      return ((Node.Leaf) node).item;
    }

    /// <summary>
    /// The callback runs synchronously, once for each id in each reached leaf, with lower children
    /// visited before upper ones.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
    public static void intersectingItemsOf(Vector3 pos, float radius, Root partition, FSharpFunc<int, Unit> callback)
    {
      FSharpFunc<Node, Unit> recurse = new IntersectingItemsClosure(pos, radius, partition, callback);
      recurse.Invoke(partition.node);
    }

    /// <summary>
    /// Same descent and pruning as intersectingItemsOf, but collects the NodeData of each reached
    /// leaf instead of its ids, in lower-before-upper order.
    /// </summary>
    public static List<NodeData> intersectingBoxesOf(Vector3 pos, float radius, Root partition)
    {
      List<NodeData> result = new List<NodeData>();
      SpacePartitioning.collectIntersectingBoxes(pos, radius, result, partition.node);
      return result;
    }

    /// <summary>
    /// Lists every leaf's NodeData in lower-before-upper order, so the ranges come back sorted by
    /// first and together cover all of Root.items.
    /// </summary>
    public static List<NodeData> allBoxesOf(Root partition)
    {
      List<NodeData> result = new List<NodeData>();
      SpacePartitioning.collectAllBoxes(result, partition.node);
      return result;
    }

    /// <summary>
    /// Every call appends to the same result list. Recursing on lower and looping on upper keeps
    /// the stack depth bounded by the tree depth.
    /// </summary>
    internal static void collectIntersectingBoxes(Vector3 pos, float radius, List<NodeData> result, Node node)
    {
      while (true)
      {
        if (node is Node.Leaf)
        {
          Node.Leaf leaf = (Node.Leaf) node;
          // Leaves are added whole; their radius is the largest among their items, not a bound on
          // their position.
          result.Add(leaf.item);
          break;
        }
        Node.Internal internalNode = (Node.Internal) node;
        Node upper = internalNode.item5;
        Plane plane = internalNode.item2;
        Node lower = internalNode.item4;
        float split = internalNode.item3;
        NodeData splitData = internalNode.item1;
        switch (plane.Tag)
        {
          case 0:
          {
            if (pos.X + radius + splitData.radius < split)
            {
              node = lower;
            }
            else
            {
              if (pos.X - radius - splitData.radius > split)
              {
                node = upper;
              }
              else
              {
                // The lower side is added before the loop moves to the upper side, which keeps
                // leaves in index order.
                SpacePartitioning.collectIntersectingBoxes(pos, radius, result, lower);
                node = upper;
              }
            }
            break;
          }
          case 1:
          {
            if (pos.Y + radius + splitData.radius < split)
            {
              node = lower;
            }
            else
            {
              if (pos.Y - radius - splitData.radius > split)
              {
                node = upper;
              }
              else
              {
                SpacePartitioning.collectIntersectingBoxes(pos, radius, result, lower);
                node = upper;
              }
            }
            break;
          }
          case 2:
            {
              if (pos.Z + radius + splitData.radius < split)
              {
                node = lower;
              }
              else
              {
                if (pos.Z - radius - splitData.radius > split)
                {
                  node = upper;
                }
                else
                {
                  SpacePartitioning.collectIntersectingBoxes(pos, radius, result, lower);
                  node = upper;
                }
              }
              break;
            }
        }
      }
    }

    /// <summary>
    /// Visits the lower subtree recursively before continuing with the upper one in the loop.
    /// </summary>
    internal static void collectAllBoxes(List<NodeData> result, Node node)
    {
      while (true)
      {
        if (node is Node.Leaf)
        {
          Node.Leaf leaf = (Node.Leaf) node;
          result.Add(leaf.item);
          break;
        }
        Node.Internal internalNode = (Node.Internal) node;
        Node upper = internalNode.item5;
        Node lower = internalNode.item4;
        SpacePartitioning.collectAllBoxes(result, lower);
        node = upper;
      }
    }
  }
}
