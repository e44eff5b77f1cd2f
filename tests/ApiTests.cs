using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AsteroidHunter;
using Asteroids;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library's jobs through API.Api, built from the game's placeholder content as GameplayScreen builds it.
    /// </summary>
    public class ApiTests : IDisposable
    {
        /// <summary>
        /// A 30 fps step, so five frames make about 0.1667 s of game time.
        /// </summary>
        const float Frame = 1 / 30f;

        class DeviceGame : Game
        {
            public DeviceGame() { new GraphicsDeviceManager(this); }
        }

        /// <summary>
        /// One game and device serve every test. A single frame creates the graphics device before
        /// any content loads.
        /// </summary>
        static readonly Lazy<Game> game = new Lazy<Game>(() =>
        {
            var g = new DeviceGame();
            g.RunOneFrame();
            return g;
        });

        readonly List<Powerup.Kind> caught = new List<Powerup.Kind>();
        Score.CoopScoring coop;
        SpriteBatch batch;
        API.Api api;

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test's Api
        /// is killed when that test ends.
        /// </summary>
        public void Dispose()
        {
            if (api != null) api.Kill();
        }

        /// <summary>
        /// GameplayScreen's LoadContent and SetupAPI in normal mode: one ship of the ship selection per player (coop
        /// for one, deathmatch for two), all in the full viewport, and the field reset for the setting.
        /// </summary>
        void Start(DifficultySetting setting, int ships = 1)
        {
            GraphicsDevice device = game.Value.GraphicsDevice;
            var content = new ContentManager(game.Value.Services, "Content");
            // A game disposed by an earlier test shuts OpenAL down without MonoGame noticing;
            // loading the song, as the game does first, starts it again.
            content.Load<Microsoft.Xna.Framework.Media.Song>("Analogica-full_length_track");
            var selection = new ShipSelectionBase(content, device, content.Load<SpriteFont>("gamefont"));
            var lods = ApiTypes.loadModelLods(content, new[] { "asteroid02" });
            lods[0][0].model.Initialize(device);
            var engine = new AudioEngine(@"Content\AsteroidHunter.xgs");
            var soundBank = new SoundBank(engine, @"Content\Sound Bank.xsb");
            var waveBank = new WaveBank(engine, @"Content\Wave Bank.xwb");
            // Every ship gets the full viewport, its own player index in order from One, and a
            // ship made from the selection.
            var players = new API.Players(ships, device.Viewport, Enumerable.Repeat(device.Viewport, ships).ToArray(),
                Enumerable.Range(0, ships).Select(i => (PlayerIndex)i).ToArray(), Enumerable.Range(0, ships).Select(i => selection.MakeShip()).ToArray());
            var models = new API.Models(Enumerable.Repeat(selection.GetModel(), ships).ToArray(), content.Load<Model>(@"shipModels\cockpit"), lods,
                new[] { content.Load<Texture2D>("3215-diffuse") }, content.Load<Texture2D>("fireball"), content.Load<Texture2D>("red_circle"),
                content.Load<Texture2D>("scanner-gradient"), content.Load<Model>("missile"), content.Load<Model>("powerup"), new ApiTypes.PowerupColors(),
                content.Load<Texture2D>("radar"), content.Load<Texture2D>("spot"), content.Load<SpriteFont>("Capacitor"),
                content.Load<Texture2D>("explosion2"), soundBank, waveBank);
            // One-player coop scoring starts at level 1 with the level's goal, so tests can read
            // LeftToShoot and IsGameOver.
            coop = new Score.MultiplayerCoop(1, false);
            coop.RegisterStartLevel(1, setting.NumAsteroidsGoal);
            // One ship scores as coop. More ships score as a deathmatch with limits 10000 and 300.
            var score = ships == 1 ? API.ScoreReporter.NewCoop(coop) : API.ScoreReporter.NewDeathmatch(new Score.MultiplayerDeathMatch(ships, 10000, 300f));
            api = new API.Api(new Logger(), device, players, score, models, i => { },
                Enumerable.Repeat<ApiTypes.CollisionWarningHandler>(on => { }, ships).ToArray(),
                Enumerable.Repeat<ApiTypes.MissileWarningHandler>((dt, distance) => { }, ships).ToArray(), caught.Add);
            for (int i = 0; i < ships; i++)
                api.SetShipEventGenerator(i, new ShipSound(soundBank, waveBank, content.Load<SoundEffect>("lasershot"), content.Load<SoundEffect>("laser"), content.Load<SoundEffect>("tech_beeps_6")));
            api.ResetField(setting.Field, setting.Rank, setting.PowerupSetup, setting.DynamicAsteroids, setting.StaticAsteroids,
                setting.NumAsteroidSlots, false, 1f);
            var sky = new[] { "front", "back", "right", "left", "top", "bottom" }.Select(side => content.Load<Texture2D>(@"skyboxes\stars2\" + side)).ToArray();
            api.SetSkybox(new ApiTypes.SkyboxTextures { Front = sky[0], Back = sky[1], Right = sky[2], Left = sky[3], Top = sky[4], Bottom = sky[5] });
            batch = new SpriteBatch(device);
        }

        /// <summary>
        /// Returns the live field state on each read. Writing into its arrays changes what the next
        /// update simulates.
        /// </summary>
        Field.State Now { get { return api.field.Value; } }

        void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                api.UpdateAndRender(Frame, batch);
        }

        [Fact]
        public void AResetFieldHoldsWhatTheLevelAsksFor()
        {
            Start(DifficultySetting.GetLevel(3));
            Assert.Equal(300 * 9, api.NumDynamicAsteroids);   // 300 asteroids of rank 1, each good for 9 pieces
            Assert.Equal((375, 1600), (Now.asteroids.rank.Length, Now.static_asts.pos.Length));
            // Rookie powerups: 3 full shields, 2 fast fireballs, 4 fast cooldowns, 4 multiple fires, 2 large fires.
            Assert.Equal(new[] { 3, 2, 4, 4, 2 }, new[] { Powerup.Kind.FullShield, Powerup.Kind.FastFireball, Powerup.Kind.FastCoolDown,
                Powerup.Kind.MultipleFire, Powerup.Kind.LargeFire }.Select(kind => Now.powerups.Count(p => p.kind.Equals(kind))));
            Assert.Equal(new Vector3(750f), api.FieldSizeVector);
            Assert.Equal((Vector3.Zero, 1f), (Now.ships.Single().physx.pos, api.GetShipHealth(0)));

            // The next level of a super-health game is built in the background, keeps the ship's health
            // and has no full-shield powerups.
            var level2 = DifficultySetting.GetLevel(2);
            using (var done = new ManualResetEventSlim())
            {
                // Returns at once; done.Set runs when the new field is in place, and the wait
                // gives it 30 seconds.
                Assert.True(api.ResetFieldAsync(level2.Field, level2.Rank, level2.PowerupSetup, level2.DynamicAsteroids, level2.StaticAsteroids,
                    level2.NumAsteroidSlots, true, 3f, done.Set));
                Assert.True(done.Wait(30000));
            }
            Assert.Equal((100 * 9, 0, 500f), (api.NumDynamicAsteroids, Now.static_asts.pos.Length, Now.field_size));
            Assert.Equal(12, Now.powerups.Length);
            Assert.DoesNotContain(Now.powerups, p => p.kind.IsFullShield);
            Assert.Equal(1f, api.GetShipHealth(0));
        }

        [Fact]
        public void UpdatesMoveAsteroidsPowerupsAndShips()
        {
            Start(DifficultySetting.GetLevel(1));
            // Copied so the later comparison sees the old positions, even if updates write into
            // the same array.
            Vector3[] asteroids = (Vector3[])Now.asteroids.pos.Clone();
            Vector3[] powerups = Now.powerups.Select(p => p.physx.pos).ToArray();
            // Full throttle before the first update, so every frame moves the ship.
            api.ShipForward(0, 1f);
            Run(5);
            Assert.Equal(5 * Frame, Now.total_time, 4);
            // A random speed can be too small to move an asteroid by a float step in five frames.
            Assert.All(Enumerable.Range(0, asteroids.Length).Where(i => Now.asteroids.speed[i].Length() > 0.01f), i => Assert.NotEqual(asteroids[i], Now.asteroids.pos[i]));
            Assert.All(Enumerable.Range(0, powerups.Length), i => Assert.NotEqual(powerups[i], Now.powerups[i].physx.pos));
            Vector3 ship = Now.ships[0].physx.pos;
            Assert.True(ship.Z < -0.1f && ship.X == 0f && ship.Y == 0f, "the ship flies along its heading, -Z: " + ship);
        }

        [Fact]
        public void AShotBreaksTheAsteroidItFliesThrough()
        {
            Start(DifficultySetting.GetLevel(1));
            // An asteroid at rest straight ahead, which the shot passes between two frames.
            Now.asteroids.pos[0] = new Vector3(0f, 0f, -60f);
            Now.asteroids.speed[0] = Vector3.Zero;
            // The trigger is held for one frame and then released.
            api.Shoot(0, true);
            Run(1);
            api.Shoot(0, false);
            Run(5);
            // Rank -1 marks a free slot, so the hit asteroid is gone.
            Assert.Equal(-1, Now.asteroids.rank[0]);
            Assert.Equal(299, api.NumDynamicAsteroids);
            // The broken asteroid counts against the level's goal.
            Assert.Equal(4, coop.LeftToShoot);
        }

        [Fact]
        public void ACaughtPowerupArmsTheShip()
        {
            Start(DifficultySetting.GetLevel(1));
            int i = Array.FindIndex(Now.powerups, p => p.kind.IsFastFireball);
            Powerup.State powerup = Now.powerups[i];
            // Placed 3 units ahead of the ship and at rest, so the first update catches it.
            Now.powerups[i] = new Powerup.State(new HeavyObject.State(powerup.physx.props, new Vector3(0f, 0f, -3f), Vector3.Zero, Vector3.Zero, Vector3.Zero),
                0f, powerup.kind, powerup.radius, false);
            Run(1);
            Assert.Equal(new[] { Powerup.Kind.FastFireball }, caught);
            Assert.Equal(300, Now.ships[0].fast_fireballs_ammo);
            Assert.True(Now.powerups[i].hidden);
        }

        [Fact]
        public void AMissileFiredAtALockedShipHitsIt()
        {
            var setting = DifficultySetting.NewDeathmatch();
            // No asteroids, which could stop the missile or hit the target.
            setting.Field.NumAsteroids = setting.Field.NumStaticAsteroids = 0;
            Start(setting, ships: 2);
            Now.ships[0] = Ship.applyPowerup(Powerup.Kind.Missiles, Now.ships[0], null);
            // The target sits 60 units straight ahead of the shooter.
            Now.ships[1] = Ship.setPos(Now.ships[0].physx.pos + new Vector3(0f, 0f, -60f), Now.ships[1]);
            Vector3 target = Now.ships[1].physx.pos;
            // The loop ends at the first damage to the target, or after 150 frames (5 s).
            for (int frame = 0; frame < 150 && api.GetShipHealth(1) == 1f; frame++)
            {
                api.ShootMissile(0, true);   // held, as the game sends the trigger every frame
                Run(1);
                // By the third frame the missile lock must be on the target.
                if (frame == 2)
                    Assert.Equal(target, api.TryGetShipTarget(0).Value.physx.pos);
            }
            Assert.True(api.GetShipHealth(1) < 1f, "the blast damages the target");
            // The blast spares the shooter.
            Assert.Equal((1f, 2), (api.GetShipHealth(0), api.GetShipNumMissiles(0)));
        }

        [Fact]
        public void EachShipsScanAdvancesByTheFrameTime()
        {
            Start(DifficultySetting.NewDeathmatch(), ships: 2);
            api.SetScanMode(0, true);
            Run(3);
            // The scan's progress equals the time passed: three frames make 0.1 s.
            Assert.Equal(3 * Frame, ((ApiTypes.ScanMode.Scanning)api.scan_modes[0]).item, 4);
        }

        [Fact]
        public void ARespawnedShipAppearsClearOfEveryAsteroid()
        {
            Start(DifficultySetting.GetLevel(3));
            var field = Now;
            var ship = field.ships[0];
            var match = new Score.MultiplayerDeathMatch(1, 10000, 300f);
            // Respawning is random, so 2000 tries sample many spots. A result equal to the old
            // ship means no new spot and is dropped.
            var spots = Enumerable.Range(0, 2000).Select(n => Field.respawnShip(match, field, api.FieldSizeVector, 0, ship, null))
                .Where(respawned => respawned != ship).Select(respawned => new BoundingSphere(respawned.physx.pos, ship.props.radius)).ToArray();
            Assert.NotEmpty(spots);
            foreach (var asteroids in new[] { field.static_asts, field.asteroids })
                Assert.All(spots, spot => Assert.DoesNotContain(Enumerable.Range(0, asteroids.rank.Length), i => asteroids.rank[i] >= 0 && asteroids.bsph[i].Intersects(spot)));
        }

        [Fact]
        public void AShipHitHardEnoughDies()
        {
            Start(DifficultySetting.GetLevel(1));
            // 20 units ahead and closing at 100 per second, it reaches the ship in about six
            // frames.
            Now.asteroids.pos[0] = new Vector3(0f, 0f, -20f);
            Now.asteroids.speed[0] = new Vector3(0f, 0f, 100f);
            Assert.False(api.GetShipIsDead(0));
            Run(8);
            Assert.True(api.GetShipIsDead(0));
            Assert.True(api.GetShipHealth(0) < 0f);
            // With a single player, one death ends the coop game.
            Assert.True(coop.IsGameOver());
        }

        [Fact]
        public void AFrameRendersTheRadar()
        {
            Start(DifficultySetting.GetLevel(1));
            GraphicsDevice device = game.Value.GraphicsDevice;
            // Drawn off-screen at back-buffer size so the pixels can be read.
            var target = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            device.SetRenderTarget(target);
            device.Clear(Color.Black);
            api.UpdateAndRender(Frame, batch);
            // The target must be unbound before GetData reads it.
            device.SetRenderTarget(null);
            var pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            // The placeholder models and textures draw nothing to see: what shows is the radar's label.
            Assert.Contains(pixels, c => c.R > 40 && c.G > 40);
        }
    }
}
