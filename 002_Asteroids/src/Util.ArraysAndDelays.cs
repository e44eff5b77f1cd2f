/*
 * Collects small helpers: a timer-activity test, DelayedOperation and its builders, Nullable and
 * Option conversion, multi-array map and fold variants, and a moving-sphere collision test. The
 * map and fold helpers walk arr0 and arr1 through the F# ArrayModule pair functions, which check
 * that those two lengths match, and read a third array by the same index. A Pair carries the
 * position through the indexed folds. DelayedOperation is driven from outside: Update counts its
 * delay down, and CheckAndDo acts on what is left.
 */
using System;
using System               .IO;
using System               .Collections.Generic;
using System               .Linq;
using Microsoft            .Xna            .Framework;
using Microsoft            .Xna            .Framework.Audio;
using Microsoft            .Xna            .Framework.GamerServices;
using Microsoft            .Xna            .Framework.Graphics;
using Microsoft            .Xna            .Framework.Input;
using Microsoft            .Xna            .Framework.Media;
using Microsoft.FSharp     .Core;
using static Microsoft.FSharp     .Collections    .ArrayModule;

namespace Asteroids {

  public static partial class Util {

    public static bool isActiveTimer( Timer timer )
    {
      // Zero counts as inactive, so a timer that lands exactly on 0 is already over.
      return timer.item > 0f;
    }

    /// <summary>
    /// create a new delayed function execution
    /// </summary>
    public static DelayedOperation newDelayedDelegate( float delay, Action dlg ){
      // The waiting callback does nothing, so only the final dlg call has an effect.
      return new DelayedOperation( delay, 
          FuncConvert.FromAction<float>( _ => {;} ) ,
          FuncConvert.FromAction( ()=>dlg() ));
    }

    /// <summary>
    /// create a new delayed function execution
    /// </summary>
    public static DelayedOperation newWaitingDelegate( float delay, Action<float> waiting , Action completed ){
      return new DelayedOperation( delay, 
          FuncConvert.FromAction<float>( t=>waiting( t ) ) ,
          FuncConvert.FromAction( ()=>completed() ));
    }

    /// <summary>
    /// functions to convert  c#'s nullable types to f#'s Option types:
    /// </summary>
    public static FSharpOption<a> toFSharpOption<a>( Nullable<a> x ) where a : struct
    {
      // F# represents None as null.
      return x.HasValue ? FSharpOption<a>.Some( x.Value ) : null;
    }

    /// functions to convert f#'s Option types to c#'s nullable types:
    public static Nullable<A> toNullable<A>( FSharpOption<A> x ) where A : struct{
      return x == null ? new Nullable<A>() : new Nullable<A>( x.Value );
    }


    /// <summary>
    /// multiple array map functions:
    /// </summary>
    public static T3[] arrayMap3<T0,T1,T2,T3>( FSharpFunc<T0,FSharpFunc<T1,FSharpFunc<T2,T3>>> func , T0 []arr0 , T1 []arr1 , T2 []arr2 )
    {
      // MapIndexed2 throws when arr0 and arr1 differ in length. arr2 is read by index, so a
      // shorter arr2 throws IndexOutOfRangeException and any extra items in it are ignored.
      return MapIndexed2( FuncConvert.FromFunc<int,T0,T1,T3>( (i,x,y) => FSharpFunc<T0,T1>.InvokeFast<T2,T3>( func , x , y , arr2[i] ) ) , arr0 , arr1 );
    }

    public static T3[] arrayMapi3<T0,T1,T2,T3>( FSharpFunc<int,FSharpFunc<T0,FSharpFunc<T1,FSharpFunc<T2,T3>>>> func , T0 []arr0 , T1 []arr1 , T2 []arr2 )
    {
      return MapIndexed2( FuncConvert.FromFunc<int,T0,T1,T3>( (i,x,y) => FSharpFunc<int,T0>.InvokeFast<T1,T2,T3>( func , i , x , y , arr2[i] ) ) , arr0, arr1);
    }

    public static A arrayFoldi<A,T>( FSharpFunc<int,FSharpFunc<A,FSharpFunc<T,A>>> func , A acc , T[] arr )
    {
      // fst carries the accumulator and snd the next index. Example: over [a,b], func is called
      // with (0, acc, a) and then (1, acc', b).
      var origAcc = new Pair<A,int>( acc , 0 );
      var tmp = Fold<T,Pair<A,int>>( FuncConvert.FromFunc<Pair<A,int>,T,Pair<A,int>>( ( state , x ) => {
            var acc2 = FSharpFunc<int,A>.InvokeFast<T,A>( func , state.snd , state.fst , x ); 
            var idx = state.snd + 1;
            return new Pair<A,int>( acc2 , idx );
          } ) , origAcc , arr );
      return tmp.fst;
    }

    public static A arrayFoldi2<A,T0,T1>( FSharpFunc<int,FSharpFunc<A,FSharpFunc<T0,FSharpFunc<T1,A>>>> func , A acc , T0[] arr0 , T1[] arr1 )
    {
      var origAcc = new Pair<A,int>( acc , 0 );
      var tmp = Fold2<T0,T1,Pair<A,int>>( 
          FuncConvert.FromFunc<Pair<A,int>,T0,T1,Pair<A,int>>( (state,x,y) => {
            var acc2 = FSharpFunc<int,A>.InvokeFast<T0,T1,A>( func , state.snd , state.fst , x , y );
            var idx = state.snd + 1;
            return new Pair<A,int>( acc2 , idx );
          }) , origAcc , arr0 , arr1 );
      return tmp.fst;
    }

    public static A arrayFold3<A,T0,T1,T2>( FSharpFunc<A,FSharpFunc<T0,FSharpFunc<T1,FSharpFunc<T2,A>>>> func , A acc , T0[] arr0 , T1[] arr1 , T2[] arr2 )
    {
      var acc2 = new FSharpRef<A>( acc );
      // IterateIndexed2 returns nothing, so a ref cell holds the running accumulator between
      // calls.
      IterateIndexed2<T0,T1>( FuncConvert.FromAction<int,T0,T1>( ( i , x , y ) => acc2.contents = FSharpFunc<A,T0>.InvokeFast<T1,T2,A>( func , acc2.contents , x , y , arr2[ i ] ) ) , arr0 , arr1 );
      return acc2.contents;
    }

    public static A arrayFoldi3<A,T0,T1,T2>( FSharpFunc<int,FSharpFunc<A,FSharpFunc<T0,FSharpFunc<T1,FSharpFunc<T2,A>>>>> func , A acc , T0[] arr0 , T1[] arr1 , T2[] arr2 )
    {
      // Reuses arrayFoldi2 over arr0 and arr1, reading arr2[i] at the index that arrayFoldi2
      // passes in.
      return arrayFoldi2<A,T0,T1>( FuncConvert.FromFunc<int,A,T0,T1,A>( ( i , state , x , y ) => FSharpFunc<int,A>.InvokeFast<T0,T1,T2,A>( func , i , state , x , y , arr2[ i ] ) ) , acc , arr0 , arr1 );
    }

    public static Pair<T0,T1>[] arrayZip<T0,T1>( T0[] arr0 , T1[] arr1 )
    {
      return Map2<T0,T1,Pair<T0,T1>>( FuncConvert.FromFunc<T0,T1,Pair<T0,T1>>( (x,y) => new Pair<T0,T1>( x , y ) ) , arr0 , arr1 );
    }

    public static T1[] arrayFilterP<T0,T1>( FSharpFunc<T0,bool> pred , T0[] arr0 , T1[] arr1 )
    {
      // Keeps each arr1 item whose matching arr0 item passes pred. Example: a pred of x > 0 over
      // arr0 [1,-1,2] and arr1 [a,b,c] gives [a,c]. Map2 inside arrayZip throws when the lengths
      // differ.
      var tmp = Filter<Pair<T0,T1>>(FuncConvert.FromFunc<Pair<T0,T1>,bool>( p => pred.Invoke( p.fst ) ) , arrayZip<T0,T1>( arr0 , arr1 ) );
      if(tmp == null){ throw new ArgumentNullException( "array" ); }
      var l = tmp.Length;
      var arr = new T1[l];
      for ( int i = 0; i <= l-1; i = i + 1 )
      {
        arr[i] = tmp[i].snd;
      }
      return arr;
    }

    public static FSharpOption<Vector3> checkFastCollision( float dt , Vector3 pos1,Vector3 speed1,float radius1,Vector3 pos2,Vector3 speed2,float radius2 )
    {
      // Growing sphere 1 by radius2 lets object 2 be treated as a point. With the relative
      // velocity v, the test becomes a ray from pos2 against a sphere that stays still.
      var sphere1 = new BoundingSphere(pos1,radius1 + radius2);
      var v = speed2-speed1;
      var length = v.Length();
      // A relative speed of 0.001 or less returns null without any test, even when the spheres
      // already overlap.
      if ( length > 0.001f )
      {
        var direction = v / length;
        var ray = new Ray(pos2,direction);
        var tmp = ray.Intersects( sphere1);
        var hit = Util.toFSharpOption(tmp);
        // dt * length is how far object 2 moves relative to object 1 in one step, so only hits
        // within that distance count. Example: length 10 and dt 0.1 accept hits closer than 1
        // unit.
        if(hit != null && hit.Value < dt * length)
        {
          var t = hit.Value;
          // The ray meets the grown sphere on its surface, which is where the two first touch.
          return FSharpOption<Vector3>.Some( pos2 + t * direction );
        }
        return null;
      }
      return null;
    }

    /// <summary>
    /// a delay with a callback while waiting and an operation to run when done
    /// </summary>
    [Serializable]
    public class DelayedOperation {
      /// <summary>
      /// while_waiting receives the remaining time on each waiting check, operation runs once, and
      /// enabled turns false once operation has started.
      /// </summary>
      internal FSharpFunc<float,Unit> while_waiting;
      internal FSharpFunc<Unit,Unit> operation;
      internal float remaining;
      internal bool enabled;

      public DelayedOperation( float delay , FSharpFunc<float,Unit> while_waiting , FSharpFunc<Unit,Unit> operation )
      {
        this.while_waiting = while_waiting;
        this.operation = operation;
        remaining = delay;
        enabled = true;
      }

      /// <summary>
      /// Runs the operation once the delay is over, a single time; until then reports the time
      /// still to wait.
      /// </summary>
      public void CheckAndDo()
      {
        if ( !enabled )
          return;
        if ( remaining > 0f )
        {
          while_waiting.Invoke( remaining );
          return;
        }
        // enabled is cleared before operation runs, so a CheckAndDo call reached from inside
        // operation returns at once.
        enabled = false;
        operation.Invoke( null );
      }

      /// <summary>
      /// count the remaining delay down by dt, not below zero
      /// </summary>
      public void Update( float dt )
      {
        // Example: a delay of 1 updated by 0.6 leaves 0.4, which CheckAndDo passes to
        // while_waiting. A second Update(0.6) clamps to 0 rather than -0.2, so the next CheckAndDo
        // runs the operation.
        float left = remaining - dt;
        remaining = left >= 0f ? left : 0f;
      }
    }
  }
}
