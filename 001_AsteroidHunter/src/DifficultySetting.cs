/*
 * DifficultySetting gathers what a level needs: physics for movable and immovable asteroids, the
 * field layout, a target count, a score bonus, a power-up setup, a slot count and the text shown
 * to the player. Levels are built by chained static factories. Most solo and co-op factories call
 * the previous level's factory and then overwrite a few values, so editing an earlier level
 * changes every later level built on it. GetLevel and GetCoopLevel map a number to a factory, and
 * any number outside their listed cases yields the hardest level. Callers only read the result,
 * through get-only properties.
 */
namespace AsteroidHunter
{
    using Asteroids;
    using static Asteroids.ApiTypes;
    using Microsoft.Xna.Framework.Graphics;

    class DifficultySetting
    {
        int rank;
        AsteroidProperties dynAstProps;
        AsteroidProperties statAstProps;
        FieldProperties fieldProps;    
        /// <summary>
        /// Every factory replaces this -1, either directly or by inheriting a value from the level
        /// it builds on.
        /// </summary>
        int numAsteroidsGoal = -1;

        /// <summary>
        /// Stays 0 for levels 1–3 and co-op level 1, which never set a bonus.
        /// </summary>
        int scoreBonus = 0;
        /// <summary>
        /// Levels 1–3 keep this rookie setup. Level 4 is the first to replace it.
        /// </summary>
        Powerup.Setup powerupSetup = Powerup.rookieSetup;

        /// <summary>
        /// Only NewLevel1 lowers this to 300. Every other level, including those chained from level
        /// 2, keeps 375.
        /// </summary>
        int numSlots = 375;                                        

        /// <summary>
        /// Co-op levels and the deathmatch never set detailedDescription, so it stays empty for
        /// them.
        /// </summary>
        string introduction = string.Empty;
        string detailedDescription = string.Empty;

        /// <summary>
        /// The constructor has no access modifier, so it is private and instances come only from
        /// the factories below. It fills in both asteroid property sets but not fieldProps. Each
        /// root factory (NewLevel1, NewLevel2, NewLevelHell, NewCoopLevel1) must assign a
        /// FieldProperties, or Field would return null.
        /// </summary>
        DifficultySetting()
        {
            dynAstProps = new AsteroidProperties();
            dynAstProps.Radius = 4F;
            dynAstProps.Mass = 100000F;
            dynAstProps.HeatRate = 1.0F;
            dynAstProps.Colors = new Microsoft.Xna.Framework.Color[]
            {
                OptionsMenuScreen.SmallAsteroidColor,
                OptionsMenuScreen.BigAsteroidColor,
            };

            statAstProps = new AsteroidProperties();
            statAstProps.Radius = 12F;
            statAstProps.Mass = 100000000000000000000.0F; // Mass makes it immovable.
            statAstProps.Colors = new Microsoft.Xna.Framework.Color[]
            {
                OptionsMenuScreen.StaticAsteroidColor,
            };
        }

        public static DifficultySetting NewLevel1()
        {
            var level = new DifficultySetting();
            var fp = new FieldProperties();
            fp.MaxAsteroidSpeed = 10.0F;
            fp.Size = 500F;
            fp.NumAsteroids = 300;
            fp.NumStaticAsteroids = 0;
            // Level 6's text pairs MissilePeriod 30 with "30s before they detect your ship", so
            // 3600 puts mine detection an hour away. Rank is left at 0 here, the only level with
            // that rank.
            fp.MissilePeriod = 3600.0F;
            fp.MissilePeriodFactor = 1.0F;
            level.fieldProps = fp;
            level.numAsteroidsGoal = 5;
            level.numSlots = 300;

            level.introduction = 
                "Shoot 5 asteroids.";

            level.detailedDescription =
                   "A tutorial that introduces you\nto the art of shooting rocks.";

            return level;
        }

        public static DifficultySetting NewLevel2()
        {
            // Level 2 is built from scratch rather than from level 1, so it keeps the default 375
            // slots and starts the rank-1 chain that levels 3–11 inherit.
            var level = new DifficultySetting();
            var fp = new FieldProperties();
            fp.MaxAsteroidSpeed = 10.0F;
            fp.Size = 500F;
            fp.NumAsteroids = 100;
            fp.NumStaticAsteroids = 0;
            fp.MissilePeriod = 3600.0F;
            fp.MissilePeriodFactor = 1.0F;
            level.fieldProps = fp;
            level.numAsteroidsGoal = 5;
            level.rank = 1;

            level.introduction = 
                "Shoot 5 asteroids.\n" + 
                "Asteroids break when shot.";

            level.detailedDescription = 
                "Another tutorial to introduce\nyou to the art of shooting rocks.";

            return level;
        }

        public static DifficultySetting NewLevel3()
        {
            // Each call builds a fresh instance through the constructor, so changing this level's
            // Field or StaticAsteroids never touches another returned level.
            var level = DifficultySetting.NewLevel2();            
            level.Field.Size = 750.0F;
            level.Field.NumAsteroids = 300;
            level.Field.NumStaticAsteroids = 1600;

            level.introduction = 
                "Shoot 5 coloured asteroids.\n" +
                "White asteroids are indestructible.\n" +
                "Don't waste your efforts on them.";

            level.detailedDescription = 
                "In this easy level, you will learn\n" +
                "there are things in the universe\n" +
                "you can't harm.";

            return level;
        }

        public static DifficultySetting NewLevel4()
        {
            var level = DifficultySetting.NewLevel3();
            // Raises the top asteroid speed from 10 to 80 and switches to the average power-up
            // setup. Levels 5–11 inherit both changes.
            level.Field.MaxAsteroidSpeed = 80.0F;
            level.Field.Size = 1000F;
            level.Field.NumStaticAsteroids = 1600;
            level.scoreBonus = 100000;
            level.powerupSetup = Powerup.averageSetup;
            
            level.introduction = 
                "Shoot 5 asteroids.\n" +
                "Fast-moving asteroids in this sector.";            
            
            level.detailedDescription = 
                "Easy level.\nTargets are moving fast, it's easier\n" +
                "to shoot them if you are moving too.";

            return level;
        }

        public static DifficultySetting NewLevel5()
        {
            var level = DifficultySetting.NewLevel4();            
            level.Field.NumStaticAsteroids = 2500;
            level.numAsteroidsGoal = 15;

            level.introduction = 
                "Shoot 15 asteroids.\n" +
                "More indestructible asteroids.";                                

            level.detailedDescription = 
                "The last easy level.\n" +
                "Enjoy it";

            return level;
        }

        public static DifficultySetting NewLevel6()
        {
            var level = DifficultySetting.NewLevel5();
            // The first solo level where mines detect the ship, after 30 seconds instead of 3600.
            level.Field.MissilePeriod = 30.0F;
            level.scoreBonus = 250000;

            level.powerupSetup = Powerup.expertSetup;

            level.introduction = 
                "This sector has mines.\nYou have 30s before they detect your ship.\n" +
                "Keep moving to avoid them.";

            level.detailedDescription = 
                "So far, you may have reached your\n" +
                "objectives remaining stationary.\n" +
                "This level has missiles chasing you,\n" +
                "so you'd better get moving!";

            return level;
        }

        public static DifficultySetting NewLevel7()
        {
            var level = DifficultySetting.NewLevel6();
            // NumAsteroids is already 100 from level 2, so the real change here is the goal, which
            // rises from 15 to 40.
            level.Field.NumAsteroids = 100;
            level.numAsteroidsGoal = 40;

            level.introduction = 
                "Shoot 40 asteroids.\n" +
                "Power-ups will help you achieve the objective.";        
                                
            level.detailedDescription = 
                "Many asteroids to shoot.\n" +
                "To be back in time for tea,\n" +
                "you should collect power-ups\n" +
                "that improve your gun.";

            return level;
        }

        public static DifficultySetting NewLevel8()
        {
            var level = DifficultySetting.NewLevel7();            
            level.Field.Size = 800F;
            level.Field.NumAsteroids = 100;
            level.scoreBonus = 1000000;
            level.powerupSetup = Powerup.expertSetup;

            level.introduction = "High density of indestructible asteroids.";
                            
            level.detailedDescription = 
                "Medium-difficulty level for those\n" +
                "who've learned to fly and\n" +
                "shoot at the same time.";

            return level;
        }

        public static DifficultySetting NewLevel9()
        {
            // Traced through the chain, level 9 ends with Size 800 (level 8), 100 asteroids, 2500
            // static asteroids (level 5), speed 80 (level 4), goal 40 (level 7), bonus 1,000,000,
            // the expert setup, rank 1, and the period 20 with factor 0.95 set here.
            var level = DifficultySetting.NewLevel8();
            level.Field.MissilePeriod = 20.0F;
            level.Field.MissilePeriodFactor = 0.95F; // Dangerous missiles.
            
            level.introduction = "You have 20s before mines detect your ship.";

            level.detailedDescription = 
                "First hard level that requires\n" +
                "you to master your ship.";

            return level;
        }

        public static DifficultySetting NewLevel10()
        {
            var level = DifficultySetting.NewLevel9();
            // Makes the indestructible asteroids larger, radius 16 instead of 12. This changes the
            // instance's own statAstProps, so levels 9 and below keep 12.
            level.StaticAsteroids.Radius = 16.0F;
            level.Field.NumStaticAsteroids = 2800;
            level.Field.NumAsteroids = 100;
            level.Field.MissilePeriodFactor = 0.925F; // Dangerous missiles.

            level.introduction =
                "Indestrutible asteroids, lots of mines...\n" +
                "What's not to like?";
            
            level.detailedDescription = "Another hard level.";

            return level;
        }

        public static DifficultySetting NewLevel11()
        {
            var level = DifficultySetting.NewLevel10();
            level.Field.NumStaticAsteroids = 3000;
            level.scoreBonus = 2000000;

            level.introduction = "It's been nice working with you.";
            level.detailedDescription = "The last level for mortals.";

            return level;
        }

        public static DifficultySetting NewLevelHell()
        {
            // Built from scratch rather than chained, so it shares none of the solo values. It
            // starts at rank 2 with only 20 movable asteroids but a goal of 500.
            var level = new DifficultySetting();
            var fp = new FieldProperties();
            fp.MaxAsteroidSpeed = 50.0F;
            fp.Size = 700F;
            fp.NumAsteroids = 20;
            fp.NumStaticAsteroids = 3000;
            fp.MissilePeriod = 15.0F;
            fp.MissilePeriodFactor = 0.9F; // Dangerous missiles.
            // statAstProps already exists at this point because the constructor created it. That
            // is why this line can run before fieldProps is assigned.
            level.StaticAsteroids.Radius = 16.0F;
            level.fieldProps = fp;
            level.numAsteroidsGoal = 500;
            level.scoreBonus = 10000000;
            level.rank = 2;

            level.introduction = "You are still here?!";

            level.detailedDescription = 
                "A level nobody can beat.\n" +
                "Seriously, 500 asteroids to shoot?!";

            return level;
        }

        /// <summary>
        /// Only 1–11 have their own case. Any other value, such as 0, a negative number or 12,
        /// falls to the default and returns NewLevelHell.
        /// </summary>
        public static DifficultySetting GetLevel(int n)
        {
            switch (n)
            {
                case 1: return NewLevel1();
                case 2: return NewLevel2();
                case 3: return NewLevel3();
                case 4: return NewLevel4();
                case 5: return NewLevel5();
                case 6: return NewLevel6();
                case 7: return NewLevel7();
                case 8: return NewLevel8();
                case 9: return NewLevel9();
                case 10: return NewLevel10();
                case 11: return NewLevel11();
                default: return NewLevelHell();
            }
        }

        public static DifficultySetting GetSuperHealthLevel()
        {
            // The same field, goal and rank as the hell level. Only the introduction changes, and
            // the hell detailed description is kept.
            var level = DifficultySetting.NewLevelHell();
            level.introduction = "Good luck";
            
            return level;
        }

        public static DifficultySetting NewCoopLevel1()
        {
            // Root of the co-op chain and of the deathmatch. Asteroids start with a top speed of 0
            // on a 2000-size field, and the rank is 1.
            var level = new DifficultySetting();
            var fp = new FieldProperties();
            
            fp.MaxAsteroidSpeed = 0.0F;
            fp.Size = 2000;
            fp.NumAsteroids = 100;
            fp.NumStaticAsteroids = 800;
            fp.MissilePeriod = 3600.0F; // No missiles for cowards.
            fp.MissilePeriodFactor = 1.0F;
            level.fieldProps = fp;
            level.rank = 1;
            level.numAsteroidsGoal = 40;
            level.powerupSetup = Powerup.coopSetup;

            level.introduction = "Let's get started...";
            return level;
        }

        public static DifficultySetting NewCoopLevel2()
        {
            var level = DifficultySetting.NewCoopLevel1();
            // Speed 40 and a bonus of 10,000 are inherited by every later co-op level and by the
            // deathmatch.
            level.Field.MaxAsteroidSpeed = 40.0F;
            level.scoreBonus = 10000;

            level.introduction = "Faster asteroids.";
            return level;
        }

        public static DifficultySetting NewCoopLevel3()
        {
            var level = DifficultySetting.NewCoopLevel2();
            // Brings mines into co-op, detecting after 60 seconds, then 45 in level 4 and 30 in
            // the hell level.
            level.Field.MissilePeriod = 60.0F;
            level.scoreBonus = 15000;
            level.powerupSetup = Powerup.expertSetup;

            level.introduction =
                "You have 60s before mines detect your ship.";

            return level;
        }

        public static DifficultySetting NewCoopLevel4()
        {
            var level = DifficultySetting.NewCoopLevel3();
            level.Field.MissilePeriod = 45.0F;
            level.Field.MissilePeriodFactor = 0.95F; // Dangerous missiles.

            level.introduction =
                "You have 45s before mines detect your ship.";

            return level;
        }

        public static DifficultySetting NewCoopLevel5()
        {
            var level = DifficultySetting.NewCoopLevel4();
            // Lowers the indestructible count from the inherited 800 to 600.
            level.Field.NumStaticAsteroids = 600;
            level.scoreBonus = 20000;
            level.powerupSetup = Powerup.expertSetup;

            level.introduction = "Lots of indestructible asteroids here.";
            return level;
        }

        public static DifficultySetting NewCoopLevelHell()
        {
            // Keeps level 4's missile factor of 0.95 through level 5, cuts the detection time to
            // 30 and raises the rank to 2.
            var level = DifficultySetting.NewCoopLevel5();
            level.Field.NumStaticAsteroids = 600;
            level.Field.MissilePeriod = 30.0F;
            level.rank = 2;
            level.scoreBonus = 30000;
            level.powerupSetup = Powerup.expertSetup;

            level.introduction = "Time to say goodbye.";
            return level;
        }

        /// <summary>
        /// Only 1–5 have their own case. Every other number returns NewCoopLevelHell.
        /// </summary>
        public static DifficultySetting GetCoopLevel(int n)
        {
            switch (n)
            {
                case 1: return NewCoopLevel1();
                case 2: return NewCoopLevel2();
                case 3: return NewCoopLevel3();
                case 4: return NewCoopLevel4();
                case 5: return NewCoopLevel5();
                default: return NewCoopLevelHell();
            }
        }

        public static DifficultySetting NewDeathmatch()
        {
            // Chains from co-op level 2, so it inherits the 3600 missile period, a goal of 40 and
            // rank 1. Only the field size, bonus, power-up setup and introduction change.
            var level = DifficultySetting.NewCoopLevel2();
            level.Field.Size = 500.0F;
            level.Field.MaxAsteroidSpeed = 40.0F;
            level.scoreBonus = 100000;
            level.powerupSetup = Powerup.deathMatchSetup;
            level.introduction = "Only one can win.";
            
            return level;
        }

        /// <summary>
        /// Rank is 0 for solo level 1, 1 for the chained solo and co-op levels and the deathmatch,
        /// and 2 for both hell levels.
        /// </summary>
        public int Rank { get { return rank; } }

        public AsteroidProperties DynamicAsteroids { get { return dynAstProps; } }

        public AsteroidProperties StaticAsteroids { get { return statAstProps; } }

        /// <summary>
        /// Factories change level values through this getter, for example level.Field.Size. The
        /// change lands in this instance's fieldProps.
        /// </summary>
        public FieldProperties Field { get { return fieldProps; } }

        public int NumAsteroidsGoal { get { return numAsteroidsGoal; } }

        public int ScoreBonus { get { return scoreBonus; } }

        public Powerup.Setup PowerupSetup { get { return powerupSetup; } }
        
        /// <summary>
        /// This is 300 for level 1 and 375 for every other level.
        /// </summary>
        public int NumAsteroidSlots { get { return numSlots; } }

        public string Introduction { get { return introduction; } }

        public string DetailedDescription { get { return detailedDescription; } }
    }
}
