// Stand-in for PollinationSDK (client of a cloud job service): the service APIs. Every call reports that
// the service cannot be reached; no network access is attempted. Plain replacement, see README.
using System.Collections.Generic;

namespace PollinationSDK
{
    /// <summary>A recipe as listed by the service.</summary>
    public class RecipePublic
    {
        /// <summary>Owning account.</summary>
        public AccountPublic Owner { get; set; }

        /// <summary>Recipe name.</summary>
        public string Name { get; set; }

        /// <summary>Newest version tag.</summary>
        public string LatestTag { get; set; }
    }

    /// <summary>One page of recipes.</summary>
    public class RecipePublicList
    {
        /// <summary>The recipes.</summary>
        public List<RecipePublic> Resources { get; set; } = new List<RecipePublic>();
    }

    /// <summary>A recipe version with its manifest.</summary>
    public class RecipePackage
    {
        /// <summary>Version tag.</summary>
        public string Tag { get; set; }

        /// <summary>The recipe definition.</summary>
        public RecipeInterface Manifest { get; set; }
    }

    /// <summary>One page of projects.</summary>
    public class ProjectList
    {
        /// <summary>The projects.</summary>
        public List<Project> Resources { get; set; } = new List<Project>();
    }

    /// <summary>The files and folders at one path of a project.</summary>
    public class FileMetaList
    {
        /// <summary>The files and folders.</summary>
        public List<FileMeta> Resources { get; set; } = new List<FileMeta>();
    }

    /// <summary>A job scheduled on a project.</summary>
    public class CloudJob
    {
        /// <summary>Job id.</summary>
        public string Id { get; set; }

        /// <summary>Job status, such as Running or Completed.</summary>
        public string Status { get; set; }
    }

    /// <summary>One page of jobs.</summary>
    public class CloudJobList
    {
        /// <summary>The jobs.</summary>
        public List<CloudJob> Resources { get; set; } = new List<CloudJob>();
    }

    /// <summary>One page of licence pools.</summary>
    public class LicensePoolList
    {
        /// <summary>The pools.</summary>
        public List<LicensePoolPublic> Resources { get; set; } = new List<LicensePoolPublic>();
    }
}

namespace PollinationSDK.Api
{
    /// <summary>Projects on the service.</summary>
    public class ProjectsApi
    {
        /// <summary>Gets a project: throws, the service cannot be reached.</summary>
        public Project GetProject(string owner, string name)
        {
            throw Offline.Fail($"get project {owner}/{name}");
        }

        /// <summary>Lists the projects, of the given owners or all: throws, the service cannot be reached.</summary>
        public ProjectList ListProjects(List<string> owner = null)
        {
            throw Offline.Fail("list projects");
        }

        /// <summary>Creates a project and returns its id: throws, the service cannot be reached.</summary>
        public string CreateProject(string owner, ProjectCreate projectCreate)
        {
            throw Offline.Fail($"create project {owner}/{projectCreate?.Name}");
        }

        /// <summary>Makes a recipe available to a project: throws, the service cannot be reached.</summary>
        public ProjectRecipeFilter CreateProjectRecipeFilter(string owner, string name, ProjectRecipeFilter filter)
        {
            throw Offline.Fail($"add recipe {filter?.Owner}/{filter?.Name} to {owner}/{name}");
        }
    }

    /// <summary>Files of the projects on the service.</summary>
    public class ArtifactsApi
    {
        /// <summary>Lists the files and folders at a path of a project: throws, the service cannot be reached.</summary>
        public FileMetaList ListArtifacts(string owner, string name, List<string> path = null)
        {
            throw Offline.Fail($"list files of {owner}/{name}");
        }
    }

    /// <summary>Jobs of the projects on the service.</summary>
    public class JobsApi
    {
        /// <summary>Lists the jobs of a project: throws, the service cannot be reached.</summary>
        public CloudJobList ListJobs(string owner, string name)
        {
            throw Offline.Fail($"list jobs of {owner}/{name}");
        }
    }

    /// <summary>Recipes on the service.</summary>
    public class RecipesApi
    {
        /// <summary>Lists recipes: throws, the service cannot be reached.</summary>
        public RecipePublicList ListRecipes(List<string> search = null, List<string> name = null, List<string> owner = null,
            bool? _public = null, List<string> permissions = null, List<string> keyword = null, string sortBy = null,
            string sortOrder = null, int? page = null, int? perPage = null)
        {
            throw Offline.Fail("list recipes");
        }

        /// <summary>Gets a recipe: throws, the service cannot be reached.</summary>
        public RecipePublic GetRecipe(string owner, string name)
        {
            throw Offline.Fail($"get recipe {owner}/{name}");
        }

        /// <summary>Gets one version of a recipe: throws, the service cannot be reached.</summary>
        public RecipePackage GetRecipeByTag(string owner, string name, string tag)
        {
            throw Offline.Fail($"get recipe {owner}/{name}:{tag}");
        }
    }

    /// <summary>Licence pools on the service.</summary>
    public class LicensesApi
    {
        /// <summary>Lists the pools open to the user: throws, the service cannot be reached.</summary>
        public LicensePoolList GetAvailablePools(List<string> owner = null)
        {
            throw Offline.Fail("list licence pools");
        }

        /// <summary>Gets the licence of a pool: throws, the service cannot be reached.</summary>
        public PoolLicense GetPoolLicense(string poolId)
        {
            throw Offline.Fail($"get licence of pool {poolId}");
        }
    }
}
