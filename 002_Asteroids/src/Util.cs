using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.FSharp.Core;

namespace Asteroids {
  public static partial class Util {

    static readonly System.Random _rnd = new System.Random();

    /// <summary> singleton random instance </summary> 
    public static System.Random rnd { get { return _rnd; } }

    /// <summary>
    /// Record comparison over float fields in order: the first difference decides.
    /// </summary>
    internal static int compareFloats( System.Collections.IComparer comp, float[] x, float[] y )
    {
      for ( int i = 0; i < x.Length; i++ )
      {
        int c = comp.Compare( x[i], y[i] );
        if ( c != 0 ) return c;
      }
      return 0;
    }

    /// <summary>
    /// Record equality over float fields; with er (F#'s ER equality) two NaNs count as equal.
    /// </summary>
    internal static bool equalFloats( bool er, float[] x, float[] y )
    {
      for ( int i = 0; i < x.Length; i++ )
        if ( !( x[i] == y[i] || ( er && float.IsNaN( x[i] ) && float.IsNaN( y[i] ) ) ) ) return false;
      return true;
    }

    /// <summary>
    /// Two spheres touch or overlap now. (The speeds are not needed for that.)
    /// </summary>
    public static bool checkCollision_Spheres( Vector3 pos1, float radius1, Vector3 speed1, Vector3 pos2, float radius2, Vector3 speed2 )
    {
      return Vector3.DistanceSquared( pos1, pos2 ) <= ( radius1 + radius2 ) * ( radius1 + radius2 );
    }

    /// <summary>
    /// Merges two sorted arrays into one sorted array.
    /// </summary>
    public static T[] mergeSorted<T>( T[] a, T[] b )
    {
      T[] result = new T[a.Length + b.Length];
      System.Array.Copy( a, result, a.Length );
      System.Array.Copy( b, 0, result, a.Length, b.Length );
      System.Array.Sort( result );
      return result;
    }

    /// <summary>
    /// Runs the jobs on the thread pool and returns when all have finished.
    /// </summary>
    public static void run_parallel( FSharpFunc<Unit, Unit>[] jobs )
    {
      System.Threading.Tasks.Parallel.ForEach( jobs, job => job.Invoke( null ) );
    }

    /// <summary>
    /// random vector, each component in [-1, 1]
    /// </summary>
    public static Vector3 rndVec()
    {
      return new Vector3( (float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() * 2f - 1f, (float)rnd.NextDouble() * 2f - 1f );
    }

    /// <summary>
    /// random orientation
    /// </summary>
    public static Quaternion rndRot()
    {
      Vector3 axis = rndVec();
      axis.Normalize();
      return Quaternion.CreateFromAxisAngle( axis, MathHelper.TwoPi * (float)rnd.NextDouble() );
    }

    /// <summary> 
    /// random rotation vector & speed
    /// </summary> 
    public static Vector3 rndRotSpeed( float max_speed )
    {
      // rndVec is normalised so the direction is uniform in angle and only the random factor sets
      // the speed, from 0 up to max_speed.
      Vector3 v = rndVec();
      v.Normalize();
      return Vector3.Multiply( v , max_speed * (float)rnd.NextDouble() );
    }
  }
}
