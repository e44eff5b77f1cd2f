using System;
using System.Linq;
using System.Reflection;
using AsteroidHunter;
using Asteroids;
using GameStateManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameTests;

namespace Tests
{
    /// <summary>
    /// Coop and deathmatch, full-game entries of the main menu: each test starts the game as
    /// GameTests does and sets the stand-in to the full game by its own call. Pads are given per
    /// player index; the game's state is reached through GameplayScreen's private fields.
    /// </summary>
    public class MultiplayerTests : IDisposable
    {
        public MultiplayerTests()
        {
            Guide.IsTrialMode = false;
        }

        public void Dispose()
        {
            Guide.IsTrialMode = true;
        }

        static GamePadState Pad(Buttons buttons)
        {
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(buttons), new GamePadDPad());
        }

        /// <summary>
        /// One frame's input to the top screen: pad i holds buttons[i], the pads after them are
        /// unplugged.
        /// </summary>
        static void Pads(GameStateManagementGame game, params Buttons[] buttons)
        {
            var input = new InputState();
            for (int i = 0; i < buttons.Length; i++)
                input.CurrentGamePadStates[i] = Pad(buttons[i]);
            Top(game).HandleInput(input);
        }

        static T Private<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Opens the main menu's entry (1 coop, 2 deathmatch), the pads 0 to players-1 join and get
        /// ready, and the match runs.
        /// </summary>
        static GameplayScreen StartMatch(GameStateManagementGame game, int entry, int players)
        {
            for (int i = 0; i < entry; i++)
                Press(game, Keys.Down);
            Press(game, Keys.Enter);
            Pads(game, Enumerable.Repeat(Buttons.Start, players).ToArray());
            Pads(game, Enumerable.Repeat(Buttons.A, players).ToArray());
            TickUntil(game, () => Top(game) is GameplayScreen && Top(game).ScreenState == ScreenState.Active);
            return Assert.IsType<GameplayScreen>(Top(game));
        }

        /// <summary>
        /// Moves ship 'shooter' (facing -Z, as ships start) to a spot with no asteroid near the 450
        /// ahead of it, and returns the point there that its fireballs reach (they leave 1.5 below
        /// the ship). A fireball meets nothing in its first frame's flight, which 450 is beyond.
        /// </summary>
        static Vector3 ClearShot(Field.State field, int shooter)
        {
            Ship.State ship = field.ships[shooter];
            var rocks = field.static_asts.pos.Concat(field.asteroids.pos).ToArray();
            Vector3 from = Enumerable.Range(0, 400).Select(i => new Vector3(i % 20 * 30f - 300f, i / 20 * 30f - 300f, 225f))
                .First(p => rocks.All(rock => Vector3.Distance(rock, p - MathHelper.Clamp(p.Z - rock.Z, -10f, 460f) * Vector3.UnitZ) > 40f));
            field.ships[shooter] = Ship.setPos(from, ship);
            return from - 450f * Vector3.UnitZ - 1.5f * ship.up;
        }

        /// <summary>
        /// Captures the back buffer after everything else has drawn, on the frame it is asked to.
        /// </summary>
        class Snapshot : DrawableGameComponent
        {
            public Color[] Pixels;

            public Snapshot(Game game) : base(game)
            {
                DrawOrder = int.MaxValue;
                game.Components.Add(this);
            }

            public override void Draw(GameTime gameTime)
            {
                if (Pixels != null) return;
                Pixels = new Color[GraphicsDevice.PresentationParameters.BackBufferWidth * GraphicsDevice.PresentationParameters.BackBufferHeight];
                GraphicsDevice.GetBackBufferData(Pixels);
            }

            public int Count(Rectangle area, Func<Color, bool> kind)
            {
                int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
                return Enumerable.Range(area.Top, area.Height).Sum(y => Enumerable.Range(area.Left, area.Width).Count(x => kind(Pixels[y * width + x])));
            }
        }

        [Fact]
        public void TheLobbyJoinsPadsToShipsAndControlsAndStartsWhenTheOthersAreReadyOrEmpty()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                Press(game, Keys.Down);
                Press(game, Keys.Enter);
                Assert.IsType<MultiplayerStartScreen>(Top(game));
                // The controlling player joined at once; leaving closes the lobby.
                Pads(game, Buttons.Back);
                TickUntil(game, () => Top(game) is MainMenuScreen);
                Assert.IsType<MainMenuScreen>(Top(game));

                Press(game, Keys.Enter);
                Pads(game, Buttons.A);
                for (int i = 0; i < 5; i++)
                    game.Tick();
                Assert.IsType<MultiplayerStartScreen>(Top(game));   // one ready player is no match
                Pads(game, Buttons.Back);                           // and is no longer ready
                Pads(game, 0, Buttons.Start, Buttons.Start, Buttons.Start);
                Pads(game, 0, Buttons.DPadRight, Buttons.X);   // pad 1 picks the second ship, pad 2 opens its controls
                Pads(game, 0, 0, Buttons.Start);                // and swaps its sticks
                var unplug = new InputState();
                unplug.LastGamePadStates[3] = Pad(0);
                Top(game).HandleInput(unplug);                  // pad 3 is unplugged and leaves
                Pads(game, 0, Buttons.A, Buttons.A);
                for (int i = 0; i < 5; i++)
                    game.Tick();
                Assert.IsType<MultiplayerStartScreen>(Top(game));   // pad 0 is choosing its ship
                Pads(game, Buttons.A);
                TickUntil(game, () => Top(game) is GameplayScreen);

                var screen = Assert.IsType<GameplayScreen>(Top(game));
                Assert.True(screen.IsCoop());
                Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(screen.IsSlotActive));
                var ships = Private<ApiTypes.ShipProperties[]>(screen, "shipProperties");
                Assert.Equal(new[] { 200f, 300f, 200f }, ships.Take(3).Select(ship => ship.MaxSpeed));
                Assert.Equal(ReticleType.ShapeV, Private<ReticleType[]>(screen, "reticleTypes")[1]);
                var thumbs = Private<ThumbControlSchemes[]>(screen, "thumbControls");
                Assert.Equal(OptionsMenuScreen.thumbControl, thumbs[0]);
                Assert.NotEqual(OptionsMenuScreen.thumbControl, thumbs[2]);
            }
        }

        [Fact]
        public void DeathmatchKillsScoreAndTheScoreOrTimeLimitEndsTheMatchWithThePlacings()
        {
            foreach (bool byTime in new[] { false, true })
                using (var game = AtMainMenu(NewGame()))
                {
                    var screen = StartMatch(game, 2, 2);
                    Assert.True(screen.IsDeathMatch());
                    var api = Private<API.Api>(screen, "api");
                    var match = Private<Score.MultiplayerDeathMatch>(screen, "deathMatchScoring");
                    Score.DeathMatchScoring scoring = match;
                    Assert.Equal(new Rectangle(640, 0, 640, 720), api.GetViewport(1).Bounds);

                    // Player 2 shoots player 1, whose shield is nearly gone: a kill.
                    var field = api.field.Value;
                    field.ships[0] = Ship.setPos(ClearShot(field, 1), field.ships[0]);
                    field.ships[0].item_health = 0.05f;
                    if (!byTime)
                        match.scores[1] = match.score_limit - 1100;
                    Pads(game, 0, Buttons.A);
                    TickUntil(game, () => api.GetShipIsDead(0));
                    Pads(game, 0, 0);
                    Assert.Equal((0, byTime ? 1100 : match.score_limit), (screen.GetScore(0), screen.GetScore(1)));
                    if (byTime)
                    {
                        Assert.False(scoring.IsScoreLimitReached() || scoring.IsTimeOver());
                        match.running_time = match.time_limit - 0.5f;
                        TickUntil(game, scoring.IsTimeOver);
                    }

                    var snapshot = new Snapshot(game);
                    game.Tick();
                    Func<Color, bool> gold = c => c.R > 100 && c.B < c.R / 3 && c.G > c.R / 2;
                    Func<Color, bool> silver = c => c.R > 100 && Math.Abs(c.R - c.G) < 20 && Math.Abs(c.R - c.B) < 20;
                    Assert.NotEqual(0, snapshot.Count(api.GetViewport(1).Bounds, gold));   // 1st
                    Assert.Equal(0, snapshot.Count(api.GetViewport(0).Bounds, gold));
                    Assert.NotEqual(0, snapshot.Count(api.GetViewport(0).Bounds, silver));   // 2nd
                    Press(game, Keys.Enter);
                    Assert.IsType<MainMenuScreen>(Top(game));
                }
        }

        [Fact]
        public void CoopSharesOneFieldInFourQuadrantsScoresTogetherCompletesLevelsAndEndsWhenEveryShipIsLost()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var screen = StartMatch(game, 1, 4);
                var api = Private<API.Api>(screen, "api");
                var coop = Private<Score.CoopScoring>(screen, "coopScoring");
                Assert.Equal(new[] { new Rectangle(0, 0, 640, 360), new Rectangle(640, 0, 640, 360), new Rectangle(0, 360, 640, 360), new Rectangle(640, 360, 640, 360) },
                    Enumerable.Range(0, 4).Select(i => api.GetViewport(i).Bounds));
                var field = api.field.Value;
                Assert.Equal(4, field.ships.Length);

                // Player 4 breaks an asteroid: one off the goal, for the whole team.
                int goal = coop.LeftToShoot;
                int rock = Array.FindIndex(field.asteroids.rank, rank => rank >= 0);
                field.asteroids.pos[rock] = ClearShot(field, 3);
                field.asteroids.speed[rock] = Vector3.Zero;
                Pads(game, 0, 0, 0, Buttons.A);
                game.Tick();
                Pads(game, 0, 0, 0, 0);
                TickUntil(game, () => screen.GetCoopScore() > 0);
                Assert.Equal((100, goal - 1), (screen.GetCoopScore(), coop.LeftToShoot));

                // The rest of the goal, as the field would report it, completes the level.
                while (coop.LeftToShoot > 0)
                    coop.RegisterAsteroid(1f);
                TickUntil(game, () => Private<int>(screen, "currentLevel") == 2 && Top(game) == screen);
                Assert.Equal(DifficultySetting.GetCoopLevel(2).NumAsteroidsGoal, coop.LeftToShoot);

                // Each ship rams an indestructible asteroid; the game is over once all are lost.
                field = api.field.Value;
                for (int i = 0; i < 4; i++)
                {
                    var ship = field.ships[i].physx;
                    field.ships[i].item_physx = new HeavyObject.State(ship.props, field.static_asts.pos[i] + (field.static_asts.radius[i] + 1f) * Vector3.UnitZ, -300f * Vector3.UnitZ, ship.impulses, ship.force);
                }
                TickUntil(game, coop.IsGameOver);
                TickUntil(game, () => Private<string>(screen, "deadText") != null);
                Assert.Equal("...", Private<string>(screen, "deadText"));   // a low score's comment
                Press(game, Keys.Enter);
                Assert.IsType<MainMenuScreen>(Top(game));
            }
        }

        [Fact]
        public void AnUnpluggedPadPausesTheMatchAndThePauseMenuResumesItOrReturnsToTheMainMenu()
        {
            using (var game = AtMainMenu(NewGame()))
            {
                var screen = StartMatch(game, 1, 2);
                var api = Private<API.Api>(screen, "api");
                var unplugged = new InputState();
                unplugged.GamePadWasConnected[1] = true;
                screen.HandleInput(unplugged);
                TickUntil(game, () => Top(game) is PauseMenuScreen && Top(game).ScreenState == ScreenState.Active);
                float time = api.field.Value.total_time;
                for (int i = 0; i < 3; i++)
                    game.Tick();
                Assert.Equal(time, api.field.Value.total_time);
                Press(game, Keys.Enter);   // Resume game
                Assert.Same(screen, Top(game));
                TickUntil(game, () => api.field.Value.total_time > time);
                Assert.True(api.field.Value.total_time > time);

                Press(game, Keys.Escape);
                Press(game, Keys.Down);
                Press(game, Keys.Enter);   // Return to main menu
                Press(game, Keys.Enter);   // Really quit
                TickUntil(game, () => Top(game) is MainMenuScreen);
                Assert.Equal(new[] { typeof(BackgroundScreen), typeof(MainMenuScreen) }, game.ScreenManager.GetScreens().Select(s => s.GetType()));
                Assert.True(api.thread_stop.contents);   // the match's physics thread has ended
            }
        }
    }
}
