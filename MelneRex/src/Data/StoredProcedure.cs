using System.Data;

namespace MelneRex.Data
{
	/// <summary>
	/// A Query run as a stored procedure, with the return code in Result.ReturnValue. A call with
	/// two arguments binds to the first constructor, which sets no timeout.
	/// </summary>
	public class StoredProcedure : Query
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="factory">IDbConnectionFactory for sql server connection</param>
		/// <param name="procedureName">Stored procedure name</param>
		public StoredProcedure( IDbConnectionFactory factory, string procedureName )
		: base( factory, procedureName, CommandType.StoredProcedure ) { }
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="factory">IDbConnectionFactory for sql server connection</param>
		/// <param name="procedureName">Stored procedure name</param>
		/// <param name="commandTimeOut">timeout in seconds</param>
		public StoredProcedure( IDbConnectionFactory factory, string procedureName, int? commandTimeOut = null )
		: base( factory, procedureName, CommandType.StoredProcedure, commandTimeOut ) { }

		/// <summary>
		/// Gets the return value parameter name.
		/// </summary>
		/// <value>The return value parameter name.</value>
		public static string ReturnValueParameterName
		{
			// Must equal the name Query gives its return parameter.
			get { return "@RETURN_VALUE"; }
		}
	}
}
