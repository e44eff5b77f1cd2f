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
