using System.Collections.Generic;

namespace MelneRex.Data.SqlScripts
{
    /// <summary>
    /// Defines an interface that is used to run the SQL in ChnageScripts. It also defines an interface that allows
    /// creation and manipulation of the version tables used to record the version number of the application along
    /// with the SQL that caused the version change.
    /// </summary>
    public interface ISqlScriptRunner
    {
        /// <summary>Creates a connection to a data base using the factory using the supplied config name. Then check the
        /// connection state. Returns TRUE if the connection is open.</summary>
        bool Connect(IDbConnectionFactory factory, string tableName = "SS_DbScript");

        /// <summary>Returns the last change script applied to the data base</summary>
        int? GetCurrentScriptNumber(string scriptGroup = "Default");

        /// <summary>Returns the last change script added to the data base. Difference between this and the above is
        /// that we may have scripts that we have not applied yet. We need to know about these since we do not want to
        /// duplicate a version number when creating new change scripts.</summary>
        int? GetMaxScriptNumber(string scriptGroup = "Default");

        /// <summary>Retrieves all change scripts that we have not yet applied to the data base. Using a bool to allow
        /// one to retrieve all scripts if need be.</summary>
        SortedList<int, DbScript> RetrieveScripts(bool onlyUnapplied, string scriptGroup = "Default");

        /// <summary>Adds a new script record to the script data base using supplied script object.</summary>
        void Create(DbScript script);

        /// <summary>Returns the script associated with a script number found in the script db</summary>
        DbScript Retrieve(int scriptNumber, string scriptGroup = "Default");

        /// <summary>Updates an existing script record to the script data base using supplied script object. This method
        /// updates the DateApplied and ChangeScript fields. We do this since the DataGrid control is weird and does
        /// not properly handle updating null fields.</summary>
        void Update(DbScript record);

        /// <summary>Deletes the given script record from the data base.</summary>
        void Delete(DbScript script);

        /// <summary>Returns true to indicate table exists or false otherwise.</summary>
        bool TestTableExists();

        /// <summary>Creates the table which will contain the applied change scripts, to store version information and the
        /// series of updates.</summary>
        void CreateTable(int fillToNumber = 0, string scriptGroup = "Default");

        /// <summary>Deletes the table which contains the script versions and scripts. Note: this action
        /// is irreversible except by refilling the script table with new, empty entries...</summary>
        void DropTable();

        /// <summary>Runs all the change scripts in order from (1 to the end to see if there are any updates that should
        /// or could have been applied but were not yet since last shutdown. This method also takes into account the
        /// day we do not yet have implemented undo code.</summary>
        void ApplyChangeScripts(int destinationScriptNumber, bool rollback, string scriptGroup = "Default",
            GenericHandler<ISqlScriptRunner, string> progressHandler = null);


        /// <summary>
        /// Loads a script with a given filter into the data base. Returns the number of scripts loaded.
        /// </summary>
        int LoadChangeScripts(string scriptDirectory, string filePrefix, string fileExtention, string scriptGroup = "Default",
            GenericHandler<ISqlScriptRunner, string> progressHandler = null);
    }
}
