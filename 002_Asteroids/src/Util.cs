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
