/*
 * Holds a powerup's fixed physical setup: a mass of 100 with its inverse, and an initial State
 * whose position, speed, impulses and force all come out as zero.
 */
using M2 = Microsoft.FSharp.Core.Operators;
using FSVec = Microsoft.FSharp.Core.FSharpOption<Microsoft.Xna.Framework.Vector3>;
using HeavyObject = Asteroids.HeavyObject;

namespace Asteroids.Startup
{
	internal static class Powerup
	{
		internal static  readonly float mass_inv= 1f/100f;
		internal static  readonly HeavyObject.Properties props= new HeavyObject.Properties(100f,1f/100f);
		/// <summary>
		/// Static initializers run in textual order, so the four default fields below are still
		/// null here, giving Vector3.Zero; Some values there would not reach state unless moved
		/// above it. Its Properties come from Asteroids.Powerup.powerup_props.
		/// </summary>
		internal static  readonly HeavyObject.State state= new HeavyObject.State(global::Asteroids.Powerup.powerup_props,M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(defaultPos,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(defaultSpeed,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(defaultImpulses,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(defaultForce,Microsoft.Xna.Framework.Vector3.Zero));
		internal static  readonly FSVec defaultPos= null;
		internal static  readonly FSVec defaultSpeed= null;
		internal static  readonly FSVec defaultImpulses= null;
		internal static  readonly FSVec defaultForce= null;
	}
}
