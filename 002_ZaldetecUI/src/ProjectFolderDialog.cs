using System.Collections.Generic;
using PollinationSDK;
using PollinationSDK.Api;

namespace Zaldetec.UI
{
    /// <summary>
    /// Picks a folder or a file of a cloud project, starting at subFolder (null for the root);
    /// the result is null when closed without a choice.
    /// </summary>
    public class ProjectFolderDialog : CloudListDialog<FileMeta, FileMeta>
    {
        readonly Project _project;
        readonly bool _pickFolder;
        readonly bool _pickFile;

        public ProjectFolderDialog(Project project, string subFolder, bool pickFolder, bool pickFile)
            : base("Select a " + (pickFolder ? "folder" : "file"), "Name",
                  f => f.FileType == "folder" ? f.Key + "/" : f.Key)
        {
            _project = project;
            _pickFolder = pickFolder;
            _pickFile = pickFile;
            Open(subFolder);
        }

        void Open(string folder)
        {
            var path = string.IsNullOrEmpty(folder) ? null : new List<string> { folder };
            Load(() => new ArtifactsApi().ListArtifacts(_project.Owner.Name, _project.Name, path).Resources);
        }

        /// <summary>
        /// A folder is returned when folders are picked, otherwise opened; a file only when files
        /// are picked.
        /// </summary>
        protected override void OnPicked(FileMeta item)
        {
            var isFolder = item.FileType == "folder";
            if (isFolder ? _pickFolder : _pickFile)
                Close(item);
            else if (isFolder)
                Open(item.Key);
        }
    }
}
