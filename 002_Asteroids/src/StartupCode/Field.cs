using System;
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace StartupCode
{
    /// <summary>
    /// Shared timing, frame, render-point and missile state, set up once by the static constructor
    /// on first use of this type.
    /// </summary>
    static class Field
    {
        #region Timing
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] timer_names = new string[]{"Missiles", "Collisions", "Misc", "Integrate", "SpacePart", "Collisions dynamic", "Collisions static"};
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Stopwatch[] timers;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly string[] timerLabels;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly int timerCount;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly Stopwatch[] timerWatches;
        static Field()
        {
            timerLabels = Asteroids.Field.timer_names;
            // A null timerLabels stops type setup here, so no timer fields get assigned.
            if (timerLabels == null)
            {
                throw new System.ArgumentNullException("array");
            }
            timerCount = timerLabels.Length;
            timerWatches = new Stopwatch[timerCount];
            {
                int count = timerCount;
                // Every slot below timerCount gets its own Stopwatch before timers is taken, so readers
                // of timers never see a null entry within that range.
                for (int index = 0; index < count; index++)
                {
                    timerWatches[index] = new Stopwatch();
                }
            }
            // This stores the same array reference, so Stopwatches started through timers are the
            // ones filled above.
            timers = timerWatches;
            // acc_time sums the frame times in seconds until checkPrintProf resets it.
            acc_time = 0.0;
        }
        #endregion

        #region Accumulated time
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static double acc_time;
        #endregion

        #region Plink points
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly List<Vector3> emptyPlink = new List<Vector3>();
        #endregion

        #region Missiles
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int missile_count;
        #endregion
    }
}
