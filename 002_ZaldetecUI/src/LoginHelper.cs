using System;
using System.Collections.Generic;
using Eto.Forms;
using PollinationSDK;

namespace Zaldetec.UI
{
    /// <summary>
    /// Signs the user in to the cloud service and tells which server and user are in use.
    /// </summary>
    public static class LoginHelper
    {
        /// <summary>
        /// Use the staging server instead of the production one.
        /// </summary>
        public static bool UseStagingServer { get; set; }

        /// <summary>
        /// Address of the service's web app on the server in use.
        /// </summary>
        public static string PollinationURL => UseStagingServer ?
            "https://app.staging.cloud-service.example" : "https://app.cloud-service.example";

        /// <summary>
        /// Lines telling the server and the signed-in user, for an About box.
        /// </summary>
        public static IEnumerable<string> GetLoginStatus()
        {
            yield return $"Server: {PollinationURL}";
            var user = Helper.CurrentUser;
            yield return user == null ? "Not signed in" : $"Signed in as: {user.Username}";
        }

        /// <summary>
        /// Signs the user in when nobody is, then runs the action; a failed sign-in is shown and
        /// the action is not run.
        /// </summary>
        public static void CheckIfLoggedIn(Action actionWhenSignedIn = null)
        {
            try
            {
                if (Helper.CurrentUser == null)
                    Helper.CurrentUser = Helper.SignIn(UseStagingServer);
            }
            catch (Exception ex)
            {
                Helper.Logger?.Error(ex, "Failed to sign in!");
                MessageBox.Show($"Failed to sign in!\n{ex.Message}", "Sign in", MessageBoxType.Error);
                return;
            }
            actionWhenSignedIn?.Invoke();
        }
    }
}
