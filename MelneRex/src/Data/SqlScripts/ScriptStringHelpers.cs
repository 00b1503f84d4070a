using System;
using System.Data;
using System.Data.SqlClient;

namespace MelneRex.Data.SqlScripts
{
	/// <summary>
	/// Contains string manipulation and SQL helper functions for database scripts.
	/// </summary>
	public static class ScriptStringHelpers
	{
		/// <summary>
		/// Converts strings to have a preceding period, lowercases the string, and trims off spaces and asterisks.
		/// </summary>
		/// <param name="ext">The string of the file extension to convert.</param>
		/// <returns>Sting with a preceding period, lowercased, and space and asterisk-trimmed.</returns>
		public static string ToDotLower( this string ext )
		{
			var trimChars = new[] { ' ', '*' };

			// " *.SQL " gives ".sql" and "sql" gives ".sql". An empty string gives "." and null
			// throws.
			var resultExt = ext.Trim( trimChars ).ToLowerInvariant();
			if ( !resultExt.StartsWith( "." ) )
				resultExt = "." + resultExt;

			return resultExt;
		}

		/// <summary>
		///   Trims "go" off the last line of the input string, if present
		/// </summary>
		/// <param name="input"> The input string, potentially containing a go on its own line, at the end of the value </param>
		/// <returns> the result of trimming off the "go" value </returns>
		public static string TrimLastLineGo( string input )
		{
			var output = input.Trim();

			const StringComparison ord = StringComparison.Ordinal;

			// Only Environment.NewLine counts as a line break. On Windows, text with bare \n line
			// endings is returned unchanged.
			var goIndex = output.LastIndexOf( Environment.NewLine, ord );
			if ( goIndex == -1 )
				return output;

			var goStart = output.Substring( goIndex, output.Length - goIndex ).Trim();
			// Matching ignores case, so "go" and "gO" match, but "GO 5" does not.
			var justGo = goStart.ToUpperInvariant() == sqlDelimiter.ToUpperInvariant();

			// goIndex+1 keeps the '\r' of the newline, which Trim then removes. For example,
			// "SELECT 1\r\nGO" gives "SELECT 1".
			return justGo ? output.Substring( 0, goIndex + 1 ).Trim() : output;
		}

		/// <summary>The standard SQL bookending for "GO"
		/// </summary>
		private const string sqlDelimiter = "GO";

		/// <summary>
		///   Splits the input string on the sqlDelimiter
		/// </summary>
		/// <param name="input"> </param>
		/// <returns> </returns>
		public static string[] SplitOnGo( this string input )
		{
			var cr = Environment.NewLine;

			// Only these spellings split. A " GO " or " Go " with spaces on both sides splits
			// mid-line, including inside string literals or comments.
			var delims = new[]
				{
					_Bookend( cr, sqlDelimiter ),
					_Bookend( cr, "Go" ),
					_Bookend( cr, "go" ),
					_Bookend( cr, sqlDelimiter + " " ),
					_Bookend( cr, "Go" + " " ),
					_Bookend( string.Empty, " " + sqlDelimiter + " " ),
					_Bookend( string.Empty, " " + "Go" + " " ),
					_Bookend( cr, " " + sqlDelimiter + " " ),
					_Bookend( cr, " " + "Go" + " " )
				};

			// Empty batches between consecutive delimiters are dropped. Empty or whitespace-only
			// input gives zero segments.
			var segments = input.Trim().Split( delims, StringSplitOptions.RemoveEmptyEntries );

			if ( segments.Length > 0 )
			{
				var lastIndex = segments.Length - 1;
				// The input was trimmed, so a final GO has no trailing newline to match a
				// delimiter and is removed here.
				segments[lastIndex] = TrimLastLineGo( segments[lastIndex] );
			}
			return segments;
		}

		/// <summary>
		///   Readability method for creating sql delimiter strings
		/// </summary>
		/// <param name="bookend"> </param>
		/// <param name="text"> </param>
		/// <returns> </returns>
		private static string _Bookend( string bookend, string text )
		{
			return bookend + text + bookend;
		}

		/// <summary>
		///   Creates a safe ntext sql parameter
		/// </summary>
		/// <param name="name"> The name of the parameter. </param>
		/// <param name="nTextValue"> The ntext value of the parameter. </param>
		/// <returns> </returns>
		public static SqlParameter NewNTextParameter( string name, string nTextValue )
		{
			// 1073741823 is 2^30 − 1, the largest ntext length in characters.
			return new SqlParameter( name, SqlDbType.NText, 1073741823 ) { Value = nTextValue };
		}

		public static IDataParameter SetDbNullParameter( IDataParameter param )
		{
			// A null Value becomes DBNull so SQL NULL is sent rather than leaving the parameter
			// unset.
			if ( param.Value == null )
				param.Value = DBNull.Value;

			return param;
		}
	}
}
