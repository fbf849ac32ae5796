using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace S3GLib.GCode
{
	public class GCodeCommand
	{
		private String command;
		private String comment;
		private Dictionary<char, double> parameters;
		protected static char[] codes = new char[]
					{	
					'A', 'B', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'P', 'Q', 'R', 'S', 'T', 'X', 'Y', 'Z'		// Commands
					};

		private static Regex parenPattern = new Regex( @"\((.*)\)" );
		private static Regex semiPattern = new Regex( @";(.*)" );
		private static Regex deleteBlockPattern = new Regex( @"^(\.*)" );

		public GCodeCommand( String command )
		{
			this.command = command;
			comment = "";
			parameters = new Dictionary<char, double>();

			parseComments();
			parseCodes();
		}

		#region Parsing
		/// <summary>
		/// The comment assumed to be either (...) or ;.... Emit the last one
		/// </summary>
		private void parseComments()
		{
			MatchCollection parenMatches = parenPattern.Matches( command );
			MatchCollection semiMatches = semiPattern.Matches( command );

			if ( parenMatches.Count > 0 )
				comment = parenMatches[ 0 ].ToString();

			if ( semiMatches.Count > 0 )
				comment = semiMatches[ 0 ].ToString();

			comment = comment.Trim();
			comment = comment.Replace( '|', '\n' );
			command = parenPattern.Replace( command, "" );

			semiMatches = semiPattern.Matches( command );
			command = semiPattern.Replace( command, "" );
		}

		/// <summary>
		/// Pull the code values from the line. A code found without a value gets 0.
		/// </summary>
		private void parseCodes()
		{
			foreach ( Char code in codes )
			{
				Regex pattern = new Regex( code.ToString() + "([0-9.+-]+)" );
				Match match = pattern.Match( command, 0 );

				if ( command.IndexOf( code ) >= 0 )
				{
					Double value = 0;
					if ( match.Length > 0 )
						value = Convert.ToDouble( match.Groups[ 1 ].ToString(), CultureInfo.InvariantCulture );

					if ( !parameters.ContainsKey( code ) )
					{
						parameters.Add( code, value );
					}
				}
			}
		}
		#endregion

		#region Accessors
		public String getCommand()
		{
			return command;
		}

		public String getComment()
		{
			return comment;
		}

		/// <summary>
		/// Check to see if we found a certain gcode (G,M, etc) in this line
		/// </summary>
		/// <param name="searchCode">Character code to look for</param>
		/// <returns>boolean, true if we found the code</returns>
		public Boolean hasCode( Char searchCode )
		{
			if ( parameters.ContainsKey( searchCode ) )
				return true;
			else
				return false;
		}

		/// <summary>
		/// Get the value of a gcode (or -1 if it isn't found)
		/// </summary>
		/// <param name="searchCode">the character code to look for</param>
		/// <returns>The value associated with the code, or -1 if not found</returns>
		public Double getCodeValue( Char searchCode )
		{
			if ( parameters.ContainsKey( searchCode ) )
				return parameters[ searchCode ];
			else
				return -1;
		}

		public String getCodeCommand( Char searchCode )
		{
			if ( parameters.ContainsKey( searchCode ) )
				return searchCode + parameters[ searchCode ].ToString( CultureInfo.InvariantCulture );
			else
				return "";
		}
		#endregion
	}
}
