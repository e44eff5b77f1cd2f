using M = Microsoft.FSharp.Core.ExtraTopLevelOperators;

using M2 = Microsoft.FSharp.Core.Operators;
using FSIntOpt = Microsoft.FSharp.Core.FSharpOption<int>;
using FSStringOpt = Microsoft.FSharp.Core.FSharpOption<string>;
using FSBoolOpt = Microsoft.FSharp.Core.FSharpOption<bool>;
using FSVec = Microsoft.FSharp.Core.FSharpOption<Microsoft.Xna.Framework.Vector3>;
using FSFloatOpt = Microsoft.FSharp.Core.FSharpOption<float>;
using Num = Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions;
using HeavyObject = Asteroids.HeavyObject;

namespace Asteroids.Startup
{
	internal static class Powerup
	{
		/// <summary>
		/// Inverse of the 100-unit mass used by props; keep both in step if the mass changes.
		/// </summary>
		internal static  readonly float mass_inv= 1f/100f;
		/// <summary>
		/// Mass 100 with inverse 0.01. The inverse is passed in, not computed, so a changed mass
		/// needs a matching second argument.
		/// </summary>
		internal static  readonly HeavyObject.Properties props= new HeavyObject.Properties(100f,1f/100f);
		/// <summary>
		/// Each vector falls back to Vector3.Zero when its option is None, so a None option gives a
		/// body at rest at the origin with no pending impulse or force.
		/// </summary>
		internal static  readonly HeavyObject.State state= new HeavyObject.State(global::Asteroids.Powerup.powerup_props,M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(global::Asteroids.Powerup.adk,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(global::Asteroids.Powerup.adl,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(global::Asteroids.Powerup.adm,Microsoft.Xna.Framework.Vector3.Zero),M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(global::Asteroids.Powerup.adn,Microsoft.Xna.Framework.Vector3.Zero));
		/// <summary>
		/// A null FSharpOption is None, so passing these to State.Default yields Vector3.Zero for
		/// that field.
		/// </summary>
		internal static  readonly FSVec defaultPos= null;
		internal static  readonly FSVec defaultSpeed= null;
		internal static  readonly FSVec defaultImpulses= null;
		internal static  readonly FSVec defaultForce= null;
		internal static  readonly global::Asteroids.Powerup.Setup setup1;
		internal static  readonly global::Asteroids.Powerup.Setup setup2;
		internal static  readonly global::Asteroids.Powerup.Setup setup3;
		internal static  readonly global::Asteroids.Powerup.Setup setup4;
		internal static  readonly global::Asteroids.Powerup.Setup setup5;
		internal static  readonly global::Asteroids.Powerup.Setup setup6;
		internal static  int init=0;
		/// <summary>
		/// Runs once before first use of any member. The six setups share the Setup shape with
		/// their own four float values and a distinct la..lf instance each.
		/// </summary>
		static Powerup(){
		Powerup.setup1=new global::Asteroids.Powerup.Setup(80f,90f,new global::Asteroids.Powerup.la(),10f);
		Powerup.setup2=new global::Asteroids.Powerup.Setup(70f,100f,new global::Asteroids.Powerup.lb(),40f);
		Powerup.setup3=new global::Asteroids.Powerup.Setup(60f,100f,new global::Asteroids.Powerup.lc(),80f);
		Powerup.setup4=new global::Asteroids.Powerup.Setup(60f,120f,new global::Asteroids.Powerup.ld(),100f);
		Powerup.setup5=new global::Asteroids.Powerup.Setup(50f,300f,new global::Asteroids.Powerup.le(),40f);
		Powerup.setup6=new global::Asteroids.Powerup.Setup(50f,100f,new global::Asteroids.Powerup.lf(),40f);
		}
	}
}
