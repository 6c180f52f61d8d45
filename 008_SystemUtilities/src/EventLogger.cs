using System;
using System.IO;
using System.Diagnostics;

namespace SystemUtilities
{
	public delegate void LogFailureHandler();

	/// <summary>
	/// System Logging Utility Class
	/// </summary>
	public class EventLogger
	{
		#region Member Variables

		/// <summary>
		/// Whether or not the Log file is in a state for us to write to it.
		/// </summary>
		static bool isWorking = false;

		/// <summary>
		/// the fileInfo for the filename to log to
		/// </summary>
		static FileInfo sLogFile = null;

		#endregion

		#region Public Functions (Static)

		/// <summary>
		/// Sets the file name/path of the log file-- does not currently help sLogFile validity.
		/// </summary>
		/// <param name="sNewLogFile">the full path to the potential new Log file</param>
		/// <param name="startFresh">whether or not to erase any existing file with a similar name</param>
		/// <returns>True if the new Log file was found to be acceptable with no problems</returns>
		public static bool Start( string sNewLogFile, bool startFresh )
		{
			if( startFresh && File.Exists( sNewLogFile ) )
			{
				try
				{
					File.Delete( sNewLogFile );
				}
				catch{}
			}

			return Start( sNewLogFile );
		}

		/// <summary>
		/// Sets the file name/path of the log file-- does not currently help sLogFile validity.
		/// </summary>
		/// <param name="sNewLogFile">the full path to the potential new Log file</param>
		/// <returns>True if the new Log file was found to be acceptable with no problems</returns>
		public static bool Start( string sNewLogFile )
		{
			sLogFile = new FileInfo( sNewLogFile );

			// Each Start writes this banner before any message, so one file can hold several runs
			// told apart by their banners.
			string sStats = "---------------------------\nBegun logging at: " + DateTime.Now.ToString() + "\n---------------------------";

			try
			{
				// Opening in Append mode creates the file if it is missing and keeps earlier runs;
				// a failure here leaves isWorking false and Log writes nothing.
				Stream writer = sLogFile.Open( FileMode.Append, FileAccess.Write );
				StreamWriter sWriter = new StreamWriter( writer );
				sWriter.WriteLine( sStats );
				sWriter.Flush();
				sWriter.Close();

				// We got past the errors? Expect everything to be okay, then...
				isWorking = true;
			}
			catch
			{
				isWorking = false;
			}

			return isWorking;
		}

		/// <summary>
		/// Checks to see if the EventLogger was able to write to the logfile.
		/// </summary>
		public static bool IsWorking
		{
			get
			{
				return isWorking;
			}
		}

		/// <summary>
		/// Re-enables writing to the log.
		/// </summary>
		public static void TryAgain()
		{
			// Only clears the flag; the path set by Start is kept, and a call before any Start
			// leaves sLogFile null for the next Log.
			EventLogger.isWorking = true;
		}

		/// <summary>
		/// Logs something that maybe on that belongs in a debug log
		/// This call will only actually do anything if called during a Debug Compile
		/// </summary>
		/// <param name="logtext">The string that should be included in the log</param>
		[Conditional("DEBUG")]
		public static void LogDebug( string logtext )
		{
			// Compiled out with the caller in non-DEBUG builds, so the argument expressions are
			// not evaluated there either.
			Log( logtext );
			Console.WriteLine( logtext );
		}

		public static event LogFailureHandler LogFailed;

		/// <summary>
		/// Writes text to the log from within the existing assembly
		/// Does not throw exceptions.
		/// </summary>
		/// <param name="logtext">The string that should be included in the log</param>
		public static void Log( string logtext )
		{
			// Subscribers hear about a missing Start even though the message is then dropped by
			// the isWorking check.
			if( sLogFile == null && LogFailed != null )
			{
				LogFailed();
			}

			if( !isWorking )
			{
				return;
			}

			// Continuation lines of a multi-line message are indented so they read as part of the
			// one time-stamped entry.
			logtext = logtext.Replace( "\n", "\n\t" );

			try
			{
				// The file is reopened and closed on every message, so no handle stays open
				// between calls and other programs can read the log meanwhile.
				Stream writer = sLogFile.Open( FileMode.Append, FileAccess.Write );
				StreamWriter sWriter = new StreamWriter( writer );
				sWriter.WriteLine( DateTime.Now.ToString() + ": " + logtext );
				sWriter.Flush();
				sWriter.Close();
			}
			catch
			{
				// Skipping a single log shouldn't turn Logging off forever...
				if( LogFailed != null )
				{
					// A failed write does not clear isWorking, so the next message is still
					// attempted.
					LogFailed();
				}
			}

			GC.Collect();
		}

		#endregion
	}
}
