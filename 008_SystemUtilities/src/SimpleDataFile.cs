using System;
using System.IO;
using System.Collections;

namespace SystemUtilities
{
	/// <summary>
	/// Data file utility class.  Used to create, modify, and store a data file.
	/// </summary>
	public class SimpleDataFile
	{

		//used to store Data until file is saved
		Hashtable hData = new Hashtable();
		
		FileInfo file = null;

		/// <summary>
		/// Starts true so a new object with nothing loaded counts as changed until a Load or Save
		/// succeeds.
		/// </summary>
		bool haschanged = true;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public SimpleDataFile()
		{}

		/// <summary>
		/// Constructor.
		/// </summary>
		public SimpleDataFile( string sFileName )
		{
			// Setting Filename marks the object changed; a failed Load leaves it so.
			this.Filename = sFileName;
			this.Load();
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		public SimpleDataFile( FileInfo fiFile )
		{
			this.file = fiFile;
			this.Load();
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="sdfFile">The object to copy from</param>
		public SimpleDataFile( SimpleDataFile sdfFile )
		{
			// Only the path is taken from the source; the data is read back from disk, so unsaved
			// edits in the source are not copied.
			this.file = new FileInfo( sdfFile.Filename );
			this.Load();
		}

		/// <summary>
		/// Gets the data for the corresponding item.
		/// </summary>
		/// <param name="sName">Item name to get the setting for.</param>
		/// <returns>Corresponding data.</returns>
		public string GetData(string sName)
		{
			return (string) hData[sName];
		}

		/// <summary>
		/// Find out how many tokens are in Data @sName 
		/// </summary>
		/// <param name="sName">Data to search</param>
		/// <param name="sDelim">the delimiter separating the tokens</param>
		/// <returns>the number of tokens found</returns>
		public int GetNumTokens(string sName, string sDelim)
		{
			int found = 0;
			int counter = 0;

			// A missing name casts to null, which is not equal to "", so the loop below then
			// throws on the null value.
			if( (string)hData[sName] == "" )
			{
				return 0;
			}

			while( found != -1)
			{
				// The same scan as in Settings: counting starts after position sDelim.Length, so
				// "a,b,c" with "," gives 3.
				found = ((string)hData[sName]).IndexOf(sDelim, found + sDelim.Length);
				counter++;
			}

			return counter;
		}

		/// <summary>
		/// Gets the specified token from the Data
		/// </summary>
		/// <param name="sName">the Data to search</param>
		/// <param name="sDelim">the token delimiter</param>
		/// <param name="index">the index of token to return</param>
		/// <returns>the token found</returns>
		public string GetDataToken(string sName, string sDelim, int index)
		{
			int found = 0;
			int found2 = 0;
			int counter = 0;
			string sValue = "";

			while( found != -1)
			{

				if( counter == index )
				{
					// found is 0 for the first token and otherwise the position of the delimiter
					// before it.
					found2 = ((string)hData[sName]).IndexOf(sDelim, found + sDelim.Length);

					if( found2 == -1 )
					{
						// With no further delimiter the token runs to the end, so the lengths
						// below add 1; "a,b,c" index 2 gives Substring(4, 1) = "c".
						found2 = ((string)hData[sName]).Length - 1;
						
						if( found == 0 )
						{
							sValue = ((string)hData[sName]).Substring( found, found2 - found + 1 ).Trim();
						}
						else
						{
							sValue = ((string)hData[sName]).Substring( found + sDelim.Length, found2 - found - sDelim.Length + 1).Trim();
						}
					}
					else
					{
						if( found == 0 )
						{
							sValue = ((string)hData[sName]).Substring( found, found2 - found ).Trim();
						}
						else
						{
							sValue = ((string)hData[sName]).Substring( found + sDelim.Length, found2 - found - sDelim.Length).Trim();
						}
					}

					return sValue;
				}

				found = ((string)hData[sName]).IndexOf(sDelim, found + sDelim.Length);
				counter++;
			}
			// Reached only when index is not below the token count.
			return null;
		}

		/// <summary>
		/// Breaks up a delimited token into a Collections.ArrayList of the tokens
		/// </summary>
		/// <param name="sName">the Data to search</param>
		/// <param name="sDelim">the token delimiter</param>
		/// <returns>an ArrayList containing the tokens found in the Data.</returns>
		public ArrayList GetTokenArrayList( string sName, string sDelim )
		{
			ArrayList values = new ArrayList();
			for( int i = 0; i < this.GetNumTokens( sName, sDelim ); ++i )
			{
				values.Add( this.GetDataToken( sName, sDelim, i ) );
			}

			return values;
		}

		/// <summary>
		/// Sets the Data data for corresponding key.
		/// </summary>
		/// <param name="sName">Key to set.</param>
		/// <param name="sValue">Value to set.</param>
		public void SetData(string sName, string sValue)
		{
			hData[sName] = sValue;
			haschanged = true;
		}

		/// <summary>
		/// Gets or sets the data for the given key.
		/// </summary>
		public string this[ string key ]
		{
			get
			{
				return this.GetData( key );
			}
			set
			{
				// Same result as SetData; both overwrite an existing key.
				if( !hData.ContainsKey( key ) )
				{
					hData.Add( key, value );
				}
				else
				{
					hData[key] = value;
				}

				haschanged = true;
			}
		}


		/// <summary>
		/// Gets or sets the full path of the file that this object holds
		/// </summary>
		public string Filename
		{
			get
			{
				if( this.file == null )
				{
					return "";
				}
				return this.file.FullName;
			}
			set
			{
				this.file = new FileInfo( value );
				// Changing the path counts as a change, because the file on disk no longer matches
				// the data in memory.
				haschanged = true;
			}
		}

		/// <summary>
		/// Indicates whether or not the contents of this file have changed since the last
		/// successful Load() or Save()
		/// </summary>
		public bool HasChanged
		{
			get
			{
				return haschanged;
			}
		}
		
		/// <summary>
		/// Load the Data file for read/write purposes.
		/// Uses currently defined Filename.
		/// </summary>
		/// <returns>True if file open is good, false otherwise.</returns>
		public bool Load()
		{
			if( this.file == null )
			{
				EventLogger.Log( "ERROR: No file specified for open." );
				return false;
			}

			string sLine = "";
			string sName, sValue;
			int nEnd, first;
			
			
			StreamReader sToRead = null;
			try
			{
				sToRead = File.OpenText( this.file.FullName );
			}
			catch(Exception e)
			{
				EventLogger.Log( "ERROR: Unable to open \"" + this.file.FullName + "\" for read." + e.Message );
				return false;
			}


			while ((sLine = sToRead.ReadLine()) != null)
			{
				nEnd = sLine.IndexOf(":");
				if (nEnd != -1)
				{
					sName = sLine.Substring(0, nEnd).Trim();
					// Only the first colon splits name from value; the value ends at the next
					// semicolon and the rest of the line is dropped.
					first = sLine.IndexOf(";", nEnd);
					if (first != -1)
					{
						sValue = sLine.Substring(nEnd+1,first-nEnd-1).Trim();
						// Loaded names merge into existing data, and SetData sets haschanged,
						// which is cleared only after the whole file is read.
						SetData(sName, sValue);
					}
				}
			}
			sToRead.DiscardBufferedData();
			sToRead.Close();
			sToRead = null;
			
			haschanged = false;

			return true;
		}

		/// <summary>
		/// Load the data file for read/write purposes.
		/// Assumes a data file in the same directory as the program.
		/// </summary>
		/// <param name="sFilename">the FileInfo name of the file to open</param>
		/// <returns>True if file open is good, false otherwise.</returns>
		public bool Load(string sFilename)
		{
			// Filename is set before loading, so after a failed load the object still points at
			// the new path and stays marked changed.
			this.Filename = sFilename;
			return this.Load();
		}

		/// <summary>
		/// Save the current setting to the current settings file.
		/// Beware; no backup is made.
		/// </summary>
		/// <returns>True if save is successful, false otherwise.</returns>
		public bool Save()
		{
			if( this.file == null )
			{
				EventLogger.Log( "ERROR: No file specified for open." );
				return false;
			}

			StreamWriter sToWrite = null;
			string sCombined = "";
			try
			{
				// CreateText truncates the file before anything is written.
				sToWrite = this.file.CreateText();
			}
			catch( Exception e )
			{
				// Unlike Load, this failure goes to the console, not the log.
				Console.WriteLine( e.Message );
				return false;
			}
			
			IEnumerator myEnu = hData.Keys.GetEnumerator();
			// Hashtable order is not defined, so line order in the file can differ from save to
			// save.
			while (myEnu.MoveNext())
				sCombined = sCombined + myEnu.Current + ": " + hData[myEnu.Current] + ";\n";
			
			sToWrite.Write(sCombined);
			sToWrite.Flush();
			sToWrite.Close();
			sToWrite = null;
			
			haschanged = false;

			return true;
		}

		/// <summary>
		/// Save the current setting to the designated settings file.
		/// </summary>
		/// <returns>True if save is successful, false otherwise.</returns>
		public bool Save(string sFilename)
		{
			this.Filename = sFilename;
			return this.Save();
		}



		/// <summary>
		/// Deletes the local file, if it exists.
		/// </summary>
		public bool Delete()
		{
			// Throws when no file was set, since file is null.
			if( !this.file.Exists )
			{
				return false;
			}

			try
			{
				this.file.Delete();
				// The data is still in memory but no longer on disk, so it counts as changed.
				haschanged = true;
				return true;
			}
			catch( Exception e )
			{
				Console.WriteLine( e.Message );
				return false;
			}
		}


		/// <summary>
		/// Overridden.  Returns only the filename; not the path or extension.
		/// </summary>
		public override string ToString()
		{
			// Cuts the extension off the name, so "C:\data\items.dat" gives "items".
			return this.file.Name.Remove( this.file.Name.Length - this.file.Extension.Length, this.file.Extension.Length );
		}

	} //class SimpleDataFile
}
