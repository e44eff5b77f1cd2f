/*
 * Keeps score for a cooperative and a deathmatch game mode, and also provides a binary heap on a
 * growable array, a periodic stopwatch profiler and a few shared static values. Each scoring mode
 * sits behind an interface. The caller drives it by calling Update with the frame time and the
 * Register methods as events happen, then polls the score and the end conditions. Do-nothing
 * scorers are built once by static constructors and handed out through properties. The heap
 * functions all mutate one HeapData record in place and take a comparison on (parent, child) pairs
 * that returns true when the pair is in order, so insert and take on the same heap must be given
 * the same comparison.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace Asteroids.StartupCode
{
	/// <summary>
	/// Shared values, each built once by the static constructor below before first use.
	/// </summary>
	internal static class Util
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly global::Asteroids.Util.Range emptyRange;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly Random random;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly global::Asteroids.Util.Timer zeroTimer;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static int init;

		static Util()
		{
			Util.emptyRange = new global::Asteroids.Util.Range(0, 0);
			// The fixed seed 0 makes this generator produce the same sequence on every run, so
			// anything drawn from it repeats from run to run.
			Util.random = new Random(0);
			Util.zeroTimer = global::Asteroids.Util.Timer.NewTimer(0f);
		}
	}
}
namespace Asteroids
{
	[CompilationMapping(SourceConstructFlags.Module)]
	public static partial class Score
	{
		/// <summary>
		/// Returns the one shared instance created by the static constructor of StartupCode.Score,
		/// not a new scorer on each read.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.Value)]
		public static Score.CoopScoring NopCoopScoring
		{
			get
			{
				return StartupCode.Score.nopCoopScoring;
			}
		}

		[CompilationMapping(SourceConstructFlags.Value)]
		public static Score.DeathMatchScoring NopDeathMatchScoring
		{
			get
			{
				return StartupCode.Score.nopDeathMatchScoring;
			}
		}

		/// <summary>
		/// Scorer that records nothing: the score stays 0, the game never ends, and LeftToShoot
		/// stays int.MaxValue, so a count of remaining asteroids never reaches zero.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.Closure)]
		[Serializable]
		internal sealed class NopCoop : Score.CoopScoring
		{
			public NopCoop()
			{
			}

			public void Update(float dt)
			{
			}

			public void RegisterAsteroid(float size)
			{
			}

			public int LeftToShoot
			{
				get { return int.MaxValue; }
			}

			public void RegisterStartLevel(int level, int objective)
			{
			}

			public void RegisterMissile()
			{
			}

			public void RegisterKilled(int player)
			{
			}

			public int GetScore()
			{
				return 0;
			}

			public bool IsGameOver()
			{
				return false;
			}
		}

		[CompilationMapping(SourceConstructFlags.ObjectType)]
		[Serializable]
		public partial class MultiplayerCoop : Score.CoopScoring
		{
			internal bool penalty_score_enabled;

			internal int num_players;

			internal int score;

			internal float penalty_score;

			internal float shoot_cooldown;

			internal int num_live;

			/// <summary>
			/// Indexed by player number, from 0 to num_players - 1, and reset to all true at each
			/// level start.
			/// </summary>
			internal bool[] player_is_alive;

			internal int asteroid_bonus;

			internal int missile_bonus;

			internal bool first_level;

			/// <summary>
			/// Stays at int.MaxValue until RegisterStartLevel supplies the level's objective, and
			/// is then lowered by one per asteroid.
			/// </summary>
			internal int left_to_shoot;

			/// <summary>
			/// Grace period in seconds after the last asteroid hit before the penalty starts to
			/// accrue.
			/// </summary>
			internal float cooldown;

			public MultiplayerCoop(int num_players, bool penalty_score_enabled)
			{
				this.num_players = num_players;
				this.penalty_score_enabled = penalty_score_enabled;
				this.score = 0;
				this.penalty_score = 0f;
				this.shoot_cooldown = 0f;
				this.num_live = this.num_players;
				this.player_is_alive = ArrayModule.Create<bool>(this.num_players, true);
				this.asteroid_bonus = 100;
				this.missile_bonus = 500;
				this.first_level = true;
				this.left_to_shoot = int.MaxValue;
				this.cooldown = 3f;
			}

			/// <summary>
			/// No check is made for a player who is already dead, so reporting the same player
			/// twice lowers num_live twice. The game is over once num_live reaches 0.
			/// </summary>
			void Score.CoopScoring.RegisterKilled(int player)
			{
				this.num_live = this.num_live - 1;
				this.player_is_alive[player] = false;
			}

			void Score.CoopScoring.RegisterStartLevel(int level, int objective)
			{
				// Every player is revived at each level start, whatever happened in the previous
				// level.
				this.num_live = this.num_players;
				int i = 0;
				int last = this.player_is_alive.Length - 1;
				if (i <= last)
				{
					do
					{
						this.player_is_alive[i] = true;
						i++;
					}
					while (i != last + 1);
				}
				this.left_to_shoot = objective;
				// Tiers are (level bonus, asteroid worth, missile worth). For example, levels 0 to
				// 2 give (0, 100, 100), level 7 gives (50000, 2000, 4000), and level 12 or higher
				// gives (500000, 5000, 10000).
				Tuple<int, int, int> bonuses;
				if (level < 3)
				{
					bonuses = new Tuple<int, int, int>(0, 100, 100);
				}
				else
				{
					if (level < 6)
					{
						bonuses = new Tuple<int, int, int>(10000, 1000, 2000);
					}
					else
					{
						if (level < 9)
						{
							bonuses = new Tuple<int, int, int>(50000, 2000, 4000);
						}
						else
						{
							if (level < 12)
							{
								bonuses = new Tuple<int, int, int>(100000, 5000, 10000);
							}
							else
							{
								bonuses = new Tuple<int, int, int>(500000, 5000, 10000);
							}
						}
					}
				}
				int missileBonus = bonuses.Item3;
				int levelBonus = bonuses.Item1;
				int asteroidBonus = bonuses.Item2;
				// The first call only sets the bonuses. A later call for level 4 adds 10000 to the
				// score and makes each asteroid worth 1000.
				if (this.first_level)
				{
					this.first_level = false;
				}
				else
				{
					this.score = this.score + levelBonus;
				}
				this.asteroid_bonus = asteroidBonus;
				this.missile_bonus = missileBonus;
			}

			/// <summary>
			/// With the penalty on, a player who goes cooldown seconds without breaking an
			/// asteroid loses the worth of one asteroid every cooldown seconds until the next one.
			/// </summary>
			void Score.CoopScoring.Update(float dt)
			{
				this.shoot_cooldown = this.shoot_cooldown + dt;
				if (this.penalty_score_enabled && this.shoot_cooldown > this.cooldown)
				{
					// The asteroid worth is spread over one cooldown period. With asteroid_bonus
					// 100, cooldown 3 and dt 0.5, each frame past the grace period adds 0.5 * 100
					// / 3 ≈ 16.67 to the penalty.
					this.penalty_score = this.penalty_score + dt * (float)this.asteroid_bonus / this.cooldown;
				}
			}

			void Score.CoopScoring.RegisterAsteroid(float size)
			{
				// The size is ignored, so every asteroid is worth the same. Clearing
				// shoot_cooldown restarts the grace period and stops the penalty from growing.
				this.score = this.score + this.asteroid_bonus;
				this.left_to_shoot = this.left_to_shoot - 1;
				this.shoot_cooldown = 0f;
			}

			void Score.CoopScoring.RegisterMissile()
			{
				this.score = this.score + this.missile_bonus;
			}

			int Score.CoopScoring.GetScore()
			{
				// The penalty is truncated toward zero and the result is floored at 0. For
				// example, score 300 with penalty 450.7 gives max(300 - 450, 0) = 0.
				return Math.Max(this.score - (int)this.penalty_score, 0);
			}

			bool Score.CoopScoring.IsGameOver()
			{
				return this.num_live <= 0;
			}

			int Score.CoopScoring.LeftToShoot
			{
				get { return this.left_to_shoot; }
			}
		}

		/// <summary>
		/// Scorer that records nothing: scores stay 0, no time or score limit is ever reached, and
		/// no ship is ever reported as ready to respawn.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.Closure)]
		[Serializable]
		internal sealed class NopDeathMatch : Score.DeathMatchScoring
		{
			public NopDeathMatch()
			{
			}

			public void Update(float dt)
			{
			}

			public void RegisterShot(int shooter, int victim)
			{
			}

			public void RegisterKill(int victim)
			{
			}

			public int GetScore(int player)
			{
				return 0;
			}

			public bool IsTimeOver()
			{
				return false;
			}

			public bool IsScoreLimitReached()
			{
				return false;
			}

			public bool IsRespawning(int ship)
			{
				return false;
			}

			public void RegisterHasRespawned(int ship)
			{
			}
		}

		[CompilationMapping(SourceConstructFlags.ObjectType)]
		[Serializable]
		public partial class MultiplayerDeathMatch : Score.DeathMatchScoring
		{
			internal float time_limit;

			internal int score_limit;

			internal int[] scores;

			/// <summary>
			/// PositiveInfinity means the ship is in play. A finite value is the number of seconds
			/// left before it may respawn.
			/// </summary>
			internal float[] respawn_cooldown;

			/// <summary>
			/// The last player credited with a hit on each ship, or -1 if none.
			/// </summary>
			internal int[] shot_by;

			/// <summary>
			/// Counts down from 1 second after a credited hit. A kill while it is still above 0
			/// credits the shooter.
			/// </summary>
			internal float[] shot_cooldown;

			internal float running_time;

			public MultiplayerDeathMatch(int num_players, int score_limit, float time_limit)
			{
				this.score_limit = score_limit;
				this.time_limit = time_limit;
				this.scores = ArrayModule.ZeroCreate<int>(num_players);
				this.respawn_cooldown = ArrayModule.Create<float>(num_players, float.PositiveInfinity);
				this.shot_by = ArrayModule.Create<int>(num_players, -1);
				this.shot_cooldown = ArrayModule.ZeroCreate<float>(num_players);
				this.running_time = 0f;
			}

			int Score.DeathMatchScoring.GetScore(int player)
			{
				return Math.Max(this.scores[player], 0);
			}

			bool Score.DeathMatchScoring.IsScoreLimitReached()
			{
				// True as soon as any single player's score reaches score_limit.
				return ArrayModule.Exists<int>(new Score.ScoreLimitCheck(this), this.scores);
			}

			bool Score.DeathMatchScoring.IsRespawning(int ship)
			{
				// True once a killed ship's 3-second countdown has run out. The caller should then
				// call RegisterHasRespawned, which sets the value back to infinity so this returns
				// false again.
				float remaining = this.respawn_cooldown[ship];
				return remaining <= 0f;
			}

			void Score.DeathMatchScoring.RegisterHasRespawned(int ship)
			{
				this.respawn_cooldown[ship] = float.PositiveInfinity;
			}

			internal void update(float dt)
			{
				int i = 0;
				int last = this.shot_cooldown.Length - 1;
				if (i <= last)
				{
					do
					{
						this.shot_cooldown[i] = this.shot_cooldown[i] - dt;
						// Ships in play keep their infinite value. Only the countdowns of dead
						// ships are lowered.
						if (!float.IsPositiveInfinity(this.respawn_cooldown[i]))
						{
							this.respawn_cooldown[i] = this.respawn_cooldown[i] - dt;
						}
						i++;
					}
					while (i != last + 1);
				}
				this.running_time = this.running_time + dt;
			}

			internal void registerShot(int shooter, int victim)
			{
				// Hits on a ship that is waiting to respawn are ignored. Otherwise the shooter
				// gains 100 and the victim's 1-second kill-credit window opens, replacing any
				// earlier shooter.
				if (float.IsPositiveInfinity(this.respawn_cooldown[victim]))
				{
					this.shot_by[victim] = shooter;
					this.scores[shooter] = this.scores[shooter] + 100;
					this.shot_cooldown[victim] = 1f;
				}
			}

			internal void registerKill(int victim)
			{
				// The victim loses 200, floored at 0. For example, a score of 150 becomes 0.
				this.scores[victim] = Math.Max(this.scores[victim] - 200, 0);
				int shooter;
				bool wasShot;
				// A shooter is credited only if the kill falls inside the window. For example, if
				// A hits B and B dies 0.4 seconds later, A gains 100 + 1000; if B dies after 1.5
				// seconds, A keeps only the 100.
				if (this.shot_cooldown[victim] > 0f)
				{
					shooter = this.shot_by[victim];
					wasShot = shooter != -1;
				}
				else
				{
					wasShot = false;
				}
				if (wasShot)
				{
					shooter = this.shot_by[victim];
					this.scores[shooter] = this.scores[shooter] + 1000;
				}
				// Closing the window stops a later kill from paying the same shooter again.
				// Setting respawn_cooldown starts the 3-second respawn countdown.
				this.shot_cooldown[victim] = 0f;
				this.respawn_cooldown[victim] = 3f;
			}

			void Score.DeathMatchScoring.Update(float dt)
			{
				this.update(dt);
			}

			void Score.DeathMatchScoring.RegisterShot(int shooter, int victim)
			{
				this.registerShot(shooter, victim);
			}

			void Score.DeathMatchScoring.RegisterKill(int victim)
			{
				this.registerKill(victim);
			}

			bool Score.DeathMatchScoring.IsTimeOver()
			{
				// running_time keeps adding the frame times from construction onward and is never
				// reset.
				return this.running_time >= this.time_limit;
			}
		}

		/// <summary>
		/// Predicate used by IsScoreLimitReached. It reads score_limit on each call, so it tests
		/// against the current limit.
		/// </summary>
		[Serializable]
		internal class ScoreLimitCheck : FSharpFunc<int, bool>
		{
			public Score.MultiplayerDeathMatch deathMatch;
			internal ScoreLimitCheck(Score.MultiplayerDeathMatch deathMatch)
			{
				this.deathMatch = deathMatch;
			}

			public override bool Invoke(int score)
			{
				int limit = this.deathMatch.score_limit;
				return score >= limit;
			}
		}

		[CompilationMapping(SourceConstructFlags.ObjectType)]
		public interface CoopScoring
		{
			void Update(float dt);

			void RegisterAsteroid(float size);

			void RegisterStartLevel(int level, int objective);

			void RegisterMissile();

			void RegisterKilled(int player);

			int GetScore();

			bool IsGameOver();

			int LeftToShoot { get; }
		}

		[CompilationMapping(SourceConstructFlags.ObjectType)]
		public interface DeathMatchScoring
		{
			void Update(float dt);

			void RegisterShot(int shooter, int victim);

			void RegisterKill(int victim);

			int GetScore(int player);

			bool IsTimeOver();

			bool IsScoreLimitReached();

			bool IsRespawning(int ship);

			void RegisterHasRespawned(int ship);
		}
	}
}
namespace Asteroids.StartupCode
{
	/// <summary>
	/// Builds the two do-nothing scorers once; the public Nop properties return them.
	/// </summary>
	internal static class Score
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly global::Asteroids.Score.CoopScoring nopCoopScoring;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly global::Asteroids.Score.DeathMatchScoring nopDeathMatchScoring;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static int init;

		static Score()
		{
			Score.nopCoopScoring = new global::Asteroids.Score.NopCoop();
			Score.nopDeathMatchScoring = new global::Asteroids.Score.NopDeathMatch();
		}
	}
}
namespace Talvafen
{
	[CompilationMapping(SourceConstructFlags.Module)]
	public static partial class Heap
	{
		[CompilationArgumentCounts(new int[]
		{
			1,
			1,
			1
		})]
		public static void swap<T>(Heap.HeapData<T> heap, int idx1, int idx2)
		{
			T tmp = heap.arrValue[idx1];
			heap.arrValue[idx1] = heap.arrValue[idx2];
			heap.arrValue[idx2] = tmp;
		}

		/// <summary>
		/// Returns the root, which is the item that cmp places on top. The heap is not checked for
		/// being empty.
		/// </summary>
		public static T first<T>(Heap.HeapData<T> heap)
		{
			return heap.arrValue[0];
		}

		/// <summary>
		/// Moves the item at idx up while cmp says its parent is out of order with it. The parent
		/// index is (idx - 1) / 2, so idx 5 moves to 2 and then to 0.
		/// </summary>
		internal static void siftUp<T>(FSharpFunc<Tuple<T, T>, bool> cmp, Heap.HeapData<T> heap, int idx)
		{
			while (true)
			{
				if (idx <= 0)
				{
					break;
				}
				int parent = (idx - 1) / 2;
				if (cmp.Invoke(new Tuple<T, T>(heap.arrValue[parent], heap.arrValue[idx])))
				{
					break;
				}
				Heap.swap<T>(heap, parent, idx);
				idx = parent;
			}
		}

		/// <summary>
		/// Doubles the array when it is full, so that index count is free for the next item.
		/// </summary>
		internal static void growHeap<T>(Heap.HeapData<T> heap)
		{
			// Doubling keeps the cost of growth low on average. A length of 0 becomes 1 and a
			// length of 4 becomes 8. Only the first count items are copied.
			if (heap.countValue >= heap.arrValue.Length)
			{
				T[] arr = new T[Math.Max(1, 2 * heap.arrValue.Length)];
				Array.Copy(heap.arrValue, arr, heap.countValue);
				heap.arr = arr;
			}
		}

		[CompilationArgumentCounts(new int[]
		{
			1,
			1,
			1
		})]
		public static void insert<T>(FSharpFunc<Tuple<T, T>, bool> cmp, Heap.HeapData<T> heap, T item)
		{
			// Growing first guarantees that slot countValue exists before the item is written
			// there. The count is raised before sifting so the new item lies inside the heap.
			Heap.growHeap<T>(heap);
			int newCount = heap.countValue + 1;
			heap.arrValue[heap.countValue] = item;
			heap.count = newCount;
			Heap.siftUp<T>(cmp, heap, heap.countValue - 1);
		}

		[CompilationArgumentCounts(new int[]
		{
			1,
			1
		})]
		public static T take<T>(FSharpFunc<Tuple<T, T>, bool> cmp, Heap.HeapData<T> heap)
		{
			// Precondition: the heap must not be empty. With count 5, the item at slot 4 moves to
			// the root, count becomes 4, and sifting down restores order among slots 0 to 3.
			T result = heap.arrValue[0];
			int last = heap.countValue - 1;
			heap.arrValue[0] = heap.arrValue[last];
			heap.count = last;
			// The bound last equals the new count, so the slot that held the moved item is treated
			// as outside the heap.
			FSharpFunc<int, Unit> siftDown = new Heap.SiftDown<T>(cmp, heap, last);
			siftDown.Invoke(0);
			return result;
		}

		[CompilationArgumentCounts(new int[]
		{
			1,
			1,
			1
		})]
		public static bool isHeap<T>(FSharpFunc<Tuple<T, T>, bool> cmp, Heap.HeapData<T> heap, int idx)
		{
			// Checks that every parent in the subtree at idx is in order with its children under
			// cmp. The left child is checked by recursion and the right child by continuing the
			// loop, and an index at or past count counts as a valid empty subtree.
			while (true)
			{
				int count = heap.countValue;
				if (idx >= count)
				{
					break;
				}
				int left = 2 * idx + 1;
				int right = 2 * idx + 2;
				bool leftOk;
				if (left >= count)
				{
					leftOk = true;
				}
				else
				{
					if (cmp.Invoke(new Tuple<T, T>(heap.arrValue[idx], heap.arrValue[left])))
					{
						leftOk = Heap.isHeap<T>(cmp, heap, left);
					}
					else
					{
						leftOk = false;
					}
				}
				if (!leftOk)
				{
					return false;
				}
				if (right >= count)
				{
					break;
				}
				if (!cmp.Invoke(new Tuple<T, T>(heap.arrValue[idx], heap.arrValue[right])))
				{
					return false;
				}
				idx = right;
			}
			return true;
		}

		/// <summary>
		/// Heap record: arr is the backing array and count is how many leading slots hold items.
		/// Equality, hashing and comparison use the whole array plus count, including slots past
		/// count.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.RecordType)]
		[Serializable]
		public sealed class HeapData<T> : IEquatable<Heap.HeapData<T>>, IStructuralEquatable, IComparable<Heap.HeapData<T>>, IComparable, IStructuralComparable
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public T[] arrValue;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public int countValue;

			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public T[] arr
			{
				get
				{
					return this.arrValue;
				}
				set
				{
					this.arrValue = value;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1)]
			public int count
			{
				get
				{
					return this.countValue;
				}
				set
				{
					this.countValue = value;
				}
			}

			public HeapData(T[] arr, int count)
			{
				this.arrValue = arr;
				this.countValue = count;
			}

			/// <summary>
			/// Orders by the arrays first and uses count only as a tiebreaker. A null instance
			/// sorts before a non-null one, and two nulls are equal.
			/// </summary>
			public int CompareTo(Heap.HeapData<T> obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						int arrOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T[]>(LanguagePrimitives.GenericComparer, this.arrValue, obj.arrValue);
						if (arrOrder < 0)
						{
							return arrOrder;
						}
						if (arrOrder > 0)
						{
							return arrOrder;
						}
						int thisCount = this.countValue;
						int otherCount = obj.countValue;
						if (thisCount < otherCount)
						{
							return -1;
						}
						if (thisCount > otherCount)
						{
							return 1;
						}
						return 0;
					}
					else
					{
						return 1;
					}
				}
				else
				{
					if (obj != null)
					{
						return -1;
					}
					return 0;
				}
			}

			public int CompareTo(object obj)
			{
				return this.CompareTo((Heap.HeapData<T>)obj);
			}

			public int CompareTo(object obj, IComparer comp)
			{
				Heap.HeapData<T> rhs = (Heap.HeapData<T>)obj;
				if (this != null)
				{
					if (rhs != null)
					{
						int arrOrder = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T[]>(comp, this.arrValue, rhs.arrValue);
						if (arrOrder < 0)
						{
							return arrOrder;
						}
						if (arrOrder > 0)
						{
							return arrOrder;
						}
						int thisCount = this.countValue;
						int otherCount = rhs.countValue;
						if (thisCount < otherCount)
						{
							return -1;
						}
						if (thisCount > otherCount)
						{
							return 1;
						}
						return 0;
					}
					else
					{
						return 1;
					}
				}
				else
				{
					if (rhs != null)
					{
						return -1;
					}
					return 0;
				}
			}

			public int GetHashCode(IEqualityComparer comp)
			{
				if (this != null)
				{
					int hash = 0;
					hash = -1640531527 + (this.countValue + ((hash << 6) + (hash >> 2)));
					hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T[]>(comp, this.arrValue) + ((hash << 6) + (hash >> 2)));
					return hash;
				}
				return 0;
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				if (this != null)
				{
					Heap.HeapData<T> other = obj as Heap.HeapData<T>;
					if (other != null)
					{
						if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T[]>(comp, this.arrValue, other.arrValue))
						{
							return this.countValue == other.countValue;
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			public bool Equals(Heap.HeapData<T> obj)
			{
				if (this != null)
				{
					if (obj != null)
					{
						if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T[]>(this.arrValue, obj.arrValue))
						{
							return this.countValue == obj.countValue;
						}
						return false;
					}
					return false;
				}
				return obj == null;
			}

			public override int GetHashCode()
			{
				return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			public override bool Equals(object obj)
			{
				Heap.HeapData<T> other = obj as Heap.HeapData<T>;
				if (other != null)
				{
					return this.Equals(other);
				}
				return false;
			}
		}

		[Serializable]
		internal class SiftDown<T> : FSharpFunc<int, Unit>
		{
			public FSharpFunc<Tuple<T, T>, bool> cmp;
			public Heap.HeapData<T> heap;
			public int last;
			internal SiftDown(FSharpFunc<Tuple<T, T>, bool> cmp, Heap.HeapData<T> heap, int last)
			{
				this.cmp = cmp;
				this.heap = heap;
				this.last = last;
			}

			/// <summary>
			/// At each step picks the item that belongs on top among idx and its children below
			/// last, swaps it up, and continues from that child. It stops when idx itself is best
			/// or has no children.
			/// </summary>
			public override Unit Invoke(int idx)
			{
				while (true)
				{
					int left = idx * 2 + 1;
					int right = left + 1;
					int best;
					// A left index at or past last means idx is a leaf, and then so is the right
					// child.
					if (left >= this.last)
					{
						best = idx;
					}
					else
					{
						if (right >= this.last)
						{
							if (this.cmp.Invoke(new Tuple<T, T>(this.heap.arrValue[idx], this.heap.arrValue[left])))
							{
								best = idx;
							}
							else
							{
								best = left;
							}
						}
						else
						{
							if (this.cmp.Invoke(new Tuple<T, T>(this.heap.arrValue[idx], this.heap.arrValue[left])))
							{
								if (this.cmp.Invoke(new Tuple<T, T>(this.heap.arrValue[idx], this.heap.arrValue[right])))
								{
									best = idx;
								}
								else
								{
									best = right;
								}
							}
							else
							{
								if (this.cmp.Invoke(new Tuple<T, T>(this.heap.arrValue[left], this.heap.arrValue[right])))
								{
									best = left;
								}
								else
								{
									best = right;
								}
							}
						}
					}
					if (best == idx)
					{
						break;
					}
					Heap.swap<T>(this.heap, idx, best);
					idx = best;
				}
				return null;
			}
		}
	}

	[CompilationMapping(SourceConstructFlags.Module)]
	public static class Profiling
	{
		[CompilationMapping(SourceConstructFlags.ObjectType)]
		[Serializable]
		public class ProfileData
		{
			internal string[] labels;

			internal Stopwatch[] watches;

			internal Stopwatch glob_watch;

			public ProfileData(string[] labels)
			{
				this.labels = labels;
				string[] source = this.labels;
				// A null labels array throws ArgumentNullException here, before any stopwatch is
				// created.
				if (source == null)
				{
					throw new ArgumentNullException("array");
				}
				Stopwatch[] created = new Stopwatch[source.Length];
				for (int i = 0; i < created.Length; i++)
				{
					created[i] = new Stopwatch();
				}
				this.watches = created;
				this.glob_watch = new Stopwatch();
				// The reporting window starts when the object is constructed.
				this.glob_watch.Start();
			}

			/// <summary>
			/// The index i refers to the position of the label in labels. Time adds up across
			/// repeated Start and Stop pairs until Update resets the watch.
			/// </summary>
			public void Start(int i)
			{
				this.watches[i].Start();
			}

			public void Stop(int i)
			{
				this.watches[i].Stop();
			}

			public void Update()
			{
				float elapsed = (float)this.glob_watch.Elapsed.TotalSeconds;
				// Nothing is reported until more than 10 seconds have passed. Each report resets
				// every section's watch, so the figures cover only that window.
				if (elapsed > 10f)
				{
					this.glob_watch.Reset();
					this.glob_watch.Start();
					Tuple<string, Stopwatch>[] entries = ArrayModule.Zip<string, Stopwatch>(this.labels, this.watches);
					for (int i = 0; i < entries.Length; i++)
					{
						Tuple<string, Stopwatch> entry = entries[i];
						Stopwatch watch = entry.Item2;
						string label = entry.Item1;
						// For example, a section with 2.5 seconds in a 10.2-second window prints
						// 2.5 seconds and about 24.5%.
						string line = string.Format("{0} {1} {2}%", label, watch.Elapsed.TotalSeconds, 100f * (float)watch.Elapsed.TotalSeconds / elapsed);
						Trace.WriteLine(line);
						watch.Reset();
					}
				}
			}
		}
	}
}
