using Newtonsoft.Json;
using PollinationSDK.Wrapper;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core.Runner
{
    /// <summary>
    /// A simulation job kept with the model so its results can be loaded later: a cloud job or a local result folder.
    /// </summary>
    public class JobResultPackage
    {
        public string DisplayName { get; set; }
        public string Recipe { get; set; }
        public string JobDescription { get; set; }
        public bool IsCloudJob { get; set; }
        public string JobID { get; set; }
        public string CloudProjectOwner { get; set; }
        public string CloudProjectName { get; set; }
        public string SavedLocalPath { get; set; }
        public string SelectedRunID { get; set; }
        public List<RunInputAsset> RunInputAssets { get; set; } = new List<RunInputAsset>();
        public List<RunOutputAsset> RunOutputAssets { get; set; } = new List<RunOutputAsset>();

        public JobResultPackage()
        {
        }

        /// <summary>
        /// A cloud job keeps its project and id; a local job keeps its run folder, and the folder's entries are its outputs.
        /// </summary>
        public JobResultPackage(ScheduledJobInfo job)
        {
            IsCloudJob = job.IsCloudJob;
            JobID = job.JobID;
            if (IsCloudJob)
            {
                CloudProjectOwner = job.Project?.Owner?.Name;
                CloudProjectName = job.Project?.Name;
                DisplayName = $"{CloudProjectOwner}/{CloudProjectName}/{JobID}";
                return;
            }

            var run = job.GetRunInfo(0);
            SavedLocalPath = run.LocalRunFolder;
            SelectedRunID = run.RunID;
            DisplayName = run.RunID;
            // The run's hbjson models are its inputs; the other entries are its outputs.
            var entries = Directory.EnumerateFileSystemEntries(run.LocalRunFolder).Select(Path.GetFileName).OrderBy(n => n).ToList();
            bool IsModel(string n) => Path.GetExtension(n).ToLowerInvariant() == ".hbjson";
            RunInputAssets = entries.Where(IsModel).Select(n => new RunInputAsset { Name = n }).ToList();
            RunOutputAssets = entries.Where(n => !IsModel(n)).Select(n => new RunOutputAsset { AliasName = n }).ToList();
        }

        /// <summary>
        /// The package as JSON, as it is saved with the document.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// A package read back from its JSON.
        /// </summary>
        public static JobResultPackage FromJson(string json) => JsonConvert.DeserializeObject<JobResultPackage>(json);
    }
}
