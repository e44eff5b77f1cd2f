/*
 * Represents slices of a shared List as (first, count) index pairs and runs list-like operations
 * over them. newRange and rangeOfArray grow a store by appending slots and return the range
 * covering those slots. Reads and writes then add the range's first offset to a relative index.
 * The parallel map and iteri helpers queue one thread-pool work item per element, or per quarter
 * in mapi_parallel. Those items share an FSharpRef counter that each decrements under a lock, and
 * the caller blocks on an AutoResetEvent that the item bringing the counter to zero sets. Filters
 * reserve a full-size range or array, copy the matching items to its front and return that prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Asteroids {

  public static partial class Util {

    /// <summary>
    ///   this is a compact way of representing a subsection of a list
    ///   in c#/f# without creating a new list
    /// </summary>
    [Serializable]
    public struct Range : IEquatable<Range>, IStructuralEquatable, IComparable<Range>, IComparable, IStructuralComparable {
      /// <summary>
      /// _first is the store index of the range's item 0 and _count is its number of items; neither
      /// is checked against the store's size, so an access past the list's end throws
      /// ArgumentOutOfRangeException from List.
      /// </summary>
      internal int _first;
      internal int _count;

      public int first { get { return _first; } }

      public int count { get { return _count; } }

      public Range ( int f , int c )
      {
        _first = f;
        _count = c;
      }

      /// <summary>
      /// The index is relative: for Range(5,3), i = 2 writes store slot 7. i is not checked against
      /// count, so i &gt;= count touches slots beyond the range.
      /// </summary>
      public void SetValue<a>(List<a> all_items, int i, a v)
      {
        all_items[_first + i] = v;
      }

      public a GetValue<a>(List<a> all_items, int i)
      {
        return all_items[_first + i];
      }

      public int Count { get { return _count; } }

      /// <summary>
      /// Orders by first, then by count: (2,5) sorts before (3,1), and (2,1) sorts before (2,5).
      /// </summary>
      public int CompareTo(Range obj){
        int c = _first < obj._first ? -1 : (_first > obj._first ? 1 : 0);
        if(c != 0)
          return c;
        return _count < obj._count ? -1 : (_count > obj._count ? 1 : 0);
      }

      /// <summary>
      /// The unboxing cast throws for null or for any object that is not a Range.
      /// </summary>
      public int CompareTo(object obj){
        return CompareTo((Range)obj);
      }

      /// <summary>
      /// The comparer is ignored because both fields are ints compared directly.
      /// </summary>
      public int CompareTo(object obj, IComparer comp){
        return CompareTo((Range)obj);
      }

      /// <summary>
      /// Mixes count and then first into a seed of 0 with shift-and-add steps; comp is ignored
      /// since both fields are ints. Equal ranges always produce equal hashes, which matches
      /// Equals.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp){
        int res = 0;
        res = -1640531527 + (_count + ((res << 6) + (res >> 2)));
        res = -1640531527 + (_first + ((res << 6) + (res >> 2)));
        return res;
      }

      public override int GetHashCode(){
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// The comparer is ignored, and any object that is not a Range gives false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp){
        if(obj is Range)
          return Equals((Range)obj);
        return false;
      }

      public bool Equals(Range obj){
        return (_first == obj._first) && (_count == obj._count);
      }

      public override bool Equals(object obj){
        if(obj is Range)
          return Equals((Range)obj);
        return false;
      }
    }

    /// <summary>
    /// a range together with the store it points into
    /// </summary>
    [Serializable]
    public struct RangeAndStore<a> : IEquatable<RangeAndStore<a>>, IStructuralEquatable {
      internal Range _range;
      internal List<a> _store;

      public Range range { get { return _range; } }

      public List<a> store { get { return _store; } }

      public RangeAndStore ( Range range , List<a> store )
      {
        _range = range;
        _store = store;
      }

      /// <summary>
      /// Like Range.GetValue, this adds the range's first to i with no check against count.
      /// </summary>
      public a Item(int i)
      {
        return _store[_range._first + i];
      }

      /// <summary>
      /// Hashes the store with comp first, then folds in the range's hash, using the same mixing as
      /// Range.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp){
        int res = 0;
        res = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<List<a>>(comp, _store) + ((res << 6) + (res >> 2)));
        res = -1640531527 + (_range.GetHashCode(comp) + ((res << 6) + (res >> 2)));
        return res;
      }

      public override int GetHashCode(){
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      public bool Equals(object obj, IEqualityComparer comp){
        if(!(obj is RangeAndStore<a>))
          return false;
        var other = (RangeAndStore<a>)obj;
        // The ranges are compared first, so store equality runs only for equal ranges. List does
        // not override Equals, so F# generic equality compares the stores by reference, and two
        // distinct lists with identical contents are unequal.
        if(_range.Equals(other._range, comp))
          return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<List<a>>(comp, _store, other._store);
        return false;
      }

      public bool Equals(RangeAndStore<a> obj){
        if(_range.Equals(obj._range))
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<List<a>>(_store, obj._store);
        return false;
      }

      public override bool Equals(object obj){
        if(!(obj is RangeAndStore<a>))
          return false;
        return Equals((RangeAndStore<a>)obj);
      }
    }

    /// <summary>
    /// lookups over a range of a store
    /// </summary>
    public static class RangeHelpers {

      /// <summary>
      /// the first Some result of pred over the items of rng, or None
      /// </summary>
      public static FSharpOption<T1> first<a,T1>( List<a> store , FSharpFunc<a,FSharpOption<T1>> pred , Range rng )
      {
        // F# None is null, so result == null means no match yet, and the loop stops at the first
        // Some. Example: a pred giving Some for even values over items 3, 4, 6 returns 4's result
        // after two calls.
        int i = 0;
        FSharpOption<T1> result = null;
        while ( result == null && i < rng._count )
        {
          var found = pred.Invoke( store[rng._first + i] );
          if ( found != null )
            result = found;
          i = i + 1;
        }
        return result;
      }
    }

    /// <summary>
    /// A subsection of a list
    /// </summary>
    public static Range newRange<a>( List<a> store , int num )
    {
      // A num of 0 returns (0,0) without touching the store, so empty ranges from any store are
      // equal.
      if ( num == 0 )
        return emptyRange;
      else 
      {
        // New slots go at the current end, so first is the old Count. Example: Count 5 and num 3
        // append three default values at slots 5, 6, 7 and return Range(5,3). Appending can
        // reallocate the list, so it must not overlap with other threads writing into the store.
        int first = store.Count;
        a dummy = default(a);
        for(int i = 1 ; i <= num ; ++i )
        {
          store.Add( dummy );
        }
        return new Range(first,num);
      }
    }

    /// <summary>
    /// extend store by adding elements from arr, and return a 
    /// range into the extended store
    /// </summary>
    public static Range rangeOfArray<a>( List<a> store , a[] arr )
    {
      // GetLength(0) on a null array throws. An empty array gives emptyRange and leaves the store
      // unchanged.
      var nitems = arr.GetLength(0);
      if ( nitems == 0 )
        return emptyRange;
      else 
      {
        // Reserves the slots, then fills them. Example: store Count 2 and an arr of 3 items give
        // Range(2,3), with store[2..4] set to arr[0..2].
        var range = newRange( store , nitems );
        for ( int i = 0 ; i <= nitems-1 ; ++i )
        {
          store[range._first + i] = arr[i];
        }
        return range;
      }
    }

    /// <summary>
    /// Builds a new (0,0) on each read; it is equal by value to every other empty range.
    /// </summary>
    public static Range emptyRange { get { return new Range(0,0); } }

    /// <summary>
    /// first is relative to rng: subRange(Range(10,5),2,3) gives Range(12,3). Neither argument is
    /// checked against rng.count, and a count of 0 gives (0,0) rather than an empty range at that
    /// position.
    /// </summary>
    public static Range subRange( Range rng , int first , int count ){
      if(count == 0 )
        return emptyRange;
      
      else
        return new Range(rng.first + first, count);
    }

    /// <summary>
    /// setValue
    /// </summary>
    public static void setValueRange<a>( List<a> store , Range rng , int idx , a v )
    {
      rng.SetValue( store , idx, v);
    }

    /// <summary>
    /// getValue
    /// </summary>
    public static a getValueRange<a>( List<a> store , Range rng , int idx )
    {
      return rng.GetValue( store , idx );
    }

    /// <summary>
    /// getCount
    /// </summary>
    public static int getCountRange ( Range rng ) 
    {
      return rng.Count;
    }

    /// <summary>
    /// last - first + 1 equals num, so this copies arr[first..first+num-1]; for example, first 2
    /// and num 3 copy items 2, 3 and 4. An index outside arr throws IndexOutOfRangeException.
    /// </summary>
    public static a[] subArray<a>( a[] arr , int first , int num )
    {
      int last = first + num - 1;
      int n = last - first + 1;
      a[] res = new a[n];
      for ( int i = 0 ; i <= n-1 ; ++i ) 
      {
        res[i] = arr[first + i];
      }
      return res;
    }

    public static void setValueArray<a>( a[] arr , int idx , a v )
    {
      arr[idx] = v;
    }

    public static a getValueArray<a>( a[] arr , int idx )
    {
      return arr[idx];
    }

    /// <summary>
    /// Maps over any container described by getCount and getValue, and writes the results into a
    /// new container built with newRange and setValue. Empty input returns newRange(0) without
    /// using the thread pool.
    /// </summary>
    public static a map_parallel_generic<a,b,c,T3>( FSharpFunc<int,a>  newRange ,
                                                    FSharpFunc<a,
                                                    FSharpFunc<int,
                                                    FSharpFunc<b,Unit>>>  setValue ,
                                                    FSharpFunc<c,
                                                    FSharpFunc<int,T3>> getValue ,
                                                    FSharpFunc<c,int> getCount ,
                                                    FSharpFunc<T3,b> func ,
                                                    c items)
    {
      var count = getCount.Invoke( items );

      if ( count == 0 )
        return newRange.Invoke( 0 );
      
      var results = newRange.Invoke( count );
      // The ref cell is the shared counter and also the lock object, so the decrement and the read
      // of what is left happen as one step.
      var cntr = Operators.Ref( count ); 

      // The event starts unsignaled, so WaitOne blocks until the last item calls Set.
      var notify = new System.Threading.AutoResetEvent(false);
      try {
        for( int i = 0 ; i <= count-1 ; ++i )
        {
          // Items are read on the calling thread before queuing. Copying i into idx gives each
          // closure its own index, because a for-loop variable is one variable captured by every
          // lambda.
          var item = FSharpFunc<c,int>.InvokeFast( getValue , items , i );
          var idx = i;
          
          System.Threading.ThreadPool.QueueUserWorkItem( (object o /*unused*/ ) =>
          {
            var r = func.Invoke( item );
            // Each item writes a distinct idx, so no two writes share a slot, and completion order
            // does not affect where results land.
            setValue.Invoke( results ).Invoke( idx ).Invoke( r );
            int left;
            // Because the decrement and the read happen together under the lock, exactly one item
            // sees 0 and signals.
            lock ( cntr ) { cntr.contents = cntr.contents - 1; left = cntr.contents; }
            // If we are the last thread signal the calling thread.
            if ( 0 == left )
            {
              notify.Set();
            }
          });
        }

        // Wait until the last thread is about to be done.
        notify.WaitOne();
        // Make sure memory changes done by other threads are visible on this thread.
        System.Threading.Thread.MemoryBarrier(); 
        // Every item has decremented before WaitOne returns, so the finally block disposes the
        // event only after the last Set.
        return results;
      } finally {
        notify.Dispose();
      }
    }

    /// <summary>
    /// multi-threaded map function
    /// </summary>
    public static Range map_parallel_range<a>( List<a> store , FSharpFunc<a,a> func , Range data )
    {
      // Results are appended to the same store the data lives in; appending does not shift
      // existing items, so data's slots keep their indices.
      int count = data._count;

      if ( count == 0 )
        return newRange( store , 0 );
            
      Range results = newRange<a>( store , count );
      var cntr = new FSharpRef<int>(count); 
      var notify = new System.Threading.AutoResetEvent(false);
      try {
        for( int i = 0 ; i<= count-1 ; ++i )
        {
          // Each datum is read on the calling thread, after newRange has finished growing the
          // store.
          var datum = store[data.first + i];
          var idx = i;
          System.Threading.ThreadPool.QueueUserWorkItem( unused =>
          {
            
            var r = func.Invoke(datum);
            
            // Writes store[results.first + idx]. The store is not resized while workers run,
            // because the append happened in newRange before any item was queued.
            results.SetValue(store,idx,r);
            int left;
            lock ( cntr ) { cntr.contents = cntr.contents - 1; left = cntr.contents; }
            if ( 0 == left )
            {
              notify.Set();
            }
          });
        }
        notify.WaitOne();
        System.Threading.Thread.MemoryBarrier(); 
        return results;
      } finally {
        notify.Dispose();
      }
    }

    /// <summary>
    /// multi-threaded mapi function
    /// </summary>
    public static T1[] mapi_parallel<T0,T1>( FSharpFunc<int,FSharpFunc<T0,T1>> func , T0[] data )
    {
      // Splits data into four quarters with subrange and queues one work item per quarter, each
      // writing results in place by index. The counter starts at 4, one per work item. Empty data
      // still queues four items, each with an empty loop.
      var results = new T1[data.Length];
      var ranges = new Tuple<int,int>[]
      { 
        subrange( data , 0 ) , 
        subrange( data , 1 ) , 
        subrange( data , 2 ) , 
        subrange( data , 3 ) };
      var cntr = new FSharpRef<int>(4);
      var notify = new System.Threading.AutoResetEvent(false);
      for ( int i2 = 0 ; i2 < ranges.Length ; i2 = i2 + 1 )
      {
        var range = ranges[i2];
        var stop = range.Item2;
        var start = range.Item1;
        // MapiParallelWork takes stop before start, which matches the Item2 and Item1 reads above.
        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(new MapiParallelWork<T0,T1>(func, data, results, cntr, notify, stop, start).Invoke));
      }
      notify.WaitOne();
      notify.Dispose();
      return results;
    }

    /// <summary>
    /// Runs func(i, item) for each index on the thread pool and returns only after all have
    /// finished. When count is 0, nothing is queued and no event is created.
    /// </summary>
    public static void iteri_parallel_generic<c,a>( FSharpFunc<c,FSharpFunc<int,a>> getValue , 
                                                    FSharpFunc<c,int> getCount , 
                                                    FSharpFunc<int,FSharpFunc<a,Unit>> func , 
                                                    c items )
    {
      int count = getCount.Invoke(items);
      if ( count != 0 )
      {
        var cntr = Operators.Ref(count); 
        var notify = new System.Threading.AutoResetEvent(false);
        try {
          for ( int i = 0; i <= count-1; i = i + 1 )
          {
            // getValue runs on the calling thread; only func runs on the workers.
            var item = FSharpFunc<c,int>.InvokeFast( getValue , items , i );
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(new IteriGenericWork<a>(func, cntr, notify, i, item).Invoke));
          }
          notify.WaitOne();
          /* Make sure memory changes done by other threads are visible on this thread. */
          System.Threading.Thread.MemoryBarrier(); 
        } finally {
          notify.Dispose();
        }
      }
    }

    /// <summary>
    /// multi-threaded iteri function
    /// </summary>
    public static void iteri_parallel<a>( FSharpFunc<int,FSharpFunc<a,Unit>> func , a[] data )
    {
      // Works like iteri_parallel_generic over a plain array; a null array throws from GetLength.
      int count = data.GetLength(0);
      if ( count != 0 )
      {
        FSharpRef<int> cntr = new FSharpRef<int>(count); 
        System.Threading.AutoResetEvent notify = new System.Threading.AutoResetEvent(false);
        try {
          for ( int i = 0; i <= count-1; ++i ){

            var item = data[i];
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(new IteriParallelWork<a>(func, cntr, notify, i, item).Invoke));
          }
          notify.WaitOne();
          /* Make sure memory changes done by other threads are visible on this thread. */
          System.Threading.Thread.MemoryBarrier(); 
        } finally {
          notify.Dispose();
        }
      } 
    }

    /// <summary>
    /// multi-threaded iteri_range function
    /// </summary>
    public static void iteri_parallel_range<a>( List<a> store , FSharpFunc<int,FSharpFunc<a,Unit>> func , Range data )
    {  
      // Covers the slice store[data.first .. data.first+count-1]; the index passed to func is
      // relative to the range.
      int count = data._count;
      if ( count != 0 )
      {
        var cntr = new FSharpRef<int>(count); 
        var notify = new System.Threading.AutoResetEvent(false);
          
        try {
          for ( int i = 0; i <= count-1; ++i )
          {
            var item = store[data.first + i];
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(new IteriRangeWork<a>(func, cntr, notify, i, item).Invoke));
          }
          notify.WaitOne();
          /* Make sure memory changes done by other threads are visible on this thread. */
          System.Threading.Thread.MemoryBarrier(); 
        } finally {
          notify.Dispose();
        }
      } 
    }

    /// <summary>
    /// generic filter function
    /// </summary>
    public static b filter_generic<a,b,c,T3>( FSharpFunc<int,a>                          newRange ,
                                              FSharpFunc<a,
                                              FSharpFunc<int,FSharpFunc<int,b>>>         subRange,
                                              FSharpFunc<a,
                                              FSharpFunc<int,
                                              FSharpFunc<c,Unit>>>                       setValue ,
                                              FSharpFunc<T3,FSharpFunc<int,c>>           getValue ,
                                              FSharpFunc<T3,int>                         getCount ,
                                              FSharpFunc<c,bool>                         f , 
                                              T3 arr )
    {
      // Reserves a container the size of the input, copies the items passing f to positions
      // 0..j-1, then returns subRange(res,0,j). Example: count 5 with three matches fills slots
      // 0..2, and the result covers those 3 items; slots 3..4 stay allocated but outside it.
      var count = getCount.Invoke(arr);
      var res   = newRange.Invoke( count );
      var j = 0;
      for ( int i = 0 ; i <= count-1 ; ++i )
      {
        var datum = FSharpFunc<T3,int>.InvokeFast( getValue , arr , i );
        if ( f.Invoke( datum ) )
        {
          FSharpFunc<a,int>.InvokeFast( setValue , res , j , datum );
          j = j+1;
        }
      }

      return FSharpFunc<a,int>.InvokeFast( subRange , res , 0 , j );
    }

    /// <summary>
    /// (internal) get a subarray
    /// </summary>
    internal static a[] subarray <a>(a[] arr, int first, int num) 
    {
      // Performs the same copy as subArray; filter uses it to trim its oversized buffer.
      int last = first + num - 1;
      int n = last - first + 1;
      a[] res = new a[n];
      int end1 = n - 1;
      for ( int i = 0 ; i <= end1 ; ++i ) 
      {
        res[i] = arr[first + i];
      }
      return res;
    }

    /// <summary>
    /// filter function
    /// </summary>
    public static a[] filter<a>( FSharpFunc<a, bool> func, a[] data )
    {
      // Example: data [1,2,3,4] with an even test fills results as [2,4,_,_], so j is 2 and
      // subarray returns [2,4].
      int count = data.GetLength(0);
      a[] results = new a[count];

      int j = 0;
   
      int end1 = count - 1;
      for ( int i = 0; i <= end1; ++i )
      {
        a datum = data[i];
        if ( func.Invoke(datum) )
        {
          results[j] = datum;
          j = j+1;
        }
      }
      return subarray<a>(results, 0, j);
    }

    /// <summary>
    /// (internal) bounds (start, stop) of the part-th quarter of an array, stop excluded
    /// </summary>
    internal static Tuple<int,int> subrange<T>( T[] data , int part )
    {
      // Integer division splits the length with no gaps or overlaps: a length of 10 gives (0,2),
      // (2,5), (5,7) and (7,10). Lengths under 4 leave some quarters empty.
      return new Tuple<int,int>( data.Length * part / 4 , data.Length * (part + 1) / 4 );
    }

    /// <summary>
    /// (internal) work item of a parallel loop: counts itself done and signals the caller when it
    /// is the last one
    /// </summary>
    internal abstract class ParallelWork
    {
      /// <summary>
      /// The counter and the event are shared by every work item of one call, and the counter
      /// object also serves as the lock.
      /// </summary>
      readonly FSharpRef<int> cntr;
      readonly System.Threading.AutoResetEvent notify;
      protected ParallelWork( FSharpRef<int> cntr , System.Threading.AutoResetEvent notify )
      {
        this.cntr = cntr;
        this.notify = notify;
      }
      protected abstract void Run();
      /// <summary>
      /// The signature matches WaitCallback. Run comes first, so the caller is woken only after the
      /// last item's work is done.
      /// </summary>
      public void Invoke( object unused )
      {
        Run();
        int left;
        lock ( cntr ) { cntr.contents = cntr.contents - 1; left = cntr.contents; }
        if ( 0 == left )
          notify.Set();
      }
    }

    /// <summary>
    /// Each instance handles one quarter, from start up to but not including stop.
    /// </summary>
    internal class MapiParallelWork<T0,T1> : ParallelWork
    {
      readonly FSharpFunc<int,FSharpFunc<T0,T1>> func; readonly T0[] data; readonly T1[] results; readonly int stop, start;
      internal MapiParallelWork( FSharpFunc<int,FSharpFunc<T0,T1>> func , T0[] data , T1[] results , FSharpRef<int> cntr , System.Threading.AutoResetEvent notify , int stop , int start )
        : base( cntr , notify )
      {
        this.func = func; this.data = data; this.results = results; this.stop = stop; this.start = start;
      }
      protected override void Run()
      {
        for ( int i = start ; i < stop ; ++i )
          results[i] = FSharpFunc<int,T0>.InvokeFast( func , i , data[i] );
      }
    }

    /// <summary>
    /// One instance handles one element; i and item are fixed at construction time on the calling
    /// thread.
    /// </summary>
    internal class IteriGenericWork<a> : ParallelWork
    {
      readonly FSharpFunc<int,FSharpFunc<a,Unit>> func; readonly int i; readonly a item;
      internal IteriGenericWork( FSharpFunc<int,FSharpFunc<a,Unit>> func , FSharpRef<int> cntr , System.Threading.AutoResetEvent notify , int i , a item )
        : base( cntr , notify )
      {
        this.func = func; this.i = i; this.item = item;
      }
      protected override void Run()
      {
        FSharpFunc<int,a>.InvokeFast( func , i , item );
      }
    }

    /// <summary>
    /// Adds no behavior to IteriGenericWork; it only gives iteri_parallel its own work type.
    /// </summary>
    internal class IteriParallelWork<a> : IteriGenericWork<a>
    {
      internal IteriParallelWork( FSharpFunc<int,FSharpFunc<a,Unit>> func , FSharpRef<int> cntr , System.Threading.AutoResetEvent notify , int i , a item )
        : base( func , cntr , notify , i , item ) { }
    }

    internal class IteriRangeWork<a> : IteriGenericWork<a>
    {
      internal IteriRangeWork( FSharpFunc<int,FSharpFunc<a,Unit>> func , FSharpRef<int> cntr , System.Threading.AutoResetEvent notify , int i , a item )
        : base( func , cntr , notify , i , item ) { }
    }

    /// <summary>
    /// (internal) take a subrange of a Range
    /// </summary>
    internal static Range subrange( Range rng , int first , int count )
    {
      // Does the same arithmetic as subRange, reading the field directly.
      if(count == 0 )
        return emptyRange;
      
      else
        return new Range(rng._first + first, count);
    }

    /// <summary>
    /// apply filter function to store data in new, modifiable store
    /// </summary>
    public static Range filter_range<a>( List<a> store , 
                                         FSharpFunc<a,bool> func  , 
                                         Range data )
    {
      // Appends count slots to the store as scratch space, so store must be the list that data
      // indexes into. Example: data Range(0,4) over [1,2,3,4] keeping evens grows the store to 8,
      // puts 2 and 4 in slots 4 and 5, and returns Range(4,2); slots 6 and 7 keep default values.
      // Empty data gives emptyRange.
      int count = data._count;

      var results = newRange( store , count );
      var j = 0;
   
      for ( int i = 0; i <= count-1; ++i )
      {
        var datum = store[data.first + i];
        if ( func.Invoke(datum) )
        {
          results.SetValue<a>(store, j, datum);
          j = j+1;
        }
      }
      return subrange(results, 0, j);
    }

    /// <summary>
    /// (internal) mergeUniq helper
    /// </summary>
    internal static void mergeUniq_loop<A>( A[] arr1 , A[] arr0 , List<A> res , int i , int j )
    {
      // Note the parameter order: arr1 comes before arr0. Both arrays are taken as sorted under F#
      // generic comparison, and at each step the smaller head goes to res.
      while( i < arr0.Length && j < arr1.Length )
      {
        var x_0 = arr0[i];
        var x_1 = arr1[j];
        if( LanguagePrimitives.HashCompare.GenericLessThanIntrinsic( x_0 , x_1 ) ){
          res.Add(x_0);
          i = i+1;
        }

        else if(LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic(x_0, x_1)){
          res.Add(x_1);
          j = j+1;
        }

        else
        {
          // Equal heads are both kept, arr0's first, so duplicates across the two arrays remain:
          // arr0 [1,3] and arr1 [3,4] give 1, 3, 3, 4.
          res.Add(x_0);
          res.Add(x_1);
          i = i+1;
          j = j+1;
        }
      }

      // Once the loop ends, at most one array still has items, so only one tail is appended.
      if ( i < arr0.Length )
      {
        for( int n = i ; n < arr0.Length ; ++n )
        {
          res.Add( arr0[n] );
        }
      }

      else if ( j < arr1.Length )
      {
        for( int n = j ; n < arr1.Length ; ++n )
        {
          res.Add( arr1[n] );
        }
      }
    }

    /// <summary> 
    /// convert a sorted list to a unique sorted list
    /// </summary> 
    public static A[] sortedArrayUniq<A>( A[] arr )
    {
      // Folds left to right and keeps an item only when it differs from the last item kept, so
      // only adjacent duplicates collapse: [1,1,2,2,3] becomes [1,2,3], while [1,2,1] is
      // unchanged. Each kept item is appended by copying the whole result array.
      return ArrayModule.Fold<A,A[]>
        (FuncConvert.FromFunc<A[],A,A[]>((res,item) =>
        {
          int n = res.Length;

          if ( n == 0 || !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic( res[n-1] , item ) )
            return ArrayModule.Append( res , new A[1]{item} );

          else return res;
        }),new A[0], arr);
    }
  }
}
