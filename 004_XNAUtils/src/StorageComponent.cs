using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace XNAUtils.StorageComponent
{
    /// <summary>
    /// Title storage (shared by all players) and user storage (one player's) as folders of this
    /// machine, under the user's local application data, in a folder named after the program.
    /// A request is served at the next Update, which raises the Acquired event; IO runs one
    /// operation at a time, in order, off the game thread. A storage folder that disappears is
    /// lost: the next IO on it fails and raises the Lost event.
    /// </summary>
    public class StorageComponent : GameComponent
    {
        public event EventHandler TitleStorageAcquired;
        public event EventHandler UserStorageAcquired;
        public event EventHandler TitleStorageLost;
        public event EventHandler UserStorageLost;

        bool titleRequested;
        bool userRequested;
        PlayerIndex userPlayer;
        string titleFolder;
        string userFolder;
        Task lastIO = Task.CompletedTask;

        public StorageComponent(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Ready only means no request is waiting for Update. It does not mean any storage has been
        /// acquired.
        /// </summary>
        public bool IsReady { get { return !titleRequested && !userRequested; } }
        public bool IsTitleStorageEnabled { get { return titleFolder != null; } }
        public bool IsUserStorageEnabled { get { return userFolder != null; } }

        public void RequestTitleStorage()
        {
            titleRequested = true;
        }

        public void RequestUserStorage(PlayerIndex player)
        {
            userPlayer = player;
            userRequested = true;
        }

        public void ResetUserStorage()
        {
            userRequested = false;
            userFolder = null;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (titleRequested)
            {
                titleRequested = false;
                titleFolder = CreateFolder("Title");
                TitleStorageAcquired?.Invoke(this, EventArgs.Empty);
            }
            if (userRequested)
            {
                userRequested = false;
                // PlayerIndex.One is 0, so its folder is named Player1.
                userFolder = CreateFolder("Player" + ((int)userPlayer + 1));
                UserStorageAcquired?.Invoke(this, EventArgs.Empty);
            }
        }

        static string CreateFolder(string name)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // CreateDirectory also succeeds when the folder exists and returns it unchanged, so
            // acquiring again keeps earlier files.
            return Directory.CreateDirectory(Path.Combine(root, Assembly.GetEntryAssembly().GetName().Name, name)).FullName;
        }

        public void DoTitleStorageIO(string file, FileMode mode, Action<FileStream> io, Action onDone, Action<Exception> onError)
        {
            // The folder is read now, on the calling thread. A later ResetUserStorage or
            // re-acquire does not change which folder this request uses.
            string folder = titleFolder;
            // The check runs inside the queued task, so a lost or never-acquired folder reaches
            // onError, not the caller.
            Enqueue(() => { if (IsLost(folder, ref titleFolder, TitleStorageLost)) throw new DirectoryNotFoundException(folder); return folder; }, file, mode, io, onDone, onError);
        }

        public void DoUserStorageIO(string container, string file, FileMode mode, Action<FileStream> io, Action onDone, Action<Exception> onError)
        {
            string folder = userFolder;
            Enqueue(() => { if (IsLost(folder, ref userFolder, UserStorageLost)) throw new DirectoryNotFoundException(folder); return Directory.CreateDirectory(Path.Combine(folder, container)).FullName; }, file, mode, io, onDone, onError);
        }

        bool IsLost(string folder, ref string enabledFolder, EventHandler lost)
        {
            // Thrown inside the queued task, so it reaches onError like any IO failure.
            if (folder == null)
                throw new InvalidOperationException("Storage has not been acquired");
            if (Directory.Exists(folder))
                return false;
            // Only the folder still enabled is cleared and reported. Queued requests on a folder
            // that was already dropped or replaced fail without raising Lost again.
            if (enabledFolder == folder)
            {
                enabledFolder = null;
                lost?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        void Enqueue(Func<string> openFolder, string file, FileMode mode, Action<FileStream> io, Action onDone, Action<Exception> onError)
        {
            // Under the lock, two callers cannot chain onto the same lastIO, which keeps
            // operations one at a time and in order.
            lock (this)
            {
                // ContinueWith runs even if the previous task faulted. Every error is caught
                // below, so one failure never stops later operations.
                lastIO = lastIO.ContinueWith(previous =>
                {
                    Exception error = null;
                    try
                    {
                        // Open gets read access only. Every other mode gets read-write access.
                        FileAccess access = mode == FileMode.Open ? FileAccess.Read : FileAccess.ReadWrite;
                        using (FileStream stream = new FileStream(Path.Combine(openFolder(), file), mode, access))
                            io(stream);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    // The callbacks run on a pool thread, not the game thread. They run outside
                    // the try, so an exception thrown by onDone does not reach onError.
                    if (error == null)
                        onDone();
                    else
                        onError(error);
                });
            }
        }
    }
}
