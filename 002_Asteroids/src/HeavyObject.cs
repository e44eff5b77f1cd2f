/*
 * Models a point mass for the game's physics with two record-like types exposing read-only
 * properties: Properties holds a mass and its inverse, and State holds those properties plus
 * position, speed and pending impulse and force vectors. Callers accumulate impulses and forces
 * with ApplyCenterImpulse and ApplyCenterForce, then call Integrate once per step, which folds
 * them into speed and position and returns a State with both cleared. Each State operation shown
 * returns a new value and leaves the receiver unchanged. Both types carry F#-style structural
 * equality and hashing, and Properties also orders by mass, then by inverse mass.
 */
using System;
using System.Collections;
using M2=Microsoft.FSharp.Core.Operators;
using FSVec = Microsoft.FSharp.Core.FSharpOption<Microsoft.Xna.Framework.Vector3>;
using System.Collections.Generic;

using Microsoft.FSharp.Collections;

using Microsoft.FSharp.Control;

using Microsoft.FSharp.Core;

using HeavyObject=Asteroids.HeavyObject;
using State= Asteroids.HeavyObject.State;
using Properties= Asteroids.HeavyObject.Properties;
namespace Asteroids
{
	[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Module)]
	public static class HeavyObject
	{
		/// <summary>
		/// Mass and inverse mass as a record value, compared and hashed by both fields.
		/// </summary>
		[global::System.Serializable]
		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed class Properties : IEquatable<Properties>, IStructuralEquatable, IComparable<Properties>, IComparable, IStructuralComparable
		{
			/// <summary>
			/// Kept apart from massValue and never recomputed; nothing checks that the two stay
			/// reciprocal.
			/// </summary>
			internal float massValue;
			internal float massInvValue;
			

			
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 0)]
			public float mass
			{
				get
				{
					return this.massValue;
				}
			}
			
			
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 1)]
			public float mass_inv
			{
				get
				{
					return this.massInvValue;
				}
			}

			/// <summary>
			/// Stores both values as given; Integrate divides by mass rather than multiplying by
			/// mass_inv, so mass is the value that actually drives motion.
			/// </summary>
			public Properties(float mass, float mass_inv)
			{
				this.massValue = mass;
				this.massInvValue = mass_inv;
			}

			/// <summary>
			/// Orders by mass first and uses mass_inv only to break ties; a non-null value sorts
			/// after null. Example: (2, 0.5) against (2, 0.25) ties on mass, then 0.5 &gt; 0.25
			/// gives 1.
			/// </summary>
			public int CompareTo(Properties obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						int massResult;
						IComparer genericComparer = LanguagePrimitives.GenericComparer;
						float value = this.massValue;
						float otherValue = obj.massValue;
						if (value < otherValue)
						{
							massResult = -1;
						}
						else if (value > otherValue)
						{
							massResult = 1;
						}
						else if (value == otherValue)
						{
							massResult = 0;
						}
						else
						{
							// Reached only when at least one side is NaN, since all three ordered
							// tests fail; the F# generic comparer then decides.
							massResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, value, otherValue);
						}
						int result;
						if (massResult < 0)
						{
							result = massResult;
						}
						else
						{
							if (massResult > 0)
							{
								result = massResult;
							}
							else
							{
								genericComparer = LanguagePrimitives.GenericComparer;
								value = this.massInvValue;
								otherValue = obj.massInvValue;
								if (value < otherValue)
								{
									result = -1;
								}
								else if (value > otherValue)
								{
									result = 1;
								}
								else if (value == otherValue)
								{
									result = 0;
								}
								else
								{
									result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(genericComparer, value, otherValue);
								}
							}
						}
						return result;
					}
					return 1;
				}
				else
				{
					if (obj != null)
					{
						return -1;
					}
				}
				return 0;
			}

			public int CompareTo(object obj)
			{
				// A non-Properties argument throws InvalidCastException at the cast, while null
				// casts through and compares as smaller.
				return this.CompareTo((Properties)obj);
			}

			/// <summary>
			/// Same ordering as CompareTo(Properties), but the supplied comparer is consulted only
			/// in the NaN cases.
			/// </summary>
			public int CompareTo(object obj, IComparer comp)
			{
				var s_rhs= (Properties)obj;
				if (this != null)
				{
					if (s_rhs != null)
					{
						int massResult;
						float value = this.massValue;
						float otherValue = s_rhs.massValue;
						if (value < otherValue)
						{
							massResult = -1;
						}
						else if (value > otherValue)
						{
							massResult = 1;
						}
						else if (value == otherValue)
						{
							massResult = 0;
						}
						else
						{
							massResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, value, otherValue);
						}
						int result;
						if (massResult < 0)
						{
							result = massResult;
						}
						else
						{
							if (massResult > 0)
							{
								result = massResult;
							}
							else
							{
							
								value = this.massInvValue;
								otherValue = s_rhs.massInvValue;
								if (value < otherValue)
								{
									result = -1;
								}
								else if (value > otherValue)
								{
									result = 1;
								}
								else if (value == otherValue)
								{
									result = 0;
								}
								else
								{
									result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, value, otherValue);
								}
							}
						}
						return result;
					}
					return 1;
				}
				else
				{
					if (s_rhs != null)
					{
						return -1;
					}
				}
				return 0;
			}

			/// <summary>
			/// Starts at 0 and mixes in mass_inv and then mass with add-and-shift steps, so equal
			/// fields give equal hashes under the same comparer.
			/// </summary>
			public int GetHashCode(IEqualityComparer comp)
			{
				if (this != null)
				{
					int num = 0;
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.massInvValue) + (num << 6) + (num >> 2));
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, this.massValue) + (num << 6) + (num >> 2));
					return num;
				}
				return 0;
			}

			public sealed override int GetHashCode()
			{
							
				return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Uses == on both floats, so unlike Equals(Properties) a NaN field never matches here;
			/// comp itself is not used.
			/// </summary>
			public bool Equals(object obj, IEqualityComparer comp)
			{
				if (this != null)
				{
					Properties q_rhs = obj as Properties;			
					if (q_rhs != null)
					{
						if (this.massValue == q_rhs.massValue)
						{
							return this.massInvValue == q_rhs.massInvValue;
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			/// <summary>
			/// Compares mass, then mass_inv, returning false at the first difference and false for
			/// a null argument.
			/// </summary>
			public bool Equals(Properties obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						float value = this.massValue;
						float otherValue = obj.massValue;
						bool massBothNaN;
						// value != value is true only for NaN. Two NaN masses count as equal, which
						// keeps Equals reflexive for NaN-bearing values.
						if (value != value)
						{
							massBothNaN = (otherValue != otherValue);
						}
						else
						{
							massBothNaN = false;
						}
						bool massEqual;
						if (massBothNaN)
						{
							massEqual = true;
						}
						else
						{
							massEqual = (value == otherValue);
						}
						if (massEqual)
						{
							value = this.massInvValue;
							otherValue = obj.massInvValue;
							bool massInvBothNaN;
							if (value != value)
							{
								massInvBothNaN = (otherValue != otherValue);
							}
							else
							{
								massInvBothNaN = false;
							}
							if (massInvBothNaN)
							{
								return true;
							}
							return value == otherValue;
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			/// <summary>
			/// Null or any non-Properties object gives false; otherwise the NaN-tolerant
			/// Equals(Properties) decides.
			/// </summary>
			public sealed override bool Equals(object obj)
			{
				
				var v_rhs = obj as Properties;
					
				if (v_rhs != null)
				{
					return this.Equals(v_rhs);
				}
				return false;
			}
		}

		/// <summary>
		/// Snapshot of one body's motion. A default State has null props, and hashing, equality and
		/// Integrate all dereference props, so a State must be built with non-null Properties.
		/// </summary>
		[global::System.Serializable]
		[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.ObjectType)]
		public struct State :IEquatable<State>, IStructuralEquatable
		{
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 0)]
			public Properties props{
				get{return this.propsValue;}
			}
			
			
			
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 1)]
			public Microsoft.Xna.Framework.Vector3 pos{
				get{return this.posValue;}
			}
				
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 2)]
			public  Microsoft.Xna.Framework.Vector3 speed{
				get{return this.speedValue;}
			}
			
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 3)]
			public  Microsoft.Xna.Framework.Vector3 impulses{
				get{return this.impulsesValue;}
			}
				
			[global::Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.Field, 4)]
			public  Microsoft.Xna.Framework.Vector3 force{
				get{return this.forceValue;}
			}
			
			
			

			internal Properties propsValue;

			internal Microsoft.Xna.Framework.Vector3 posValue;

			internal  Microsoft.Xna.Framework.Vector3 speedValue;

			internal  Microsoft.Xna.Framework.Vector3 impulsesValue;

			internal  Microsoft.Xna.Framework.Vector3 forceValue;

			/// <summary>
			/// Mixes in force, impulses, speed, pos and finally props with the same add-and-shift
			/// step Properties uses.
			/// </summary>
			public  int GetHashCode(IEqualityComparer comp)
			{
				int num = 0;
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.forceValue) + (num << 6) + (num >> 2));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.impulsesValue) + (num << 6) + (num >> 2));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.speedValue) + (num << 6) + (num >> 2));
				num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, this.posValue) + (num << 6) + (num >> 2));
				num = -1640531527 + (this.propsValue.GetHashCode(comp) + (num << 6) + (num >> 2));
				return num;
			}

			public override int GetHashCode()
			{
										
				return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			/// <summary>
			/// Unboxes obj, compares props with Properties.Equals(object, comp), where NaN masses
			/// are unequal, then each vector in field order through comp, returning false at the
			/// first mismatch.
			/// </summary>
			public bool Equals(object obj, IEqualityComparer comp)
			{
				if (!(obj is State))
				{
					
					return false;
				}
				else
				{
					var st_rhs = (State)obj;
					
					if (this.propsValue.Equals(st_rhs.propsValue, comp))
					{
						
						if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp,(this.posValue ), (st_rhs.posValue)))
						{
							
							if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp , (this.speedValue), (st_rhs.speedValue)))
							{	
								
								if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp, (this.impulsesValue), (st_rhs.impulsesValue)))
								{
									
									return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.Xna.Framework.Vector3>(comp,(this.forceValue) ,(st_rhs.forceValue));
								}
								return false;
							}
							return false;
						}
						return false;
					}
					return false;
				}
			}

			public State(Properties props, Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 speed, Microsoft.Xna.Framework.Vector3 impulses, Microsoft.Xna.Framework.Vector3 force)
			{
				
				this.propsValue = props;
				
				this.posValue = pos;
				
				this.speedValue = speed;
				
				this.impulsesValue = impulses;	
				
				this.forceValue = force;
			}

			/// <summary>
			/// Builds a State for the given props; each vector passed as None, which F# represents
			/// as null, becomes Vector3.Zero. Example: Default(p, Some((1,0,0)), null, null, null)
			/// yields pos (1,0,0) with zero speed, impulses and force.
			/// </summary>
			public static State Default(Properties props, [OptionalArgument] FSVec pos, [OptionalArgument] FSVec speed, [OptionalArgument] FSVec impulses, [OptionalArgument] FSVec force)
			{
				return new HeavyObject.State( props, M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(pos, Microsoft.Xna.Framework.Vector3.Zero), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(speed, Microsoft.Xna.Framework.Vector3.Zero), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(impulses, Microsoft.Xna.Framework.Vector3.Zero), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(force, Microsoft.Xna.Framework.Vector3.Zero));
			}
	
			/// <summary>
			/// Copies this State, keeping props and replacing only the vectors passed as Some;
			/// passing null for all four returns an equal copy.
			/// </summary>
			public State Clone([OptionalArgument] FSVec pos, [OptionalArgument] FSVec speed, [OptionalArgument] FSVec impulses, [OptionalArgument] FSVec force)
			{
				
				return new HeavyObject.State(this.propsValue, M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(pos, this.posValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(speed, this.speedValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(impulses, this.impulsesValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(force, this.forceValue));
			}
			
			
			/// <summary>
			/// Adds v to the pending impulses, so several calls before Integrate sum; the receiver
			/// is unchanged, so the returned State must be kept.
			/// </summary>
			public State ApplyCenterImpulse(Microsoft.Xna.Framework.Vector3 v)
			{
				
				Microsoft.Xna.Framework.Vector3 newImpulses = this.impulsesValue + v;
				
				return new HeavyObject.State(this.propsValue, M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.posValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.speedValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(newImpulses), this.impulsesValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.forceValue));
			}
			
			/// <summary>
			/// Adds v to the pending force the same way; forces also accumulate until Integrate
			/// clears them.
			/// </summary>
			public State ApplyCenterForce(Microsoft.Xna.Framework.Vector3 v)
			{
			
				Microsoft.Xna.Framework.Vector3 newForce = this.forceValue + v;
				
				return new HeavyObject.State(this.propsValue, M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.posValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.speedValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(null, this.impulsesValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(newForce), this.forceValue));
			}

			/// <summary>
			/// Advances one step of length dt: pending impulses are added to speed as they are,
			/// with no division by mass, force adds force*dt/mass, and position moves by the new
			/// speed, not the old one. Both pending vectors come back as zero, so each impulse or
			/// force acts for one step only.
			/// </summary>
			public State Integrate(float dt)
			{
				// Float division, so a mass of zero gives infinite or NaN components rather than
				// an exception.
				Microsoft.Xna.Framework.Vector3 deltaSpeed = this.forceValue * dt / this.propsValue.massValue;
				Microsoft.Xna.Framework.Vector3 speedWithImpulses = this.impulsesValue + this.speedValue;
				Microsoft.Xna.Framework.Vector3 newSpeed = speedWithImpulses + deltaSpeed;
				// Example: mass 100, dt 0.5, pos zero, speed (1,0,0), impulses (0,2,0), force
				// (10,0,0) give deltaSpeed (0.05,0,0), newSpeed (1.05,2,0) and newPos (0.525,1,0).
				Microsoft.Xna.Framework.Vector3 newPos = this.posValue + newSpeed * dt;
				// default(Vector3) is the zero vector, used to clear impulses and force.
				Microsoft.Xna.Framework.Vector3 v = default(Microsoft.Xna.Framework.Vector3);
				return new HeavyObject.State(this.propsValue, M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(newPos), this.posValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(newSpeed), this.speedValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(v), this.impulsesValue), M2.DefaultArg<Microsoft.Xna.Framework.Vector3>(FSVec.Some(v), this.forceValue));
			}

			

			/// <summary>
			/// Compares props via Properties.Equals(Properties), which counts NaN equal to NaN,
			/// then each vector with the equivalence-relation form of F# generic equality, stopping
			/// at the first mismatch.
			/// </summary>
			public  bool Equals(State obj)
			{
		
				if (this.propsValue.Equals(obj.propsValue))
				{
					
					if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.posValue, obj.posValue))
					{
						if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.speedValue, obj.speedValue))
						{
							if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.impulsesValue, obj.impulsesValue))
							{
								return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.Xna.Framework.Vector3>(this.forceValue, obj.forceValue);
							}
							return false;
						}
						return false;
					}
					return false;
				}
				return false;
			}

			/// <summary>
			/// Null or any boxed non-State gives false; otherwise unboxes and defers to
			/// Equals(State).
			/// </summary>
			public override bool Equals(object obj)
			{
			   if (!(obj is State))
				{
					return false;
				}
				else
				{
					return this.Equals((State)obj);
				} 
			}
		}
	}
}
