using System;
using System.Runtime.InteropServices;
using System.Data;
using System.IO;
using Sage.Configuration;
using Sage.AOF;
using Sage.Data.AOF;
using Sage.Business.AOF;
using Sage.IO;
using Sage.Logging.Internal;
namespace Sage.Logging
{
	/// <summary>
	/// Summary description for LogMover.
	/// </summary>
	public static partial class LogMover
	{		
		//insure the decorated method names can be found in tscommon.dll
		[DllImport(m_tsCommonDllName, EntryPoint = "LogViewerOpenLogFile")]
		public static extern short LogViewerOpenLogFile();

		[DllImport(m_tsCommonDllName, EntryPoint = "LogViewerCloseLogfile")]
		public static extern void LogViewerCloseLogfile(short fileNum);

		[DllImport(m_tsCommonDllName, EntryPoint = "LogViewerDeleteLogfile")]
		public static extern void LogViewerDeleteLogfile(short fileNum, string logID);

		private const string m_tsCommonDllName = ("tscommon.dll");
		private const int NUMBER_RECORDS_TO_GET = 100000;

		public static bool AreThereQXMLogRecords()
		{
			// Starts at 1 so a failed count query reports that records exist and the move is still
			// attempted; only a parsed zero returns false.
			long qxmCount = 1; //if there is any problem with determining count we will try to copy the data anyway
			//count the number of rows in QXM
			try
			{
				WorkingSet WS = new WorkingSet();
				DataAccessor da = GetDataAccesor();
				DataTable dt = da.GetDataTable("CRE_Log_DbCommands", "QXMCount", WS);
				qxmCount = long.Parse(dt.Rows[0][0].ToString());
			}
			catch
			{
			}
			//return true if there are any rows in the QXM table.
			if (qxmCount != 0) return true;
			return false;
		}

		/// <summary>
		/// Any exception stops the move and comes back as its message in error; rows already
		/// written to QLM stay there and QXM is cleared only after every chunk has been written.
		/// </summary>
		public static void  MoveLogFromQxmToQlm(out string error)
		{
			int done = 0;
			error = string.Empty;
			try 
			{
				// Establish a working set for our entire process
				WorkingSet WS = new WorkingSet();
				DataAccessor da = GetDataAccesor( );
				//get the QLM_Ids which already exist in the destination (QLM)
				DataTable destinationRows = da.GetDataTable("CRE_Log_DbCommands", "AllQLMIDs", WS );
				
				//get all rows in QlM
				String whereClause = "_RNF_ = 0,1";
				WS.SetValue("@WhereClause", whereClause);
				DataTable qlm = da.GetDataTable("CRE_Log_DbCommands", "AllQLMRows", WS);
				//delete all rows in qlm
				qlm.Rows.Clear();
				// Keying on the first column lets Rows.Find and Rows.Contains look rows up by
				// their id as a string.
				qlm.PrimaryKey = new DataColumn[]{qlm.Columns[0]};
				destinationRows.PrimaryKey = new DataColumn[]{destinationRows.Columns[0]};
			
				//three step method because memory can be inadequate for the entire QMXtable
				//so get a chunck, transfer those then get another chunk
				//note that we can not add rows to the qlm table directly from the qxm table.
				//(Caused by circular references in QLM to attachedFiles ( =0 ) 
				//so we create qlm.rows
				//Get a chunk of rows from QXM to transfer ID = 0 to NUMBER_RECORDS_TO_GET
				whereClause = "_RNF_ = 0," + NUMBER_RECORDS_TO_GET.ToString();
				WS.SetValue("@WhereClause", whereClause);
				//get the first chunk
				DataTable qxm = da.GetDataTable("CRE_Log_DbCommands", "AllQXMRows", WS);
				//loop until we get them all
				while (qxm.Rows.Count > 0)
				{
					//add these rows to the QLM table
					foreach(DataRow row in qxm.Rows)
					{
						//if it exists in QLM destination don't update it.
						if (!destinationRows.Rows.Contains(row[0].ToString()))
						{
							// ImportRow keeps the source row state, so SetAdded below is what
							// makes UpdateFromDataTable insert the row; Find relies on the primary
							// key set on qlm.
							qlm.ImportRow(row);
							//needed for the xml update method to update properly
							DataRow thisRow = qlm.Rows.Find(row[0].ToString());
							thisRow.SetAdded();
						}
					}
					//update the Qlm Table
					da.UpdateFromDataTable("CRE_Log_DbCommands", "AllQLMRows", qlm,  WS);
					// Emptied after each update so every pass writes only the rows imported from
					// the current chunk.
					qlm.Rows.Clear();
					//remove these rows from the qxm table
					qxm.Rows.Clear();
					done = done + 1; 
					// After pass n the next window starts at n * NUMBER_RECORDS_TO_GET + 1, e.g.
					// after the first pass it is 100001 to 200000; the loop ends on the first
					// empty chunk.
					int lastRow = done * NUMBER_RECORDS_TO_GET + 1;
					int nextRow = (done + 1) * NUMBER_RECORDS_TO_GET;
					//Get the next chunk of rows 
					whereClause = "_RNF_ = " + lastRow.ToString() + "," + nextRow.ToString();
					WS.SetValue("@WhereClause", whereClause);
					qxm = da.GetDataTable("CRE_Log_DbCommands", "AllQXMRows", WS);
				}
				//once they are all moved remove them from QXM
				da.ExecuteNonQueryCommand("CRE_Log_DbCommands", "QXMDeleteAll", WS);
				//now move the details and stylesheets
				MoveDetailsAndStyleSheets();
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
		}
		
		/// <summary>
		/// Deletes all the log records passed in
		/// </summary>
		/// <param name="rowsToDelete">Log records to remove</param>
		/// <param name="error">Message indicating error that was encountered</param>
		public static void DeleteLogs(DataTable rowsToDelete, out string error)
		{
			error = string.Empty;
			short fileNum = 0;

			try
			{
				// A returned handle of zero means the log file did not open; no record is touched
				// and finally does not try to close it.
				fileNum = LogViewerOpenLogFile();
				if (fileNum == 0) throw new Exception("Unable to open the Log File for deletion of log records.  No records were deleted");
				string logId = string.Empty;
				bool hasDetails = false;
				// Each row needs the LDTLS and LLOGID columns. A failure stops at that row, so
				// earlier rows stay deleted and the message goes into error.
				foreach (DataRow row in rowsToDelete.Rows)
				{
					hasDetails = (bool)row["LDTLS"];
					logId = row["LLOGID"].ToString();
					LogViewerDeleteLogfile(fileNum, logId);
					if (hasDetails)
					{
						// The detail file is named after the log id with an .eled extension in the
						// details folder.
						System.IO.File.Delete(GetDetailFileName(logId));
					}
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			finally 
			{
				//close the logFile if we opened it...
				if (fileNum != 0) LogViewerCloseLogfile(fileNum);
			}

		}

		/// <summary>
		/// Gets the path to the detail file.
		/// </summary>
		/// <param name="logId">Id of the log record who's detail file we are looking for.</param>
		/// <returns>Returns the path to the detail file</returns>
		private static string GetDetailFileName(string logId)
		{
			string fileName = logId + ".eled";
			string detailsFolder = GetDetailsFolder();
			
			return System.IO.Path.Combine(detailsFolder, fileName);
		}

		/// <summary>
		/// Gets the details folder where the log detail file are stored.
		/// </summary>
		/// <returns>Returns the full path to the details folder</returns>
		private static string GetDetailsFolder()
		{
			DetailsInformationSettings dis = DetailsInformationSettings.DetailsInformation;
			string detailsFolder = PathRegistrar.ResolveUrl(dis.DetailsFolder);
			// Lowercased so the "pvdata" check here and the LastIndexOf search in
			// MoveDetailsAndStyleSheets match whatever casing the setting uses.
			detailsFolder = detailsFolder.ToLower();
			// Throws when the resolved folder is empty or has no "pvdata" in its path, because the
			// attachment paths are built from that folder.
			if ((string.IsNullOrEmpty(detailsFolder)) || (!detailsFolder.Contains("pvdata")))
			{
				throw new Exception("Could not locate the Global PVData folder.  Unable to copy the log details.");
			}
			return detailsFolder;
		}


		/// <summary>
		/// Moves the detail files and the stylesheets (attachments) to the master_qlm folder.
		/// </summary>
		private static void MoveDetailsAndStyleSheets()
		{
			//get the qxm details folder
			string detailsFolder = GetDetailsFolder();

			//go one above that to get to the pvdata
			int index = detailsFolder.LastIndexOf("pvdata");
			// Six is the length of "pvdata", so the substring keeps the path up to and including
			// that folder name.
			string pvdataFolder = detailsFolder.Substring(0, index + 6);

			PathUtils.AddTrailingSeparator(ref pvdataFolder);
			//get the path to the qxm attachedfiles folder
			string qxmAttachment = pvdataFolder + "master_qxm";
			PathUtils.AddTrailingSeparator(ref qxmAttachment);
			qxmAttachment = qxmAttachment + "attachedfiles";

			//get the path to the qlm attachedfiles folder
			string qlmAttachment = pvdataFolder + "master_qlm";
			PathUtils.AddTrailingSeparator(ref qlmAttachment);
			qlmAttachment = qlmAttachment + "attachedfiles";

			//copy the qxm stylesheets to the qlm stylesheet folder
			if (Directory.Exists(qxmAttachment))
			{
				// Attachments are copied into master_qlm, then the master_qxm folder is removed
				// with everything under it.
				PathUtils.CopyDirectory(qxmAttachment, qlmAttachment, true);
				Directory.Delete(qxmAttachment, true);
			}

		}

		private static ISession GetSession()
		{
			TaskSession ts = new TaskSession();
			ISession result = ts.MainSession;
			// Falls back to the factory session when the task session has no main session.
			if (result == null)
			{
				result = SessionFactoryLoader.GetSession();
			}
			return result;
		}

		private static DataAccessor GetDataAccesor()
		{
			return new DataAccessor(GetSession());
		}
	}
}
