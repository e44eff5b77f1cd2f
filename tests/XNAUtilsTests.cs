/*
 * Tests for the XNAUtils circular queue and storage component, which share one lazily created Game
 * and run one at a time. Before any test, a module initializer points the native environment at an
 * OpenAL config that sends sound to a wave file. NewStorage gives each storage test a new data
 * folder and a game whose only component is the new storage. Storage IO completes through success
 * and error callbacks, which RunIO turns into a blocking call that returns the error or null.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;
using XNAUtils;
using XNAUtils.StorageComponent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One game for the whole run (MonoGame opens its window on the display that CI's Xvfb gives).
    /// </summary>
    public static class TestGame
    {
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// With no sound device, openal-soft writes the sound to a file. It reads the process
        /// environment, which Environment.SetEnvironmentVariable leaves alone, and only once, so
        /// this runs before any test.
        /// </summary>
        [ModuleInitializer]
        internal static void SoundToFile()
        {
            string config = Path.Combine(Directory.CreateTempSubdirectory().FullName, "alsoft.conf");
            // The config selects the wave driver and names an output file at the same path with a
            // .wav extension, inside a temporary folder of its own.
            File.WriteAllText(config, "[general]\ndrivers=wave\n[wave]\nfile=" + Path.ChangeExtension(config, "wav") + "\n");
            // An overwrite flag of 0 leaves in place any ALSOFT_CONF that is already set.
            setenv("ALSOFT_CONF", config, 0);
        }

        /// <summary>
        /// Lazy creates the Game on first use, after the module initializer has run, and every
        /// later access gets the same instance.
        /// </summary>
        static readonly Lazy<Game> game = new Lazy<Game>(() => new Game());

        public static Game Game { get { return game.Value; } }

        /// <summary>
        /// A storage component on the plain game, keeping its files in a fresh folder.
        /// </summary>
        public static StorageComponent NewStorage()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // Clearing the components removes the storages that earlier tests left on the shared
            // game.
            Game.Components.Clear();
            StorageComponent storage = new StorageComponent(Game);
            Game.Components.Add(storage);
            return storage;
        }
    }

    public class CircularQueueTests
    {
        [Fact]
        public void KeepsOrderAcrossGrowthAndRefusesToPickFromEmpty()
        {
            var q = CircularQueue.newQueue<int>(2);
            CircularQueue.add(q, 1);
            CircularQueue.add(q, 2);
            Assert.Equal(1, CircularQueue.pick(q));
            CircularQueue.add(q, 3);   // wraps around the end of the array
            CircularQueue.add(q, 4);   // full: grows
            CircularQueue.add(q, 5);
            // The picks must come back 2 to 5 in insertion order, so growth has to keep the
            // wrapped items in order from the head.
            Assert.Equal(new[] { 2, 3, 4, 5 }, new[] { CircularQueue.pick(q), CircularQueue.pick(q), CircularQueue.pick(q), CircularQueue.pick(q) });
            Assert.True(CircularQueue.isEmpty(q));
            // Assert.Throws needs the exact type System.Exception here.
            Assert.Throws<Exception>(() => CircularQueue.pick(q));
        }
    }

    public class StorageComponentTests
    {
        /// <summary>
        /// Blocks for up to 10 s until either callback fires. The error is stored before the event
        /// is set, so it is visible once Wait returns.
        /// </summary>
        static Exception RunIO(Action<Action, Action<Exception>> io)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                io(done.Set, e => { error = e; done.Set(); });
                Assert.True(done.Wait(10000));
            }
            return error;
        }

        [Fact]
        public void UserStorageKeepsContainersApartAndReportsMissingFiles()
        {
            var storage = TestGame.NewStorage();
            // IO before any storage has been requested fails with InvalidOperationException.
            Assert.IsType<InvalidOperationException>(RunIO((ok, err) => storage.DoUserStorageIO("a", "f", FileMode.Create, s => { }, ok, err)));
            storage.RequestUserStorage(PlayerIndex.Two);
            // The request is only granted on the next Update.
            Assert.False(storage.IsReady);
            storage.Update(new GameTime());
            Assert.True(storage.IsReady && storage.IsUserStorageEnabled);
            Assert.Null(RunIO((ok, err) => storage.DoUserStorageIO("a", "f", FileMode.Create, s => s.WriteByte(7), ok, err)));
            // The file written in container a can't be opened from container b.
            Assert.IsType<FileNotFoundException>(RunIO((ok, err) => storage.DoUserStorageIO("b", "f", FileMode.Open, s => { }, ok, err)));
            int read = -1;
            Assert.Null(RunIO((ok, err) => storage.DoUserStorageIO("a", "f", FileMode.Open, s => read = s.ReadByte(), ok, err)));
            Assert.Equal(7, read);
            storage.ResetUserStorage();
            Assert.False(storage.IsUserStorageEnabled);
        }

        [Fact]
        public void AFolderThatDisappearsIsLost()
        {
            var storage = TestGame.NewStorage();
            int lost = 0, acquired = 0;
            storage.TitleStorageLost += (s, e) => lost++;
            storage.TitleStorageAcquired += (s, e) => acquired++;
            storage.RequestTitleStorage();
            storage.Update(new GameTime());
            string folder = null;
            // The FileStream's name gives the title storage folder, which is then deleted from
            // outside the component.
            Assert.Null(RunIO((ok, err) => storage.DoTitleStorageIO("x", FileMode.Create, s => folder = Path.GetDirectoryName(s.Name), ok, err)));
            Directory.Delete(folder, true);
            Assert.IsType<DirectoryNotFoundException>(RunIO((ok, err) => storage.DoTitleStorageIO("x", FileMode.Open, s => { }, ok, err)));
            // The failed IO raises TitleStorageLost once and disables title storage. A new request
            // and Update acquire it again, which makes 2 acquisitions counting the first.
            Assert.Equal(1, lost);
            Assert.False(storage.IsTitleStorageEnabled);
            storage.RequestTitleStorage();
            storage.Update(new GameTime());
            Assert.Equal(2, acquired);
            Assert.True(storage.IsTitleStorageEnabled);
        }
    }
}
