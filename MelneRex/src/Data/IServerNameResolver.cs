namespace MelneRex.Data
{
    /// <summary>A utiility service which can resolve the database connection string to the 
    /// computer-specific server name.</summary>
    public interface IServerNameResolver
    {
        /// <summary>Database connection string being used.</summary>
        string ConnectionString { get; }
        /// <summary>Resolved database connection server name.</summary>
        string ServerName { get; }

    }
}
