/*
 * Tests LogMover's move of QXM records and attached files into QLM, its deletion of logs with
 * their detail files, and its error messages, against a SQLite log.db in the folder that PVDATA
 * names. Each test first calls Use to reset its own folder and database, then calls LogMover and
 * checks the tables through Query and the files on disk. The tests change the process-wide PVDATA,
 * so each depends on its own Use call coming before any LogMover call.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
using Sage.Logging;
using Xunit;

public class LogMoverTests
{
	[DllImport("libc")]
	private static extern int setenv(string name, string value, int overwrite);

	// Makes an empty folder, points PVDATA at it for .NET and native code, and runs sql on its log.db.
	private static string Use(string folder, string sql = null)
	{
		// Deleting the folder first drops the log.db and files of an earlier run, so each test
		// starts empty.
		if (Directory.Exists(folder)) Directory.Delete(folder, true);
		Directory.CreateDirectory(folder);
		Environment.SetEnvironmentVariable("PVDATA", folder);
		setenv("PVDATA", folder, 1);
		// The schema script runs in the same command ahead of sql, so the inserts find their
		// tables.
		if (sql != null) Query(folder, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.sql")) + sql);
		return folder;
	}

	private static string Query(string folder, string sql)
	{
		using (SqliteConnection connection = new SqliteConnection("Data Source=" + folder + "/log.db;Pooling=False"))
		{
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			// Gives the first column of the first row; a null result becomes an empty string.
			return Convert.ToString(command.ExecuteScalar());
		}
	}

	[Fact]
	public void MovesQxmIntoQlm()
	{
		string folder = Use("/tmp/logmover/move/pvdata", "INSERT INTO QXM VALUES ('a', 1), ('b', 0), ('c', 1); INSERT INTO QLM VALUES ('c', 0);");
		Directory.CreateDirectory(folder + "/master_qxm/attachedfiles/sub");
		File.WriteAllText(folder + "/master_qxm/attachedfiles/sub/style.xsl", "x");
		Assert.True(LogMover.AreThereQXMLogRecords());
		LogMover.MoveLogFromQxmToQlm(out string error);
		Assert.Equal(string.Empty, error);
		// QLM already holds c with 0, so c stays 0 although QXM had c with 1.
		Assert.Equal("a1,b0,c0", Query(folder, "SELECT group_concat(LLOGID || LDTLS) FROM (SELECT * FROM QLM ORDER BY LLOGID)"));
		Assert.Equal("0", Query(folder, "SELECT COUNT(*) FROM QXM"));
		Assert.True(File.Exists(folder + "/master_qlm/attachedfiles/sub/style.xsl"));
		Assert.False(Directory.Exists(folder + "/master_qxm/attachedfiles"));
		Assert.False(LogMover.AreThereQXMLogRecords());
	}

	[Fact]
	public void MovesEveryChunk()
	{
		// The recursive query inserts r1 to r100001, and every one must reach QLM.
		string folder = Use("/tmp/logmover/chunks/pvdata", "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 100001) INSERT INTO QXM SELECT 'r' || i, 0 FROM n;");
		LogMover.MoveLogFromQxmToQlm(out string error);
		Assert.Equal(string.Empty, error);
		Assert.Equal("100001", Query(folder, "SELECT COUNT(*) FROM QLM"));
	}

	[Fact]
	public void ReportsFailures()
	{
		// Here PVDATA ends in data rather than pvdata, and the move is expected to fail with this
		// message.
		Use("/tmp/logmover/errors/data");
		LogMover.MoveLogFromQxmToQlm(out string error);
		Assert.Equal("Could not locate the Global PVData folder.  Unable to copy the log details.", error);
		Use("/tmp/logmover/errors/pvdata");
		LogMover.DeleteLogs(new DataTable(), out error);
		Assert.Equal("Unable to open the Log File for deletion of log records.  No records were deleted", error);
		// Only the .NET variable changes here, to a folder that does not exist, and the check
		// still reports records.
		Environment.SetEnvironmentVariable("PVDATA", "/tmp/logmover/none/pvdata");
		Assert.True(LogMover.AreThereQXMLogRecords());
	}

	[Fact]
	public void DeletesLogsAndTheirDetails()
	{
		string folder = Use("/tmp/logmover/delete/pvdata", "INSERT INTO QLM VALUES ('x', 1), ('y', 0), ('z', 0);");
		Directory.CreateDirectory(folder + "/details");
		File.WriteAllText(folder + "/details/x.eled", "x");
		File.WriteAllText(folder + "/details/y.eled", "y");
		DataTable rows = new DataTable();
		rows.Columns.Add("LLOGID", typeof(string));
		rows.Columns.Add("LDTLS", typeof(bool));
		rows.Rows.Add("x", true);
		// Only logs whose LDTLS is true lose their .eled file, so x's file goes and y's stays.
		rows.Rows.Add("y", false);
		LogMover.DeleteLogs(rows, out string error);
		Assert.Equal(string.Empty, error);
		Assert.Equal("z", Query(folder, "SELECT group_concat(LLOGID) FROM QLM"));
		Assert.False(File.Exists(folder + "/details/x.eled"));
		Assert.True(File.Exists(folder + "/details/y.eled"));
	}
}
