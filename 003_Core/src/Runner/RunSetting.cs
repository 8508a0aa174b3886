namespace Core.Runner
{
    /// <summary>
    /// Folders a simulation run uses: the simulation tools' root folder and the folder runs are written to.
    /// </summary>
    public class RunSetting
    {
        /// <summary>
        /// Root folder of the simulation tools.
        /// </summary>
        public string LBTFolder { get; set; }

        /// <summary>
        /// Folder the runs are written to.
        /// </summary>
        public string RunFolder { get; set; }
    }
}
