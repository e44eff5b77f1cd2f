using static Asteroids.ApiTypes;

namespace AsteroidHunter
{
    /// <summary>
    /// Implements IReporter by discarding every error; nothing is stored or shown.
    /// </summary>
    class Logger : IReporter
    {
        public void reportError(string s)
        {
            // Error writing local log-file needn't be shown.
        }
    }
}
