// Stand-in for PollinationSDK (client of a cloud job service): jobs and runs, cloud or from a local
// result folder. Cloud look-ups report that the service cannot be reached. Plain replacement, see README.
using System.Collections.Generic;
using System.IO;

namespace PollinationSDK.Wrapper
{
    /// <summary>A job scheduled on the service, or a local result folder seen as a one-run job.</summary>
    public class ScheduledJobInfo
    {
        /// <summary>A cloud job of a project.</summary>
        public ScheduledJobInfo(Project project, string jobId)
        {
            Project = project;
            JobID = jobId;
        }

        /// <summary>A local job made of one run.</summary>
        public ScheduledJobInfo(RunInfo localRun)
        {
            LocalRun = localRun;
            JobID = localRun?.RunID;
        }

        /// <summary>Project of a cloud job; null for a local one.</summary>
        public Project Project { get; }

        /// <summary>Job id (the run id for a local job).</summary>
        public string JobID { get; }

        /// <summary>The run of a local job; null for a cloud one.</summary>
        public RunInfo LocalRun { get; }

        /// <summary>Whether the job lives on the service.</summary>
        public bool IsCloudJob => LocalRun == null;

        /// <summary>The run at an index: the local run for index 0 of a local job; cloud runs throw (no service).</summary>
        public RunInfo GetRunInfo(int index)
        {
            if (!IsCloudJob && index == 0)
            {
                return LocalRun;
            }
            if (!IsCloudJob)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index), "A local job has one run.");
            }
            throw Offline.Fail($"get run {index} of job {JobID}");
        }

        /// <summary>All runs: the local run of a local job; cloud runs throw (no service).</summary>
        public List<RunInfo> GetRunInfos()
        {
            return IsCloudJob ? throw Offline.Fail($"list runs of job {JobID}") : new List<RunInfo> { LocalRun };
        }
    }

    /// <summary>One run of a job.</summary>
    public class RunInfo
    {
        /// <summary>Run id.</summary>
        public string RunID { get; set; }

        /// <summary>Folder holding a local run's files; null for a cloud run.</summary>
        public string LocalRunFolder { get; set; }

        /// <summary>A run read from a local result folder; its id is the folder name.</summary>
        public static RunInfo LoadFromLocalFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException($"Run folder not found: {folder}");
            }
            var full = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return new RunInfo { RunID = Path.GetFileName(full), LocalRunFolder = full };
        }
    }

    /// <summary>An input of a run that can be loaded back.</summary>
    public class RunInputAsset
    {
        /// <summary>Input name.</summary>
        public string Name { get; set; }
    }

    /// <summary>An output of a run that can be loaded.</summary>
    public class RunOutputAsset
    {
        /// <summary>Output name on the platform.</summary>
        public string AliasName { get; set; }
    }
}
