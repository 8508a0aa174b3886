// Stand-in for PollinationSDK (client of a cloud job service): the static facade, the update check, the
// client exception and the empty namespaces the code imports. Plain replacement, see README.
using System;
using System.Threading.Tasks;
using PollinationSDK.Client;
using Serilog;

namespace PollinationSDK
{
    /// <summary>Static facade over the service: the signed-in user, the logger, projects and file transfer.</summary>
    public static class Helper
    {
        /// <summary>The signed-in user; null while nobody is signed in (always, here).</summary>
        public static UserPrivate CurrentUser { get; set; }

        /// <summary>Logger the client writes to (set by the host).</summary>
        public static ILogger Logger { get; set; }

        /// <summary>Signs a user in (on the staging server if asked) and returns the user: throws, the service cannot be reached.</summary>
        public static UserPrivate SignIn(bool staging)
        {
            throw Offline.Fail("sign in");
        }

        /// <summary>Gets a project by owner and name: the service cannot be reached, so this throws.</summary>
        public static Project GetAProject(string owner, string name)
        {
            throw Offline.Fail($"get project {owner}/{name}");
        }

        /// <summary>Downloads a project file into a folder and returns its local path: the task fails, no service.</summary>
        public static Task<string> DownloadArtifact(Project project, FileMeta file, string saveAsDir, Action<int> reportProgress)
        {
            return Task.FromException<string>(Offline.Fail($"download {file?.Key}"));
        }

        /// <summary>Uploads a folder to a project: the task fails, no service.</summary>
        public static Task<bool> UploadDirectoryAsync(Project project, string directory, Action<int> reportProgress)
        {
            return Task.FromException<bool>(Offline.Fail($"upload {directory}"));
        }
    }

    /// <summary>Update check of the plug-in against the service.</summary>
    public static class Utilities
    {
        /// <summary>Base address of the download page (a setting; nothing is fetched from it here).</summary>
        public static string DownloadServer { get; set; } = "https://downloads.invalid";

        /// <summary>Latest published version for a platform; null, as no version can be found without the service.</summary>
        public static Version GetLatestVersion(string platform)
        {
            Helper.Logger?.Information($"Update check for {platform}: the service cannot be reached.");
            return null;
        }

        /// <summary>Address of the latest installer for a platform, built from <see cref="DownloadServer"/>.</summary>
        public static string GetDownloadTheLatestVersionUrl(string platform)
        {
            return $"{DownloadServer.TrimEnd('/')}/{platform}/latest";
        }
    }

    /// <summary>Builds the error every service call reports.</summary>
    internal static class Offline
    {
        internal const string Message = "The cloud service cannot be reached: this build has no connection to it.";

        internal static ApiException Fail(string what)
        {
            Helper.Logger?.Warning($"{what}: {Message}");
            return new ApiException(503, Message);
        }
    }
}

namespace PollinationSDK.Client
{
    /// <summary>Error raised by a call to the service.</summary>
    public class ApiException : Exception
    {
        /// <summary>HTTP-like status code of the failure.</summary>
        public int ErrorCode { get; }

        /// <summary>Creates the error with a status code and a message.</summary>
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

// Namespaces the code imports without using a type from them.
namespace PollinationSDK.Model { internal static class Placeholder { } }
namespace PollinationSDK.Helpers { internal static class Placeholder { } }
namespace PollinationSDK.Enums { internal static class Placeholder { } }
namespace PollinationSDK.Functions.Oauth2 { internal static class Placeholder { } }
