using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.Xna.Framework;

namespace e.l {
    /// <summary>
    /// Holds two curried functions that each take a milestone heap, asteroid arrays, an index, two
    /// vectors and two floats, and return unit.
    /// </summary>
    internal static class Asteroid {
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpFunc<Talvafen.Heap.nk<Asteroids.Asteroid.CollisionMilestone>, 
            FSharpFunc<Asteroids.Asteroid.AsteroidArrays, 
                FSharpFunc<int, 
                    FSharpFunc<Vector3, 
                        FSharpFunc<Vector3, 
                            FSharpFunc<float, 
                                FSharpFunc<float, Unit>>>>>>> ww;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpFunc<Talvafen.Heap.nk<Asteroids.Asteroid.CollisionMilestone>, 
            FSharpFunc<Asteroids.Asteroid.AsteroidArrays, 
                FSharpFunc<int, 
                    FSharpFunc<Vector3, 
                        FSharpFunc<Vector3, 
                            FSharpFunc<float, 
                                FSharpFunc<float, Unit>>>>>>> wy;
              [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int wz;
          /// <summary>
          /// Both fields are set once here, before any member of this class is first used, so
          /// readers never see them null.
          /// </summary>
          static Asteroid() {
                ww = new Asteroids.Asteroid.kf();
                wy = new Asteroids.Asteroid.ki();
          }
    }
}
