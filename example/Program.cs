using System;
using System.Data;
using Sage.Logging;

// Moves the QXM log records into QLM, then deletes the log ids given as arguments.
bool hasRecords = LogMover.AreThereQXMLogRecords();
Console.WriteLine("AreThereQXMLogRecords: " + hasRecords);
string error;
if (hasRecords)
{
	LogMover.MoveLogFromQxmToQlm(out error);
	Console.WriteLine("MoveLogFromQxmToQlm: " + (error.Length == 0 ? "succeeded" : error));
}
if (args.Length > 0)
{
	DataTable rows = new DataTable();
	rows.Columns.Add("LLOGID", typeof(string));
	rows.Columns.Add("LDTLS", typeof(bool));
	foreach (string id in args) rows.Rows.Add(id, true);
	LogMover.DeleteLogs(rows, out error);
	Console.WriteLine("DeleteLogs: " + (error.Length == 0 ? "succeeded" : error));
}
