using System;
using System.Data;

namespace MelneRex.Data
{
    /// <summary>
    /// Wraps one command. Each Execute call takes a new connection from the factory. After Dispose,
    /// Parameters and every Execute method fail because Command is null.
    /// </summary>
    public class Query : IQuery, IDisposable
    {
        #region members

        private bool _Disposed;
        private IDbConnectionFactory _Factory;
        private IDbDataParameter _ReturnValue;

        #endregion

        #region constructors

        public Query(IDbConnectionFactory factory, string commandText, CommandType commandType,
            int? commandTimeout = null)
        {
            _Initialize(factory, commandText, commandType, commandTimeout);
        }

        public Query(IDbConnectionFactory factory, string commandText)
        {
            _Initialize(factory, commandText, CommandType.Text, null);
        }

        #endregion

        #region properties

        protected IDbCommand Command { get; private set; }
        public QueryResult Result { get; private set; }
        public IDataParameterCollection Parameters { get { return Command.Parameters; } }

        #endregion


        #region IDisposable

        /// <summary>
        ///   Gets the Disposed state of this object.
        /// </summary>
        /// <remarks>
        ///   The Disposed Property is thread-safe
        /// </remarks>
        /// <value> <c>true</c> if disposed; otherwise, <c>false</c> . </value>
        protected bool Disposed
        {
            get
            {
                lock (this)
                {
                    return _Disposed;
                }
            }
        }

        /// <summary>
        ///   Disposes this instance.
        /// </summary>
        /// <remarks>
        ///   Dispose is thread-safe
        /// </remarks>
        public void Dispose()
        {
            lock (this)
            {
                // A second Dispose call does nothing.
                if (_Disposed || Command == null) return;

                var command = Command;
                Command = null;

                // With ExecuteReader this closes the connection the reader is still using. Finish
                // with the reader before disposing the query, as the nested usings in
                // ServerNameResolver do.
                _DisposeOfConnection(command.Connection);
                _DisposeOfCommand(command);

                _Disposed = true;
            }
        }

        #endregion

        /// <summary>
        ///  Adds a parameter to this queries parameter collection
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="value">The value of the parameter</param>
        /// <param name="type">The type of the parameter</param>
        /// <param name="direction">The direction of the paramater, input, output or input/output, pr return value</param>
        /// <param name="size">The size of the parameter, if null the database default is used.</param>
        /// <returns>The parameter that was added to the queries parameter collection</returns>
        public virtual IDbDataParameter AddParameter(string name, object value, DbType type,
            ParameterDirection direction = ParameterDirection.Input, int? size = null)
        {
            // Each call adds a new parameter, even one with the same name as an existing
            // parameter. Add parameters before executing.
            var parameter = Command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            parameter.DbType = type;
            parameter.Direction = direction;
            if (size != null)
                parameter.Size = (int)size;

            Command.Parameters.Add(parameter);

            return parameter;
        }

        /// <summary>
        /// Executes the query, returning the results a <see cref="DataTable"/>
        /// </summary>
        /// <returns><see cref="DataTable"/>and ReturnValue</returns>
        public virtual QueryTableResult ExecuteTable()
        {
            Result = _Execute(_Factory, Command, _ReturnValue, ResultType.Table);
            return Result as QueryTableResult;
        }

        public virtual QueryResult ExecuteScalar()
        {
            Result = _Execute(_Factory, Command, _ReturnValue, ResultType.Scalar);
            return Result;
        }

        public virtual QueryResult ExecuteVoid()
        {
            Result = _Execute(_Factory, Command, _ReturnValue, ResultType.None);
            return Result;
        }

        public virtual IDataReader ExecuteReader()
        {
            // Each call opens its own connection. CloseConnection makes the reader own it, so
            // closing the reader also closes the connection.
            Command.Connection = _Factory.CreateConnection();
            Command.Connection.Open();

            var rdr = Command.ExecuteReader(CommandBehavior.CloseConnection);

            // The return parameter is filled only once the reader is closed, so it is read then.
            Result = new QueryResult(rdr, () => _ReturnValue.GetIntParameterValue());
            return rdr;
        }

        /// <summary>
        /// Initializes the this instance.
        /// </summary>
        /// <param name="factory">The database connection factory.</param>
        /// <param name="cmdText">The query statement.</param>
        /// <param name="cmdType">Type of the query, text or stored.</param>
        /// <param name="cmdTimeout"></param>
        private void _Initialize(IDbConnectionFactory factory, string cmdText, CommandType cmdType, int? cmdTimeout)
        {
            if (factory == null)
                throw new ArgumentNullException("factory", "DbConnectionFactory not initialized");
            _Factory = factory;
            Command = _Factory.CreateCommand();
            Command.CommandText = cmdText;
            Command.CommandType = cmdType;
            if (cmdTimeout != null)
                Command.CommandTimeout = (int)cmdTimeout;
            // The return parameter is always added first, and text commands get it too. Its name
            // must match StoredProcedure.ReturnValueParameterName.
            _ReturnValue = AddParameter("@RETURN_VALUE", null, DbType.Int32, ParameterDirection.ReturnValue);
        }

        /// <summary>
        /// Executes the specified database command and returns the <see cref="QueryResult"/>
        /// </summary>
        /// <param name="factory">The <see cref="IDbConnection"/> factory used to build the connection.</param>
        /// <param name="command">The command to be executed.</param>
        /// <param name="returnValue"> </param>
        /// <param name="resultType">What type of result to request, <see langword="DataTable"/>? <see langword="scalar"/>? <see langword="none"/>? </param>
        /// <returns></returns>
        private static QueryResult _Execute(IDbConnectionFactory factory, IDbCommand command, IDbDataParameter returnValue, ResultType resultType)
        {
            // The command keeps its reference to this connection after it is disposed, until the
            // next Execute call replaces it.
            using (var connection = command.Connection = factory.CreateConnection())
            {
                command.Connection.Open();

                switch (resultType)
                {
                    case ResultType.Scalar:
                        // ExecuteScalar gives the first column of the first row, or null when
                        // there are no rows.
                        return new QueryResult(command.ExecuteScalar(), returnValue.GetIntParameterValue());

                    case ResultType.Table:
                        // Arguments are evaluated left to right, so the table is loaded before the
                        // return value is read.
                        using (var rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                            return _TryGetTableResult(rdr, returnValue);

                    default:
                        // Result holds the number of rows affected, which is -1 for a plain
                        // SELECT.
                        return new QueryResult(command.ExecuteNonQuery(), returnValue.GetIntParameterValue());
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="DataTable"/> result from the passed <paramref name="rdr"/> together with the <paramref name="returnValue"/> parameter.
        /// </summary>
        /// <param name="rdr">The reader to extract the results from</param>
        /// <param name="returnValue">The ReturnValue parameter for the <paramref name="rdr"/></param>
        /// <returns>The results of query execution</returns>
        private static QueryResult _TryGetTableResult(IDataReader rdr, IDbDataParameter returnValue)
        {
            try
            {
                return new QueryTableResult(rdr.ToDataTable(), returnValue.GetIntParameterValue());
            }
            finally
            {
                // Closing in finally releases the connection even if loading the table throws.
                rdr.Close();
            }
        }

        /// <summary>
        /// Cancels and disposes of the command
        /// </summary>
        private static void _DisposeOfCommand(IDbCommand command)
        {
            // Cancel comes before Dispose so a command still running, for example behind an open
            // reader, is stopped.
            command.Cancel();
            command.Dispose();
        }

        /// <summary>
        /// Disposes of the connection.
        /// </summary>
        private static void _DisposeOfConnection(IDbConnection connection)
        {
            if (connection == null) return;
            connection.Close();
            connection.Dispose();
        }
    }

    /// <summary>
    /// Depending on the Execute method, Result holds a scalar, a row count, a DataTable or the open
    /// IDataReader. ReturnValue is 0 when the parameter was not set; after ExecuteReader it is set
    /// once the reader is closed.
    /// </summary>
    public class QueryResult
    {
        private readonly Func<int> _ReturnValue;

        public QueryResult(object result, int returnValue) : this(result, () => returnValue)
        {
        }

        public QueryResult(object result, Func<int> returnValue)
        {
            Result = result;
            _ReturnValue = returnValue;
        }

        public int ReturnValue => _ReturnValue();
        public object Result { get; protected set; }
    }

    /// <summary>
    /// Table is the same object as Result.
    /// </summary>
    public class QueryTableResult : QueryResult
    {
        public QueryTableResult(DataTable table, int returnValue)
            : base(table, returnValue)
        {
            Table = table;
        }

        public DataTable Table { get; private set; }
    }
}
