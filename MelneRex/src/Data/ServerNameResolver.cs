/*
 * Rewrites a connection string so that its server is the instance recorded for its company in the
 * QualelixMaster database. The constructor parses the string into a ConnectionStringInfo, and
 * unless the database is QualelixMaster itself it looks up the dbo.Company row matching that
 * database and server, connecting to the master server named by QualelixRegistryValues. Before
 * that lookup a second query checks whether Company has a ServerInstanceName column, which decides
 * which columns the lookup asks for. ConnectionString and ServerName then read the possibly
 * updated parts.
 */
using System;
using System.Data;

using MelneRex.DalroNia;

namespace MelneRex.Data
{
	/// <summary>
	/// Replaces the server in a company connection string with the server recorded for that company
	/// in QualelixMaster's dbo.Company table.
	/// </summary>
	public class ServerNameResolver : IServerNameResolver
	{
		private ConnectionStringInfo ConnectInfo;

		public ServerNameResolver( string connectionString )
		{
			ConnectInfo = new ConnectionStringInfo( connectionString );
			// The comparison is case-sensitive, so only the exact name "QualelixMaster" skips the
			// lookup.
			if ( ConnectInfo.Database != "QualelixMaster" )
				ResolveServerName();
		}

		public string ConnectionString
		{
			get { return ConnectInfo.ConnectionString; }
		}

		public string ServerName
		{
			get { return ConnectInfo.Server; }
		}

		private void ResolveServerName()
		{
			DatabaseInfo dbInfo = _GetDatabaseInfo();
			if ( dbInfo != null )
			{
				// Only a non-empty instance name replaces the server; a missing row or an empty
				// name leaves the server from the original string.
				if ( dbInfo.ServerInstanceName != null && dbInfo.ServerInstanceName != "" )
					ConnectInfo.Server = dbInfo.ServerInstanceName;

				if ( dbInfo.DocumentServerInstanceName != null && dbInfo.DocumentServerInstanceName != "" )
					dbInfo.DocumentServerName = dbInfo.DocumentServerInstanceName;
			}
		}

		private DatabaseInfo _GetDatabaseInfo()
		{
			DatabaseInfo dbInfo = null;

			var cf = new QualelixMasterConnectionFactory( QualelixMasterConnectionFactory.BuildConnectionString( _GetQualelixMaster(), "QualelixMaster" ) );
			try
			{
				string sql;
				// This check opens its own connection, so resolving makes two round trips to the
				// master server; schemas without the instance columns use the shorter query below.
				bool useNewStyle = _CheckServerInstance();

				// Database and server are embedded as quoted literals, with _EscapeSql doubling
				// each quote, so a database named a'b becomes 'a''b'.
				if ( useNewStyle )
					sql = "SELECT Company_Id, CompanyName, ComputerName, DataSource, Document_Server, ServerInstanceName, DocServerInstanceName FROM dbo.Company WHERE DataSource = '" + _EscapeSql( ConnectInfo.Database ) + "' AND ComputerName = '" + _EscapeSql( ConnectInfo.Server ) + "'";
				else
					sql = "SELECT Company_Id, CompanyName, ComputerName, DataSource, Document_Server FROM dbo.Company WHERE DataSource = '" + _EscapeSql( ConnectInfo.Database ) + "' AND ComputerName = '" + _EscapeSql( ConnectInfo.Server ) + "'";

				using ( var qry = cf.CreateQuery( sql, CommandType.Text ) )
				using ( var rdr = qry.ExecuteReader() )
				{
					// Only the first matching row is read; with no match dbInfo stays null.
					if ( rdr.Read() )
					{
						dbInfo = new DatabaseInfo();
						dbInfo.CompanyId = rdr.ReadInt( "Company_Id" ).GetValueOrDefault();
						dbInfo.CompanyName =  rdr.ReadString( "CompanyName", "" );
						dbInfo.ServerName = rdr.ReadString( "ComputerName", "" );
						dbInfo.DatabaseName = rdr.ReadString( "DataSource", "");
						// IsDBNull is tested first because ReadString with a null default throws
						// on DBNull rather than returning null.
						dbInfo.DocumentServerName = rdr.IsDBNull( rdr.GetOrdinal( "Document_Server" ) ) ? null : rdr.ReadString( "Document_Server", null ); // Document_Server can be null!

						// Without the instance columns both names are empty, which
						// ResolveServerName then ignores.
						dbInfo.ServerInstanceName = useNewStyle ? rdr.ReadString( "ServerInstanceName", "" ) : "";
						dbInfo.DocumentServerInstanceName = useNewStyle ? rdr.ReadString( "DocServerInstanceName", "" ) : "";
					}
				}
			}
			catch ( Exception )
			{
				throw;
			}
		
			return dbInfo;
		}

		private static string _EscapeSql( string value )
		{
			return value == null ? null : value.Replace( "'", "''" );
		}

		private string _GetQualelixMaster()
		{
			var regValues = new QualelixRegistryValues();

			return regValues.ReadServerName();
		}

		/// <summary>
		/// Yields true only when the query returns a row whose ColumnExists is 1; no row or a null
		/// value gives false.
		/// </summary>
		private bool _CheckServerInstance()
		{
			bool result = false;

			var cf = new QualelixMasterConnectionFactory( QualelixMasterConnectionFactory.BuildConnectionString( _GetQualelixMaster(), "QualelixMaster" ) );
			string sql = @"IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS 
							WHERE TABLE_CATALOG = 'QualelixMaster' 
							AND TABLE_NAME = 'Company' 
							AND COLUMN_NAME = 'ServerInstanceName')
						BEGIN
						SELECT 1 as ColumnExists
						END
						ELSE
						BEGIN
						SELECT 0 as ColumnExists
						END";

			using ( var qry = cf.CreateQuery( sql, CommandType.Text ) )
			using ( var rdr = qry.ExecuteReader() )
			{
				if ( rdr.Read() )
				{
					int? val = rdr.ReadInt( "ColumnExists" );
					result = ( val.GetValueOrDefault() == 1 );
				}
			}

			return result;
		}

		private class DatabaseInfo
		{
			public int CompanyId { get; set; }
			public string CompanyName { get; set; }
			public string ServerName { get; set; }
			public string DatabaseName { get; set; }
			public string DocumentServerName { get; set; }
			public string ServerInstanceName {get; set;}
			public string DocumentServerInstanceName { get; set; }
		}

		private class ConnectionStringInfo
		{
			public ConnectionStringInfo( string connectionString )
			{
				ParseConnectionString( connectionString );
			}

			/// <summary>
			/// These five keys are written back first, then the original string's other options as
			/// they were given. An unset part appears empty, as in "uid=; pwd=".
			/// </summary>
			public string ConnectionString { get { return "server=" + Server + "; database=" + Database + "; uid=" + UserId + "; pwd=" + Password + "; Application Name=" + ApplicationName + OtherOptions; } }

			public string Server { get; set; }
			public string Database { get; set; }

			private string UserId { get; set; }
			private string Password { get; set; }
			private string ApplicationName { get; set; }
			private string OtherOptions { get; set; }

			private void ParseConnectionString( string connectionString )
			{
				// Each option splits at its first '=' only, so a value containing '=' stays whole.
				// Keys are lowercased and trimmed, but values are kept as written, so "Server =
				// db1" yields " db1". A later duplicate overwrites an earlier one, as in
				// "server=a;data source=b" giving b. Empty segments, such as one after a trailing
				// ';', are dropped, and unrecognised options are appended to OtherOptions, trimmed
				// but otherwise unchanged.
				string[] options = connectionString.Split( ';' );
				foreach ( string option in options )
				{
					string[] KeyValue = option.Split( new[] { '=' }, 2 );
					KeyValue[0] = KeyValue[0].ToLower().Trim();

					if ( KeyValue[0] == "server" || KeyValue[0] == "data source" )
						Server = KeyValue[1];
					else if ( KeyValue[0] == "database" || KeyValue[0] == "initial catalog" )
						Database = KeyValue[1];
					else if ( KeyValue[0] == "uid" || KeyValue[0] == "user id" )
						UserId = KeyValue[1];
					else if ( KeyValue[0] == "pwd" || KeyValue[0] == "password" )
						Password = KeyValue[1];
					else if ( KeyValue[0] == "application name" )
						ApplicationName = KeyValue[1];
					else if ( KeyValue[0] != "" )
						OtherOptions += "; " + option.Trim();
				}
			}
		}
	}
}
