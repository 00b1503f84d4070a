using System;
namespace MelneRex.Data.SqlScripts
{
    /// <summary>
    /// A single change script. A null DateApplied means the script has not been applied.
    /// </summary>
    public class DbScript
    {
        /// <summary>
        /// Gets or sets the script number.
        /// </summary>
        /// <value>The script number.</value>
        public int ScriptNumber { get; set; }
		/// <summary>
		/// Gets or sets the script group. 
		/// </summary>
		/// <value>The script group.</value>
        public string ScriptGroup { get; set; }
		/// <summary>
		/// Gets or sets the change script.
		/// </summary>
		/// <value>The change script.</value>
        public string ChangeScript { get; set; }
        /// <summary>
        /// Gets or sets the script date applied.
        /// </summary>
        /// <value>The date applied.</value>
        public DateTime? DateApplied { get; set; }
        /// <summary>
        /// Gets or sets the script id.
        /// </summary>
        /// <value>The script id.</value>
        public int ScriptId { get; set; }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }
	
        /// <summary>
        /// Constructor
        /// </summary>
        public DbScript() { }

		/// <summary>
		/// Constructor to create object from script values
		/// </summary>
		/// <param name="scriptId">The number of the item to apply.</param>
		/// <param name="dateApplied">The date applied.</param>
		/// <param name="changeScript">The change script.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="scriptGroup">The scrip group</param>
		/// <param name="scriptNumber">The script number.</param>
		public DbScript( int scriptId, DateTime? dateApplied, string changeScript, string fileName, string scriptGroup, int scriptNumber )
		{
			ScriptId = scriptId;
			DateApplied = dateApplied;
			ChangeScript = changeScript;
			FileName = fileName;
			ScriptGroup = scriptGroup;
			ScriptNumber = scriptNumber;
		}

		/// <summary>
		/// Converts to readable string.
		/// </summary>
		/// <returns>The string of the Script in a readable format.
		/// </returns>
        public override string ToString()
        {
            // ScriptGroup is shown when there is no file name.
            var file = string.IsNullOrEmpty(FileName) ? ScriptGroup : FileName;
            // ScriptNumber 42 with file a.sql, not applied, gives "00000042 a.sql\t<Not Applied>".
            // A negative number pads as "000000-5". The date uses the current culture format.
            return ScriptNumber.ToString().PadLeft(8, '0') + " " + file + "\t" + (DateApplied.HasValue ? DateApplied.ToString() : "<Not Applied>");
        }
    }
}
