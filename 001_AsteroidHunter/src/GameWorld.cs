/*
 * These classes hold mutable per-instance state: a sonar time accumulator starting at 0, and the
 * collision-warning sound instance, which starts as null.
 */
namespace AsteroidHunter
{
    class SonarState
    {
        public double sonarTimeAcc = 0;

        public SonarState()
        {
        }
    } // SonarState

    class CollisionAlarmState
    {
        public Microsoft.Xna.Framework.Audio.SoundEffectInstance activeCollisionWarning = null;

        public CollisionAlarmState()
        {
        }
    } // CollisionAlarmState
}
