using System;
using System.Diagnostics;

namespace Engine
{
	/// <summary>
	/// The engine's log. Info, Warning, Error and Fatal messages are written to the standard error
	/// stream and to the trace listeners; InvisibleInfo messages go to the trace listeners only, as
	/// notes for a log file that the user is not shown.
	/// </summary>
	/// <remarks>
	/// Fatal reports a state the engine should not be in, and returns: callers go on after it
	/// (they clean up, return null or keep the old value).
	/// A message that comes with arguments is a format string for them.
	/// </remarks>
	public static class Log
	{
		static readonly object lockObject = new object();

		static string Format( string text, object[] args )
		{
			if( args == null || args.Length == 0 )
				return text;
			return string.Format( text, args );
		}

		static void Write( string prefix, string text, bool visible )
		{
			string line = prefix + text;
			lock( lockObject )
			{
				if( visible )
					Console.Error.WriteLine( line );
				Trace.WriteLine( line );
			}
		}

		public static void Info( string text, params object[] args )
		{
			Write( "", Format( text, args ), true );
		}

		public static void InvisibleInfo( string text, params object[] args )
		{
			Write( "", Format( text, args ), false );
		}

		public static void Warning( string text, params object[] args )
		{
			Write( "Warning: ", Format( text, args ), true );
		}

		public static void Error( string text, params object[] args )
		{
			Write( "Error: ", Format( text, args ), true );
		}

		public static void Fatal( string text, params object[] args )
		{
			Write( "Fatal: ", Format( text, args ), true );
		}
	}
}
