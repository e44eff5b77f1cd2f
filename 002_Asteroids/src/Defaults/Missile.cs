namespace Defaults {
    internal static class Missile {
        /// <summary>
        /// Shared heavy-object preset; the second argument is kept as the exact reciprocal of the
        /// first (1/50).
        /// </summary>
        internal static readonly Asteroids.HeavyObject.Properties heavyObject = new Asteroids.HeavyObject.Properties( 50.0F, 1F / 50F );
        /// <summary>
        /// Missile A has a jet_force of 10000 and a goal-steering max_speed of 20.
        /// </summary>
        internal static readonly Asteroids.Missile.Properties missileA = new Asteroids.Missile.Properties( new Asteroids.Ship.Properties( Asteroids.Missile.kg50, 1.0F, 10000F, 0.0F, 0.0F, 0.0F, 200.0F, 2.0F, 0.0F, 2.0F, 0.0F, 0.0F, 0F, 0.0F, 0.90F ), 15.0F, 10F, 15F, new Asteroids.Ai.Steering.GoalSteeringParameters( 0.4f, 0.5f, 1f, 20f, 1.0f, 0.5f ), 1.0f, new Asteroids.Ai.Steering.AvoidanceParameters( 0.25f, 0.01f, 0.10f ) );
        /// <summary>
        /// Missile B halves that jet_force and raises the goal-steering max_speed to 100.
        /// </summary>
        internal static readonly Asteroids.Missile.Properties missileB = new Asteroids.Missile.Properties( new Asteroids.Ship.Properties( Asteroids.Missile.kg50, 1.0F, 5000F, 0.0F, 0.0F, 0.0F, 200.0F, 3F, 0.0F, 3F, 0.0F, 0.0F, 0F, 0.0F, 0.90F ), 2.5F, 10F, 25F, new Asteroids.Ai.Steering.GoalSteeringParameters( 0.4f, 0.5f, 1f, 100f, 1.0f, 0.5f ), 1.0f, new Asteroids.Ai.Steering.AvoidanceParameters( 0.25f, 0.01f, 0.10f ) );
    }
}
