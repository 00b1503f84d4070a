namespace MelneRex.Data
{
    /// <summary>This enumerated value defines the possible types of results expected 
    /// from executing a query.</summary>
    public enum ResultType
    {
        /// <summary>Scalar type queries return a single answer.</summary>
        Scalar,
        /// <summary>Table type queries return a whole data-table with many rows and columns.</summary>
        Table,
        /// <summary>The query returns no result, only success or failure.</summary>
        None
    }
}
