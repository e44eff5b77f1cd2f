/*
 * Implements a growable ring-buffer queue. Items sit in a fixed array, with first marking the
 * oldest slot and len counting the items, so the next free slot is (first + len) modulo capacity.
 * add appends and calls grow when the array is full, pick removes from the front, and grow doubles
 * the array and unwraps the items from index 0. The Queue record holds this shared state and gives
 * structural equality, hashing and ordering over first, len, capacity and then content.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace XNAUtils
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class CircularQueue
    {
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static void add<T>(Queue<T> q, T item)
        {
            // Growing before writing keeps the computed slot inside the array; with capacity 0
            // from newQueue(0), the first add grows the array to capacity 1.
            int len = q.lenField;
            int capacity = q.capacityField;
            if (len >= capacity)
            {
                grow(q);
            }

            // Wraps past the array end: with capacity 4, first 3 and len 2, the new item goes to
            // slot (3 + 2) % 4 = 1.
            int last = ((q.firstField + q.lenField) % q.capacityField);
            q.contentField[last] = item;
            q.len = q.lenField + 1;
        }

        public static T pick<T>(Queue<T> q)
        {
            int len = q.lenField;
            // An empty queue raises a plain Exception rather than returning a default value.
            if (len <= 0)
            {
                throw new Exception("Cannot pick from an empty queue");
            }
            
            // The front index is read before first moves, so the returned item is the oldest one;
            // first wraps to 0 after the last slot.
            q.len = q.lenField - 1;
            int first = q.firstField;
            q.first = ((q.firstField + 1) % q.capacityField);
            return (q.contentField[first]);
                
        }

        public static Queue<T> newQueue<T>(int capacity)
        {
            // Starts empty at slot 0 with an array of exactly the requested size; a negative
            // capacity fails when the array is created.
            return new Queue<T>(0, 0, capacity, new T[capacity]);
        }

        public static bool isEmpty<T>(Queue<T> q)
        {
            return q.lenField == 0;
        }

        /// <summary>
        /// Doubles the storage and lays the items out again from index 0, oldest first.
        /// </summary>
        public static void grow<T>(Queue<T> q)
        {
            // Math.Max stops capacity 0 from staying 0. Example: capacity 4, first 3 and len 4
            // hold items in slots 3, 0, 1, 2; they are copied to slots 0 to 3 of an 8-slot array,
            // and first becomes 0.
            int capacity = Math.Max(1, 2 * q.capacityField);
            T[] content = new T[capacity];
            for (int i = 0; i < q.lenField; i++)
            {
                content[i] = q.contentField[(q.firstField + i) % q.capacityField];
            }
            q.first = 0;
            q.capacity = capacity;
            q.content = content;
        }

        public static int compareQueues<T>(Queue<T> x, Queue<T> y, IComparer contentComparer)
        {
            return compareQueuesWith<T>(LanguagePrimitives.GenericComparer, x, y, contentComparer);
        }

        /// <summary>
        /// Compares field by field in record order: first, len, capacity, then content.
        /// </summary>
        public static int compareQueuesWith<T>(IComparer comp, Queue<T> x, Queue<T> y, IComparer contentComparer)
        {
            int c = x.firstField.CompareTo(y.firstField);
            if (c != 0) return c;
            c = x.lenField.CompareTo(y.lenField);
            if (c != 0) return c;
            c = x.capacityField.CompareTo(y.capacityField);
            if (c != 0) return c;
            // The whole content array is compared, so queues with the same items in different
            // slots or capacities differ, as the field comparisons above already imply.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T[]>(contentComparer ?? comp, x.contentField, y.contentField);
        }

        [CompilationMapping(SourceConstructFlags.RecordType)]
        [Serializable]
        public sealed class Queue<T> : IEquatable<Queue<T>>, IStructuralEquatable, IComparable<Queue<T>>, IComparable, IStructuralComparable
		{
			/// <summary>
			/// The backing fields are public, and the module functions read and write them
			/// directly; the properties below only forward to them.
			/// </summary>
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			public int firstField;
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			public int lenField;
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			public int capacityField;
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			public T[] contentField;
			
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int first
			{
				get
				{
					return this.firstField;
				}
				set
				{
					this.firstField = value;
				}
			}

			
			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public int len
			{
				get
				{
					return this.lenField;
				}
				set
				{
					this.lenField = value;
				}
			}

			
			[CompilationMapping(SourceConstructFlags.Field, 2)]
			public int capacity
			{
				get
				{
					return this.capacityField;
				}
				set
				{
					this.capacityField = value;
				}
			}

			
			[CompilationMapping(SourceConstructFlags.Field, 3)]
			public T[] content
			{
				get
				{
					return this.contentField;
				}
				set
				{
					this.contentField = value;
				}
			}

		
			/// <summary>
			/// Takes the state as given with no checks, so first must be below capacity and content
			/// must have capacity slots for add and pick to index correctly.
			/// </summary>
			public Queue(int first, int len, int capacity, T[] content)
			{
				this.firstField = first;
				this.lenField = len;
				this.capacityField = capacity;
				this.contentField = content;
			}

			
			public int CompareTo(Queue<T> obj)
			{
				// A null argument sorts before any queue, so only a non-null obj reaches the field
				// comparison.
				if (this != null)
				{
					if (obj != null)
					{
						return CircularQueue.compareQueues<T>(this, obj, null);
					}
					return 1;
				}
				else
				{
					if (obj != null)
					{
						return -1;
					}
					return 0;
				}
			}

			
			public int CompareTo(object obj)
			{
				// The cast throws InvalidCastException when obj is not a Queue of the same T; a
				// null obj passes through and yields 1.
				return this.CompareTo((Queue<T>)obj);
			}

			
			public int CompareTo(object obj, IComparer comp)
			{
				Queue<T> queue = (Queue<T>)obj;
				if (this != null)
				{
					if (queue != null)
					{
						return CircularQueue.compareQueuesWith<T>(comp, this, queue, null);
					}
					return 1;
				}
				else
				{
					if (queue != null)
					{
						return -1;
					}
					return 0;
				}
			}

			
			public int GetHashCode(IEqualityComparer comp)
			{
				if (this != null)
				{
					int num = 0;
					// Hashes content first and then capacity, len and first, mixing each into the
					// running value with shifts, so field order changes the result.
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T[]>(comp, this.contentField) + ((num << 6) + (num >> 2)));
					num = -1640531527 + (this.capacityField + ((num << 6) + (num >> 2)));
					num = -1640531527 + (this.lenField + ((num << 6) + (num >> 2)));
					return -1640531527 + (this.firstField + ((num << 6) + (num >> 2)));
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
					Queue<T> queue = obj as Queue<T>;
					if (queue != null)
					{
						if (this.firstField == queue.firstField)
						{
							if (this.lenField == queue.lenField)
							{
								if (this.capacityField == queue.capacityField)
								{
									// Reaching here requires equal first, len and capacity; the
									// content arrays are then compared with the given comparer.
									return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T[]>(comp, this.contentField, queue.contentField);
								}
								return false;
							}
							return false;
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			public bool Equals(Queue<T> obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						if (this.firstField == obj.firstField)
						{
							if (this.lenField == obj.lenField)
							{
								if (this.capacityField == obj.capacityField)
								{
									return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T[]>(this.contentField, obj.contentField);
								}
								return false;
							}
							return false;
						}
						return false;
					}
					return false;
				}
				else
				{
					return obj == null;
				}
			}

			
			public sealed override bool Equals(object obj)
			{
				Queue<T> queue = obj as Queue<T>;
				// A null or an object of another type returns false.
				return queue != null && this.Equals(queue);
			}
		}
    }
}
