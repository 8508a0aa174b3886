// Stand-in for PollinationSDK (client of a cloud job service): the plain data classes for accounts,
// projects, files, licences and job arguments, with JSON where the code saves them. Plain replacement, see README.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PollinationSDK
{
    /// <summary>A public account (user or organisation).</summary>
    public class AccountPublic
    {
        /// <summary>Account name, as used in paths such as owner/project.</summary>
        public string Name { get; set; }
    }

    /// <summary>The signed-in user's own account.</summary>
    public class UserPrivate
    {
        /// <summary>User id.</summary>
        public string Id { get; set; }

        /// <summary>Login name.</summary>
        public string Username { get; set; }

        /// <summary>Display name.</summary>
        public string Name { get; set; }

        /// <summary>E-mail address.</summary>
        public string Email { get; set; }
    }

    /// <summary>A project on the service: a folder of files and jobs owned by an account.</summary>
    public class Project
    {
        /// <summary>Project id.</summary>
        public string Id { get; set; }

        /// <summary>Project name.</summary>
        public string Name { get; set; }

        /// <summary>Owning account.</summary>
        public AccountPublic Owner { get; set; }

        /// <summary>Short path owner/name.</summary>
        public string Slug { get; set; }

        /// <summary>Project as JSON.</summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Json.Settings);
        }

        /// <summary>Project read from JSON.</summary>
        public static Project FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Project>(json, Json.Settings);
        }
    }

    /// <summary>Request body to create a project.</summary>
    public class ProjectCreate
    {
        /// <summary>Creates the request.</summary>
        public ProjectCreate(string name, string description = null, bool _public = true)
        {
            Name = name;
            Description = description;
            Public = _public;
        }

        /// <summary>Project name.</summary>
        public string Name { get; set; }

        /// <summary>Project description.</summary>
        public string Description { get; set; }

        /// <summary>Whether everyone may see the project.</summary>
        public bool Public { get; set; }
    }

    /// <summary>A recipe (by owner, name and tag) made available to a project.</summary>
    public class ProjectRecipeFilter
    {
        /// <summary>Creates the filter.</summary>
        public ProjectRecipeFilter(string owner, string name, string tag = null)
        {
            Owner = owner;
            Name = name;
            Tag = tag;
        }

        /// <summary>Recipe owner.</summary>
        public string Owner { get; set; }

        /// <summary>Recipe name.</summary>
        public string Name { get; set; }

        /// <summary>Recipe version tag; null for any.</summary>
        public string Tag { get; set; }
    }

    /// <summary>A file or folder in a project.</summary>
    public class FileMeta
    {
        /// <summary>Path of the file inside the project.</summary>
        public string Key { get; set; }

        /// <summary>File name.</summary>
        public string FileName { get; set; }

        /// <summary>"file" or "folder".</summary>
        public string FileType { get; set; }
    }

    /// <summary>A path in a project, used as a job's path argument.</summary>
    public class ProjectFolder
    {
        /// <summary>Creates the reference.</summary>
        public ProjectFolder(string source = null, string path = null)
        {
            Source = source;
            Path = path;
        }

        /// <summary>Where the path lives; null for the job's project.</summary>
        public string Source { get; set; }

        /// <summary>Path inside the project.</summary>
        public string Path { get; set; }
    }

    /// <summary>A named text value given to a job.</summary>
    public class JobArgument
    {
        /// <summary>Creates the argument.</summary>
        public JobArgument(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Input name.</summary>
        public string Name { get; set; }

        /// <summary>Value as text.</summary>
        public string Value { get; set; }
    }

    /// <summary>A named path given to a job.</summary>
    public class JobPathArgument
    {
        /// <summary>Creates the argument.</summary>
        public JobPathArgument(string name, ProjectFolder source)
        {
            Name = name;
            Source = source;
        }

        /// <summary>Input name.</summary>
        public string Name { get; set; }

        /// <summary>Where the path points.</summary>
        public ProjectFolder Source { get; set; }
    }

    /// <summary>Holds one value that is either a <typeparamref name="T1"/> or a <typeparamref name="T2"/>.</summary>
    public class AnyOf<T1, T2>
    {
        /// <summary>Wraps a value.</summary>
        public AnyOf(object obj)
        {
            Obj = obj;
        }

        /// <summary>The wrapped value.</summary>
        public object Obj { get; }

        /// <summary>Wraps a <typeparamref name="T1"/>.</summary>
        public static implicit operator AnyOf<T1, T2>(T1 value) => new AnyOf<T1, T2>(value);

        /// <summary>Wraps a <typeparamref name="T2"/>.</summary>
        public static implicit operator AnyOf<T1, T2>(T2 value) => new AnyOf<T1, T2>(value);

        /// <summary>Text of the wrapped value.</summary>
        public override string ToString() => Obj?.ToString();
    }

    /// <summary>A licence pool the user may take a licence from.</summary>
    public class LicensePoolPublic
    {
        /// <summary>Pool id.</summary>
        public string Id { get; set; }

        /// <summary>Id of the licence behind the pool.</summary>
        public string LicenseId { get; set; }

        /// <summary>Product the pool licenses.</summary>
        public string Product { get; set; }

        /// <summary>Pool description.</summary>
        public string Description { get; set; }

        /// <summary>Owning account.</summary>
        public AccountPublic Owner { get; set; }
    }

    /// <summary>The licence of a pool: its key and activation state.</summary>
    public class PoolLicense
    {
        /// <summary>Licence key.</summary>
        public string Key { get; set; }

        /// <summary>Whether the licence is revoked.</summary>
        public bool Revoked { get; set; }

        /// <summary>Whether the licence is suspended.</summary>
        public bool Suspended { get; set; }

        /// <summary>Activations in use.</summary>
        public int TotalActivations { get; set; }

        /// <summary>Activations allowed.</summary>
        public int AllowedActivations { get; set; }
    }

    /// <summary>JSON settings shared by the data classes (snake_case names, nulls left out).</summary>
    internal static class Json
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        };
    }
}
