using System;

namespace MelneRex.Data.SqlScripts
{
	/// <summary>
	/// An exception that was encountered while trying to execute a database script
	/// </summary>
	public class ScriptException : QualelixException
	{
		/// <summary>
		/// Keeps the text of the failing script alongside the inner database error.
		/// </summary>
		public ScriptException(string message, string script, Exception innerException)
			: base(message, innerException)
		{
			Script = script;
		}

		/// <summary>
		/// The script that was unable to execute
		/// </summary>
		public string Script { get; private set; }
	}
}
