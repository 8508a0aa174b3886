namespace Core.Data
{
    /// <summary>
    /// Option for new ID
    /// </summary>
    public enum NewIdOption
    {
        /// <summary>
        /// Ways to choose the ID given to a new object.
        /// </summary>
        GenerateNewID,
        ByDisplayName,
        ByDisplayNameAndID,
        /// <summary>
        /// A new identifier and a new display name, as for a fresh object.
        /// </summary>
        ForceNew,
        /// <summary>
        /// The stem of the current identifier with a new random part, for a copy of an object.
        /// </summary>
        AnotherNewId
    }
}
