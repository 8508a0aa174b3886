namespace Zaldetec.UI
{
    /// <summary>
    /// Small helpers for the dialogs; internal so that callers importing Core and Zaldetec.UI
    /// still find Core's Utility.
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Marks the title when the staging server is in use.
        /// </summary>
        public static string CheckDialogTitle(string title)
        {
            return LoginHelper.UseStagingServer ? $"{title} [Staging Server]" : title;
        }

        /// <summary>
        /// Opens a folder in the file explorer.
        /// </summary>
        public static void OpenFolder(string folderPath) => Core.Utility.OpenFolder(folderPath);
    }
}
