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
        ByDisplayNameAndID
    }
}
