// Stand-in for the licence client (Pollination.Key): a licence server that always refuses. Plain replacement, see README.
using Serilog;

namespace Pollination.Key
{
    /// <summary>Licence client: every check and activation is refused, as no licence server can be reached.</summary>
    public static class Key
    {
        /// <summary>The message given with every refusal.</summary>
        public const string RefusalMessage = "No valid licence: the licence server cannot be reached.";

        /// <summary>Logger the client writes its refusals to (set by the host).</summary>
        public static ILogger Logger { get; set; }

        /// <summary>Prepares the client; there is nothing to prepare, so it only logs.</summary>
        public static void SetupLexActivator()
        {
            Logger?.Information("Licence client set up (no licence server available).");
        }

        /// <summary>Checks the licence: always answers not licensed, with the reason in <paramref name="message"/>.</summary>
        public static bool CheckIfLicensed(ref string message, bool checkOnline)
        {
            message = RefusalMessage;
            Logger?.Information(message);
            return false;
        }

        /// <summary>Activates a licence key for a user: always fails.</summary>
        public static bool ActivateLicense(string key, string userId, string userName, out string errorMessage)
        {
            return ActivateLicense(key, userId, userName, null, out errorMessage);
        }

        /// <summary>Activates a licence key from a pool owner's pool for a user: always fails.</summary>
        public static bool ActivateLicense(string key, string userId, string userName, string poolOwner, out string errorMessage)
        {
            errorMessage = "Licence activation failed: the licence server cannot be reached.";
            Logger?.Information(errorMessage);
            return false;
        }

        /// <summary>Deactivates the licence on this machine; nothing is active, so nothing changes.</summary>
        public static void DeactivateLicense(bool releaseOnline)
        {
            Logger?.Information("Licence deactivated (none was active).");
        }
    }
}
