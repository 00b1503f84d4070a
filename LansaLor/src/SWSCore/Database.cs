/*
 * Builds SQL Server connections for two databases, main and documents, and offers helpers for
 * parameters, null-safe column reads and ad hoc queries. Server and database names come from app
 * settings read once in the static constructor, so they are fixed for the life of the AppDomain.
 * Both connection strings share the same login, application name and extra options through one
 * builder.
 */
namespace LansaLor.SWSCore {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Authentication;
    using MelneRex;
    using MelneRex.Data;
    using StructureMap;
    using Telerik.Web.UI;

    public static class Database {
        private const string _UserName = "QualelixUser";
        private const string _Password = "DB_PASSWORD_PLACEHOLDER";

        private static readonly string _AssemblyName;
        private static readonly string _MainServer;
        private static readonly string _MainDatabase;
        private static readonly string _DocsServer;
        private static readonly string _DocsDatabase;
        private static readonly string _ConnectionStringOptions;

        /// <summary>
        /// A missing setting becomes NOT_CONFIGURED, so it shows up as that text in the connection
        /// string rather than as an error here.
        /// </summary>
        static Database() {
            _AssemblyName = VersionSettings.GetSafeAssemblyName().Name;
            var settings = ObjectFactory.GetInstance<IAppSettings>();
            _MainServer = settings.GetString("QualelixServer", "NOT_CONFIGURED");
            _MainDatabase = settings.GetString("QualelixCompany", "NOT_CONFIGURED");
            _DocsServer = settings.GetString("QualelixDocsServer", "NOT_CONFIGURED");
            _DocsDatabase = settings.GetString("QualelixDocsDatabase", "NOT_CONFIGURED");
            // The options are appended raw after the final semicolon, so they must already be in
            // key=value; form.
            _ConnectionStringOptions = settings.GetString("ConnectionStringOptions", "");
        }

        public static SqlConnection GetConnMain() {
            return new SqlConnection(GetConnStrMain());
        }
        public static SqlConnection GetConnDocs() {
            return new SqlConnection(GetConnStrDocs());
        }
        public static string GetConnStrMain() {
            return _BuildConnectionString(_MainServer, _MainDatabase, _AssemblyName, _ConnectionStringOptions);
        }

        private static string _BuildConnectionString(string serverName, string databaseName, string assemblyName, string connectionStringOptions) {
            // For example, server S and database D give "server=S; database=D; application
            // name=<assembly>;uid=...;pwd=...;" with the options added at the end.
            return "server=" + serverName + "; database=" + databaseName + "; application name=" + assemblyName + ";uid=" + _UserName + ";pwd=" + _Password + ";" +
                   connectionStringOptions;
        }
        public static string GetConnStrDocs() {
            return _BuildConnectionString(_DocsServer, _DocsDatabase, _AssemblyName, _ConnectionStringOptions);
        }
        /// <summary>
        /// Maps DBNull to a default for each type: 0 for Int32 and Int64, false for bool, an empty
        /// string, DateTime.MinValue, and null for Byte. Other values are unboxed, so their boxed
        /// type must match exactly, except for strings, which use ToString; any unlisted type
        /// throws.
        /// </summary>
        public static object GetRowValue(object value, Type type) {
            if (type == typeof (Int32)) {
                return value != DBNull.Value ? (Int32)value : 0;
            }
            if (type == typeof (bool)) {
                return value != DBNull.Value && (bool)value;
            }
            if (type == typeof (Int64)) {
                return value != DBNull.Value ? (Int64)value : 0;
            }
            if (type == typeof (String)) {
                return value == DBNull.Value ? "" : value.ToString();
            }
            if (type == typeof (DateTime)) {
                return value != DBNull.Value ? (DateTime)value : DateTime.MinValue;
            }
            if (type == typeof (Byte)) {
                return value == DBNull.Value ? null : (Byte?)value;
            }
            throw new Exception("Type not found");
        }
        public static SqlParameter SetParam(string parameterName, object value, ParameterDirection direction = ParameterDirection.Input, int size = 0) {
            var param = new SqlParameter { ParameterName = parameterName, Value = value, Direction = direction };
            // Size stays at the provider default unless a positive size is given.
            if (size > 0) {
                param.Size = size;
            }
            return param;
        }

        /// <summary>
        /// DbType is set after the value, so it replaces the type the parameter would otherwise
        /// take from the value.
        /// </summary>
        public static SqlParameter SetParam(string parameterName, object value, ParameterDirection direction, DbType type) {
            var param = SetParam(parameterName, value, direction);
            param.DbType = type;
            return param;
        }

        public static DataTable GetDataTable(string query) {
            // Stays null unless the command callback runs; the query text is executed as given,
            // with no parameters.
            DataTable results = null;
            GetConnMain().ExecuteCommandWhileOpen(CommandType.Text, null, cmd => {
                cmd.CommandText = query;
                using (var da = new SqlDataAdapter(cmd)) {
                    results = new DataTable();
                    da.Fill(results);
                }
            });
            return results;
        }
    }
}
