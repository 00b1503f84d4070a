using System;
using System.Data;

namespace MelneRex.Data
{
    /// <summary>Defines the public members of the data connection class on-top of Ado.NET
    /// System.Data.</summary>
    public interface IQuery : IDisposable
    {
        /// <summary>Value representing the result of any query that was executed.</summary>
        QueryResult Result { get; }
        /// <summary>Collection of parameters provided as part of the query.</summary>
        IDataParameterCollection Parameters { get; }

        /// <summary>Adds a parameter suitable for the object provider whether that
        /// be Microsoft or Mysql the appropriate object will be created based on the settings 
        /// given via the connect method.</summary>
        IDbDataParameter AddParameter(string name, object value, DbType type, ParameterDirection direction = ParameterDirection.Input,
            int? size = null);

        /// <summary>Executes the structured query language statement returning a query result as a table.</summary>
        QueryTableResult ExecuteTable();

        /// <summary>Executes the structured query language statement returning a result as a scalar value.</summary>
        QueryResult ExecuteScalar();

        /// <summary>Executes the provided structures query language statement.</summary>
        QueryResult ExecuteVoid();

        /// <summary>Executes the provided structured query language statement.</summary>
        IDataReader ExecuteReader();
    }
}
