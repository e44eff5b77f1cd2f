/*
 * Holds shared static values for rendering: a profiling record with three named stages, a light
 * direction, blue and green tints, a dimmed ambient light and a mutable draw counter.
 */
namespace Asteroids.Rendering {
    using static Talvafen.Profiling; //ProfileData
    using System.Diagnostics; // DebuggerBrowsable/State
    using Microsoft.Xna.Framework; //Vector3

    static class Render {
        /// <summary>
        /// The stage names are given in this order.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ProfileData renderProfile = new ProfileData(
                new[] { "Visibility test", "Filtering", "Rendering" });

        /// <summary>
        /// This vector is not unit length; its length is the square root of 3.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector3 lightDirection =
                new Vector3(1f, 1f, -1f);

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector3 blueTint =
                new Vector3(.3f, .3f, 1);

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector3 greenTint =
                new Vector3(.3f, 1, .5f);

        /// <summary>
        /// Computed once, when the type is initialized, as a quarter of the other class's ambient
        /// light, so later changes to that value are not reflected here.
        /// </summary>
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Vector3 dimAmbientLight = .25f * global::Asteroids.Render.scan_dynamic_ambient_light;

        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int drawCount;
    }
}
