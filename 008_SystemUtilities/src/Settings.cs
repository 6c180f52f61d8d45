using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace SystemUtilities
{
	/// <summary>
	/// Settings utility class.  Used to create, modify, and store settings file.
	/// </summary>
	public class Settings
	{

		//used to store settings until file is saved
		static Hashtable hSettingData = new Hashtable();
		
		//the System.IO.FileInfo object for the settings file
		static FileInfo fiSettings = null;


		//the default name of the settings file
		private const string DEFAULT_SETTINGS_FILE = "settings.ini";

		static Settings()
		{
			// The field initializer already made a table; Initialize replaces it again, so the
			// static state is set in one place.
			hSettingData = new Hashtable();

			fiSettings = null;
			
			Initialize();
		}

		/// <summary>
		/// This initializes all the internal variables in the Settings class
		/// </summary>
		public static void Initialize()
		{
			hSettingData = new Hashtable();

			// Application.StartupPath is used as given, with any trailing backslash removed, so
			// "C:\App\" and "C:\App" both give "C:\App\settings.ini".
			fiSettings = new FileInfo( Application.StartupPath.TrimEnd(new char[]{'\\'}) + "\\" + Settings.DEFAULT_SETTINGS_FILE );
		}

		/// <summary>
		/// Gets the setting for the corresponding item.
		/// </summary>
		/// <param name="sName">Item name to get the setting for.</param>
		/// <returns>Corresponding setting.</returns>
		public static string GetSetting(string sName)
		{
			// Returns null for an unknown name, because the Hashtable indexer gives null for a
			// missing key.
			return (string) hSettingData[sName];
		}

		/// <summary>
		/// Find out how many tokens are in Setting @sName 
		/// </summary>
		/// <param name="sName">Setting to search</param>
		/// <param name="sDelim">the delimiter separating the tokens</param>
		/// <returns>the number of tokens found</returns>
		public static int GetNumTokens(string sName, string sDelim)
		{
			int found = 0;

			int counter = 0;

			// An empty value counts as zero tokens rather than one empty token.
			if( hSettingData[ sName ] == null || hSettingData[ sName ].ToString() == "" )
			{
				return 0;
			}

			while( found != -1)
			{
				// The search starts sDelim.Length past the last match; the first pass starts at
				// sDelim.Length, so a delimiter at index 0 is not counted. "a,b,c" with "," finds
				// 1, 3, then -1, giving 3.
				found = ((string)hSettingData[sName]).IndexOf(sDelim, found + sDelim.Length);
				counter++;
			}

			return counter;
		}
		
		
		/// <summary>
		/// Gets the specified token from the setting
		/// </summary>
		/// <param name="sName">the setting to search</param>
		/// <param name="sDelim">the token delimiter</param>
		/// <param name="index">the index of token to return</param>
		/// <returns>the token found</returns>
		public static string GetSettingToken(string sName, string sDelim, int index)
		{
			int found = 0;
			int found2 = 0;
			int counter = 0;
			string sValue = "";

			// found holds the start of the delimiter before the token, or 0 for the first token,
			// which is why each case below checks found == 0.
			while( found != -1)
			{

				if( counter == index )
				{
					found2 = ((string)hSettingData[sName]).IndexOf(sDelim, found + sDelim.Length);

					if( found2 == -1 )
					{
						// With no further delimiter the token runs to the last character, so the
						// lengths below add 1.
						found2 = ((string)hSettingData[sName]).Length - 1;
						
						if( found == 0 )
						{
							sValue = ((string)hSettingData[sName]).Substring( found, found2 - found + 1 ).Trim();
						}
						else
						{
							// Skips the delimiter itself; for "a,b,c" index 2 has found 3 and
							// found2 4, giving Substring(4, 1) = "c".
							sValue = ((string)hSettingData[sName]).Substring( found + sDelim.Length, found2 - found - sDelim.Length + 1).Trim();
						}
					}
					else
					{
						if( found == 0 )
						{
							sValue = ((string)hSettingData[sName]).Substring( found, found2 - found ).Trim();
						}
						else
						{
							// For "a,b,c" index 1 has found 1 and found2 3, giving Substring(2, 1)
							// = "b".
							sValue = ((string)hSettingData[sName]).Substring( found + sDelim.Length, found2 - found - sDelim.Length).Trim();
						}
					}

					return sValue;
				}

				found = ((string)hSettingData[sName]).IndexOf(sDelim, found + sDelim.Length);
				counter++;
			}
			// Reached only when index is not below the token count.
			return null;
		}

		/// <summary>
		/// Breaks up a delimited token into a Collections.ArrayList of the tokens
		/// </summary>
		/// <param name="sName">the setting to search</param>
		/// <param name="sDelim">the token delimiter</param>
		/// <returns>an ArrayList containing the tokens found in the setting.</returns>
		public static ArrayList GetTokenArrayList( string sName, string sDelim )
		{
			ArrayList values = new ArrayList();
			// The count is recomputed and each token is searched again from the start on every
			// pass, so the cost grows with the square of the token count.
			for( int i = 0; i < Settings.GetNumTokens( sName, sDelim ); ++i )
			{
				values.Add( Settings.GetSettingToken( sName, sDelim, i ) );
			}

			return values;
		}

		/// <summary>
		/// Sets the setting data for corresponding key.
		/// </summary>
		/// <param name="sName">Key to set.</param>
		/// <param name="sValue">Value to set.</param>
		public static void SetSetting(string sName, string sValue)
		{
			// Adds the name or overwrites it; it never throws on a duplicate name.
			hSettingData[sName] = sValue;
		}

		/// <summary>
		/// Checks for existance of key
		/// </summary>
		/// <param name="sName">Key to check.</param>
		/// <returns>True if key exists, false otherwise</returns>
		public static bool Contains(string sName)
		{
			return hSettingData.ContainsKey( sName );
		}

		/// <summary>
		/// Remove Setting with specified name/key.
		/// </summary>
		/// <param name="sName">Key to clear.</param>
		public static void ClearSetting(string sName)
		{
			hSettingData.Remove(sName);
		}

		/// <summary>
		/// Load the settings file for read/write purposes.
		/// Assumes a settings file with the name of "settings.ini" in the same directory as the program.
		/// </summary>
		/// <returns>True if file open is good, false otherwise.</returns>
		public static bool Load()
		{
			return Load( fiSettings );
		}

		/// <summary>
		/// Load the settings file for read/write purposes.
		/// 
		/// </summary>
		/// <returns>True if file open is good, false otherwise.</returns>
		public static bool Load(string sFilename)
		{
			return Load( new FileInfo( sFilename ) );
		}

		/// <summary>
		/// Load the settings file for read/write purposes.
		/// </summary>
		/// <param name="fiFile">a FileInfo instance containing path to the .ini to be loaded</param>
		/// <returns>True if file open is good, false otherwise.</returns>
		public static bool Load(FileInfo fiFile)
		{
			string sLine = "";
			string sName, sValue;
			int nEnd, first;
			
			
			StreamReader sToRead = null;
			try
			{
				sToRead = fiFile.OpenText();
			}
			catch(Exception e)
			{
				EventLogger.Log( "ERROR: Unable to open \"" + fiFile.FullName + "\" for read." + e.Message );
				return false;
			}


			while ((sLine = sToRead.ReadLine()) != null)
			{
				// Only the first colon splits name from value, so a value may itself contain
				// colons.
				nEnd = sLine.IndexOf(":");
				if (nEnd != -1)
				{
					sName = sLine.Substring(0, nEnd).Trim();
					// The value ends at the first semicolon after the colon; the rest of the line
					// is dropped, and lines with no colon or no semicolon are skipped.
					first = sLine.IndexOf(";", nEnd);
					if (first != -1)
					{
						sValue = sLine.Substring(nEnd+1,first-nEnd-1).Trim();
						// Loaded names are merged into the existing table: names missing from the
						// file keep their values and duplicates take the last one read.
						SetSetting(sName, sValue);
					}
				}
			}
			sToRead.DiscardBufferedData();
			sToRead.Close();
			sToRead = null;
			
			// Set only after a full read, so a failed Load keeps the previous file for Save().
			fiSettings = fiFile;

			return true;
		}

		///<summary>
		///overloaded, calls Save( FileInfo ) with the current settings file
		/// </summary>
		/// 
		///<returns>True if the settings were saved, otherwise false.</returns>
		public static bool Save()
		{
			return Save( fiSettings );
		}

		///<summary>
		///overloaded, calls Save( FileInfo )
		/// </summary>
		/// 
		///<param name="sFilename">The string containing the path to the new .ini file</param>
		/// 
		///<returns>True if the settings were saved, otherwise false.</returns>
		public static bool Save(string sFilename)
		{
			return Save( new FileInfo( sFilename ) );
		}

		/// <summary>
		/// Save the current setting to the current settings file.
		/// Beware; no backup is made.
		/// </summary>
		/// <returns>True if save is successful, false otherwise.</returns>
		public static bool Save(FileInfo fiFile)
		{
			StreamWriter sToWrite = null;
			try
			{
				// CreateText truncates an existing file, so the old contents are gone before the
				// new text is written.
				sToWrite = fiFile.CreateText();
			}
			catch( Exception e )
			{
				EventLogger.Log( "ERROR: Unable to create \"" + fiFile.FullName + "\" for write."  + e.Message );
				return false;
			}
			string sCombined = "";
			
			// Hashtable order is not defined, so saved lines may come out in any order.
			IEnumerator myEnu = hSettingData.Keys.GetEnumerator();
			while (myEnu.MoveNext())
				sCombined = sCombined + myEnu.Current + ": " + hSettingData[myEnu.Current] + ";\n";
			
			sToWrite.Write(sCombined);
			sToWrite.Flush();
			sToWrite.Close();
			sToWrite = null;
			
			fiSettings = fiFile;

			return true;
		}


	} //class Settings
}
