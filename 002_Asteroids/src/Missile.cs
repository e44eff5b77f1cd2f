/*
 * Defines missile tuning data and a per-frame autopilot. Properties holds the fixed tuning of a
 * missile type, State holds one missile's changing ship state, fuel and detonation flag, and
 * Control is a two-case command that either wraps a ship steering command or orders detonation.
 * newState seeds a State from a Properties, and autoPilot turns the current State, the vector V,
 * nearby asteroid spheres and the target's ship state into a list of Controls. Properties, State
 * and Control give value equality and hashing through F# structural comparers, and Properties and
 * Control also give an ordering; Properties splits its comparison and equality between its own
 * methods and the static helpers compareRest, compareRestWith and equalsRest. Two presets,
 * pebble_class and toothless_class, are built once from Defaults.Missile values during static
 * initialisation, and countDownHalvesEvery is a standalone halving timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.Xna.Framework;

namespace Asteroids {
    public static partial class Missile {
	
	//Approximate to (multiply by) 0.5 every 'period' milliseconds after the specified 'inital' moment
	//NOTE: 't' and 'init' are expected to be in milliseconds
	//http://www.matrixlab-examples.com/exponential-decay.html
	public static float countDownHalvesEvery(float period, float initial, float t) {
	  // Counts how many whole or partial periods have passed since initial, rounding up. For
	  // example, period 1000, initial 0 and t 2500 give 2.5, which rounds up to 3, so the result
	  // is 1000 / 8 = 125. The result is the period scaled down, not a factor of 0.5.
	  int n = (int)Math.Ceiling((t - initial) / period);
          if (n < 1) {
            // At or before initial, n is 0 or less and the full period is returned. Any t just
            // past initial already gives n = 1 and a halved period.
            return period;
          } else if (n >= 31) {
              //underflow
              return period / -(float)Int32.MinValue;
          } else {
              // For n from 1 to 30 the divisor is 2^n. The cap at 31 above keeps 1 << n from
              // reaching the sign bit. From 31 on, the divisor stays at 2^31, written as the
              // negated Int32.MinValue in float.
              return period / (1 << n);
          }
        }
	
	/// <summary>
	/// Immutable tuning for a missile type: every property has a private setter and is set only by
	/// the constructor. Equality, hashing and ordering all look at every field, so two separately
	/// built instances with the same values compare equal.
	/// </summary>
	[Serializable]
	public sealed class Properties : IEquatable<Properties>, IStructuralEquatable, IComparable<Properties>, IComparable, IStructuralComparable {
	      //Stuff that never changes
              //The ship whose form we have taken
              public Ship.Properties ship { get; private set; } //: Ship.properties
              /// <summary>
              /// Starting fuel, copied into State.fuel by newState. autoPilot detonates once the
              /// state's fuel is at or below zero.
              /// </summary>
              public float fuel { get; private set; } //: float
              //The damage and radius of blast when the missile explodes at the end of its countdown
              public float explosion_damage { get; private set; } //: float
              /// <summary>
              /// autoPilot compares the squared distance to the target with the square of this
              /// radius to decide whether to detonate.
              /// </summary>
              public float explosion_radius { get; private set; } //: float
              //parameters for goal steering
              public Asteroids.Ai.Steering.GoalSteeringParameters goal_params { get; private set; } //: steering_functions.goal_steering_parameters <
              //How long to coast before targetting the target (after a dodge)
              public float pre_aim_delay { get; private set; } //: float
              //Parameters for asteroid avoidance
              public Asteroids.Ai.Steering.AvoidanceParameters avoid_params { get; private set; } //: steering_functions.avoidance_parameters <

              public Properties(
                  Ship.Properties ship,//: Ship.properties
                  float fuel, //: float
                  float explosion_damage, //: float
                  float explosion_radius, //: float
                  Asteroids.Ai.Steering.GoalSteeringParameters goal_params, //: steering_functions.goal_steering_parameters <
                  float pre_aim_delay, //: float
                  Asteroids.Ai.Steering.AvoidanceParameters avoid_params//: steering_functions.avoidance_parameters <
                  ) {
                  this.ship = ship;
                  this.fuel = fuel;
                  this.explosion_damage = explosion_damage;
                  this.explosion_radius = explosion_radius;
                  this.goal_params = goal_params;
                  this.pre_aim_delay = pre_aim_delay;
                  this.avoid_params = avoid_params;
            }

            /// <summary>
            /// Orders by ship first. A negative ship result returns here, while zero or positive
            /// goes to compareRest. That helper returns a positive result unchanged and only on a
            /// tie compares fuel, explosion damage, explosion radius, pre-aim delay, goal
            /// parameters and avoidance parameters, in that order.
            /// </summary>
            public int CompareTo(Properties other) {
                    if (this == null && other == null) return 0;
                    if (this == null) return -1;
                    if (other == null) return 1;
                    
                    int i;
 
	            i = ship.CompareTo(other.ship, LanguagePrimitives.GenericComparer);if (i < 0) return i;

                    return Missile.compareRest(this, other, i);
                }

                public int CompareTo(object obj) {
                    // The cast throws InvalidCastException when obj is not a Properties. A null
                    // obj casts to null and makes this instance compare greater.
                    return this.CompareTo((Properties)(obj));
                }

                public int CompareTo(object obj, System.Collections.IComparer comp) {
                    Properties other = (Properties)(obj);
                    if (this == null && other == null) return 0;
                    if (this == null) return -1;
                    if (other == null) return 1;

                    int i;

                    // Same ordering as the typed CompareTo, but the supplied comparer is passed to
                    // the ship and to compareRestWith instead of the F# generic comparer.
                    i = ship.CompareTo(other.ship, comp);if (i < 0) return i;

                    return Missile.compareRestWith(comp, this, other, i);
                }

                public int GetHashCode(System.Collections.IEqualityComparer comp) {
                    if (this == null) return 0;
                    int num = 0;
                    // Each field is folded in, last declared first, by adding its hash to a
                    // shifted mix of the running value plus a fixed constant. Fields that are
                    // equal under Equals therefore give the same result.
                    num = -1640531527 + ((avoid_params.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp,pre_aim_delay) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((goal_params.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp,explosion_radius) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp,explosion_damage) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp,fuel) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((ship.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    return num;
                }

                public sealed override int GetHashCode() {
                    // Uses the F# generic equality comparer so the plain hash agrees with the
                    // structural one.
                    return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
                    if (this == null) return obj == null;
                    Properties other = obj as Properties;
                    if (other == null) return false;
	
                    if (!(ship.Equals(other.ship,comp))) return false;
                    // Float fields here use !=, so a NaN field makes two instances unequal under
                    // this overload. The typed Equals below instead treats two NaN fuels as equal.
                    if (fuel != other.fuel) return false;
                    if (explosion_damage != other.explosion_damage) return false;
                    if (explosion_radius != other.explosion_radius) return false;
                    if (!(goal_params.Equals(other.goal_params,comp))) return false;
                    if (pre_aim_delay != other.pre_aim_delay) return false;
                    return avoid_params.Equals(other.avoid_params,comp);
                }

                public bool Equals(Properties other) {
                    if (this == null) return other == null;
                    if (other == null) return false;
	
                    if (!(ship.Equals(other.ship))) return false;
                    // fuel is widened to double for the NaN test, so two NaN fuels count as equal
                    // here.
                    if (!(fuel == other.fuel || (Double.IsNaN(fuel) && Double.IsNaN(other.fuel)))) return false;
                    // The remaining floats and both steering parameter sets are checked by
                    // equalsRest.
                    return Missile.equalsRest(this, other);
                }

                public sealed override bool Equals(Object obj) {
                    return this.Equals(obj as Properties);
                }
	}
	
	/// <summary>
	/// One live missile: its fixed Properties, its current ship state, remaining fuel and whether
	/// it has begun detonating. It has equality and hashing but no ordering.
	/// </summary>
	[Serializable]
	public sealed class State : IEquatable<State>, IStructuralEquatable {
                public Properties props { get; private set; }
                public Ship.State ship { get; private set; }
                public float fuel { get; private set; }       //seconds.

                //This bit is for the death sequence
                public bool is_detonating { get; private set; } //true or false

                public State(
                  Properties props,//: properties
                  Ship.State ship,//: Ship.state
                  float fuel, //: float
                  bool is_detonating//: bool
                  ) {
                    this.props = props;
                    this.ship = ship;
                    this.fuel = fuel;
                    this.is_detonating = is_detonating;
                }

                /// <summary>
                /// Folds fields in reverse declaration order with the same mixing step as
                /// Properties, so equal states give equal hashes.
                /// </summary>
                public int GetHashCode(System.Collections.IEqualityComparer comp) {
                    if (this == null) return 0;
                    int num = 0;
                    num = -1640531527 + ((is_detonating ? 1 : 0) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp,fuel) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((ship.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + ((props.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    return num;
                }

                public sealed override int GetHashCode() {
                    return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                }

                public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
                    if (this == null) return obj == null;
                    State other = obj as State;
                    if (other == null) return false;
	
                    if (!(props.Equals(other.props,comp))) return false;
                    if (!(ship.Equals(other.ship,comp))) return false;
                    if (fuel != other.fuel) return false;
                    if (is_detonating != other.is_detonating) return false;
                    return true;
                }

                public bool Equals(State other) {
                    if (this == null) return other == null;
                    if (other == null) return false;
	
                    if (!(props.Equals(other.props))) return false;
                    if (!(ship.Equals(other.ship))) return false;
                    // As in Properties.Equals, two NaN fuels count as equal in this typed overload
                    // but not in the comparer overload above.
                    if (!(fuel == other.fuel || (Double.IsNaN(fuel) && Double.IsNaN(other.fuel)))) return false;
                    if (is_detonating != other.is_detonating) return false;
                    return true;
                }

                public sealed override Boolean Equals(Object obj) {
                    return this.Equals(obj as State);
                }

        }
	
        /// <summary>
        /// Starts a missile with a fresh ship state from props.ship, the full props.fuel, and not
        /// detonating.
        /// </summary>
        public static State newState(Properties props) {
            return new State(props, Ship.newState(props.ship), props.fuel, false);
        }

        /// <summary>
        /// The array order sets the comparison priority in compareRestWith: fuel first, then
        /// damage, radius and pre-aim delay.
        /// </summary>
        static float[] restOf(Properties p) {
            return new[] { p.fuel, p.explosion_damage, p.explosion_radius, p.pre_aim_delay };
        }

        /// <summary>
        /// Ordering after ship: the float fields, then the steering parameters.
        /// </summary>
        internal static int compareRestWith(System.Collections.IComparer comp, Properties x, Properties y, int shipOrder) {
            // shipOrder is the ship comparison already done by the caller. A positive value
            // decides the order, and the callers return negative values before calling, so only a
            // tie reaches the field comparisons.
            if (shipOrder > 0) return shipOrder;
            int c = Util.compareFloats(comp, restOf(x), restOf(y));
            if (c != 0) return c;
            c = x.goal_params.CompareTo(y.goal_params, comp);
            return c != 0 ? c : x.avoid_params.CompareTo(y.avoid_params, comp);
        }

        internal static int compareRest(Properties x, Properties y, int shipOrder) {
            return compareRestWith(LanguagePrimitives.GenericComparer, x, y, shipOrder);
        }

        internal static bool equalsRest(Properties x, Properties y) {
            // Uses the steering parameters' own Equals with no comparer, matching the typed
            // Properties.Equals path.
            return Util.equalFloats(true, restOf(x), restOf(y)) && x.goal_params.Equals(y.goal_params) && x.avoid_params.Equals(y.avoid_params);
        }

        /// <summary>
        /// One shared instance built at type initialisation, and kg50 hands out this same object
        /// each time. The second argument is the reciprocal of the first: 1/50 = 0.02.
        /// </summary>
        private static readonly HeavyObject.Properties kg50Value = new HeavyObject.Properties(50, 1f / 50);

        public static HeavyObject.Properties kg50 {
            get { return kg50Value; }
        }
        
        /// <summary>
        /// Two-case command: Steer carries one Ship.Control, and Detonate has no data. Tag is 0 for
        /// Steer and 1 for Detonate.
        /// </summary>
        [Serializable]
        public abstract class Control : IEquatable<Control>, IStructuralEquatable, IComparable<Control>, IComparable, IStructuralComparable
        {
            [Serializable]
            public class Steer : Control
            {
              internal readonly Ship.Control item;
              internal Steer(Ship.Control item) {
                  this.item = item;
              }

              public Ship.Control Item
              {
                  get { return item; }
              }
            }

            [Serializable]
            internal class _Detonate : Control {
                internal _Detonate() { }
            }

            /// <summary>
            /// The internal constructor keeps code outside this assembly from adding further cases.
            /// </summary>
            internal Control() { }

            public bool IsSteer {get { return this is Steer; }}
            
            public bool IsDetonate { get { return this is _Detonate; }}

            /// <summary>
            /// Detonate is a single shared instance, so every detonate command handed out is the
            /// same object and compares equal.
            /// </summary>
            internal static readonly Control _unique_Detonate = new _Detonate();
            public static Control Detonate { get { return Control._unique_Detonate; }}

            public static Control NewSteer(Ship.Control item) {
                return new Steer(item);
            }
        
            public int Tag
            {
                get
                {
                    return (this is _Detonate) ? 1 : 0;
                }
            }

            /// <summary>
            /// Tags are compared first: Steer (0) minus Detonate (1) gives -1, so steering sorts
            /// first. With equal tags, two Steers compare their wrapped ship controls with the F#
            /// generic comparer, and two Detonates give 0.
            /// </summary>
            public int CompareTo(Control obj) {
                if (this == null) return (obj == null) ? 0 : -1;
                if (obj == null) return 1;
                var i = this is _Detonate ? 1 : 0;
                var j = obj is _Detonate ? 1 : 0;
                if (i == j) {
                    return (this is Steer) ? ((Steer)(this)).item.CompareTo(((Steer)(obj)).item,Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer) : 0;
                }
                return i-j;
            }

            public int CompareTo(object obj) {
                return CompareTo((Control)obj);
            }

            public int CompareTo(object obj,System.Collections.IComparer comp) {
                // The cast throws when obj is not a Control. Otherwise this matches the typed
                // CompareTo but passes comp to the wrapped ship controls.
                Control other = (Control)obj;
                if (this == null) return (other == null) ? 0 : -1;
                if (other == null) return 1;
                var i = this is _Detonate ? 1 : 0;
                var j = other is _Detonate ? 1 : 0;
                if (i == j) {
                    return ((this is Steer)) ? ((Steer)this).item.CompareTo(((Steer)other).item,comp) : 0;
                }
                return i-j;                    
            }

            /// <summary>
            /// A Steer hashes its wrapped control through one mixing step starting from 0. A
            /// Detonate always hashes to 1.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp) {
                if (this == null) return 0;
                int num = 0;
                if (this is Steer) {
                    var x = (Steer)this;
                    num = 0;
                    num = -1640531527 + ((x.item.GetHashCode(comp)) + ((num << 6) + (num >> 2)));
                    return num;
                }
                num = 1;                    
                return num;
            }

            public sealed override int GetHashCode() {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when both have the same tag. Two Steers then compare their wrapped
            /// controls with comp, and two Detonates are equal.
            /// </summary>
            public bool Equals(object obj,System.Collections.IEqualityComparer comp) {
                if (this == null) return obj == null;
                Control other = obj as Control;
                if (other == null) return false;
                var tag1 = (this is _Detonate) ? 1 : 0;
                var tag2 = (other is _Detonate) ? 1 : 0;
                if (tag1 == tag2) {
                    if (this is Steer) {
                        return ((Steer)this).item.Equals(((Steer)other).item,comp);
                    }
                    return true;                        
                }
                return false;
            }
                
            public bool Equals(Control obj) {
                if (this == null) return obj == null;
                if (obj == null) return false;
                var tag1 = (this is _Detonate) ? 1 : 0;
                var tag2 = (obj is _Detonate) ? 1 : 0;
                if (tag1 == tag2) {
                    if (this is Steer) {
                        return ((Steer)this).item.Equals(((Steer)(obj)).item);
                    }
                    return true;
                }
                return false;
            }

            public sealed override bool Equals(Object obj) {
                return this.Equals(obj as Control);
            }
        }
        
        /// <summary>
        /// Static fields initialise in textual order, so this preset is built once from
        /// Defaults.Missile when the type is first used.
        /// </summary>
        private static readonly Properties pebbleClassValue = createPebbleClass();

        /// <summary>
        /// pre_aim_delay is 1999 here, and autoPilot multiplies it by the target's speed to lead
        /// the aim point.
        /// </summary>
        private static Properties createPebbleClass() {
              Properties defaults = Defaults.Missile.missileA;
              
              // The ship, damage and steering of the missileA defaults. Fuel is 5 seconds.
              return new Properties(
                defaults.ship,//: Ship.properties
                5f,//fuel: float
                defaults.explosion_damage*1f,//explosion_damage: float
                13f,//explosion_radius: float
                defaults.goal_params,//goal_params: steering_functions.goal_steering_parameters <
                1999f,//pre_aim_delay: float
                defaults.avoid_params);//avoid_params: steering_functions.avoidance_parameters <
        }

        public static Properties pebble_class {
            get { return pebbleClassValue; }}

	private static readonly Properties toothlessClassValue = createToothlessClass();

	/// <summary>
	/// Runs once during static initialisation, in field order, reading Defaults.Missile.missileB at
	/// that moment.
	/// </summary>
	private static Properties createToothlessClass() {
            Properties defaults = Defaults.Missile.missileB;

            // Same as the pebble preset but built on the weaker missileB defaults, with 7
            // seconds of fuel.
            return new Properties(
              defaults.ship,//: Ship.properties
              7f,//fuel: float
              defaults.explosion_damage*1f,//explosion_damage: float
              13f,//explosion_radius: float
              defaults.goal_params,//goal_params: steering_functions.goal_steering_parameters <
              1999f,//pre_aim_delay: float
              defaults.avoid_params);//avoid_params: steering_functions.avoidance_parameters <
	}

	//When the gun is broken it is not as effective
	public static Properties toothless_class {
            get { return toothlessClassValue; }
    }
	
	/// <summary>
	/// Decides this frame's commands for one missile. It returns either a one-item list holding
	/// Detonate, or a list of Steer commands wrapping avoidance or goal-steering controls. V is
	/// passed through to WarpCoord.warp and steerTowardsGoal, and state is only read, never
	/// changed.
	/// </summary>
	public static FSharpList<Control> autoPilot(
	  Vector3 V, 
	  BoundingSphere[] dangerous_asteroids,
	  Ship.State target,
	  State state){
	    var fuel = state.fuel;
	    // Zero or negative fuel means detonate at once, before any steering is worked out.
	    if (fuel <= 0.0) {
	    //kablamoo!
	      return FSharpList<Control>.Cons(Control.Detonate,FSharpList<Control>.Empty);
	    }else {
	      // Avoidance runs first, and any controls it returns take priority over chasing the
	      // target.
	      var steer_away = Asteroids.Ai.Steering.avoidAsteroids(
		    state.props.avoid_params, 
		    state.ship, 
		    dangerous_asteroids);
		    
		   
	     // An F# empty list has a null tail, so this branch runs when avoidance returned nothing.
	     // The goal point is the target's position plus pre_aim_delay times its speed. With a
	     // delay of 1999 and speed (0.01, 0, 0), the aim point lies 19.99 units ahead along x.
	     if (steer_away.TailOrNull == null) {
	     //safe so head to target
		var warped_missile_position = WarpCoord.warp(V, target.physx.pos - state.ship.physx.pos);
	
		// The offset from missile to target comes from WarpCoord.warp and is tested by squared
		// length. With radius 13, an offset of (3, 4, 0) gives 25 < 169 and is in range. An offset
		// of (5, 12, 0) gives 169, which is not less than 169, so it is out of range.
		if (warped_missile_position.LengthSquared() < state.props.explosion_radius*state.props.explosion_radius) {
			//The missile is close enough to the target now to blow it up
	      		if (Vector3.Dot(
	      			state.ship.physx.speed,
	      			warped_missile_position) < 0.0) {
	      		    // Detonates only when the target is in range and the missile's speed points
	      		    // away from it, meaning the dot product with the offset is negative and the
	      		    // distance is growing. For offset (3, 4, 0), speed (-1, 0, 0) gives -3 and
	      		    // detonates, while (1, 0, 0) gives 3 and keeps steering.
	      		    return FSharpList<Control>.Cons(Control.Detonate,FSharpList<Control>.Empty);
	      		}     
	      	}
	      	//Otherwise just do navigation - don't explode - there's no-one close enough	      	
	      	
	    
	            return ListModule.Map<Ship.Control,Control>(
	              FSharpFunc<Ship.Control,Control>.FromConverter(x => Control.NewSteer(x)), 
	              Asteroids.Ai.Steering.steerTowardsGoal(
		        state.props.goal_params, 
		        V, 
		        state.ship, 
		        (target.physx.pos + (state.props.pre_aim_delay * target.physx.speed))//Aim bias
		      )
		    );
	     } else { //Too close. Steer away from danger.
	      	    // Each avoidance control is wrapped as a Steer, keeping the order avoidAsteroids
	      	    // gave.
	      	    return ListModule.Map<Ship.Control,Control>(FSharpFunc<Ship.Control,Control>.FromConverter(x => Control.NewSteer(x)), steer_away);
	      	}
	   }
	}
	}
}
