// Stand-in for the framework's Sage.Data.AOF.DataAccessor: runs the commands of a command set,
// the file <set>.txt beside the binaries with a "Name=SQL" line each, on the session's database.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Sage.AOF;

namespace Sage.Data.AOF
{
	public class DataAccessor
	{
		private readonly ISession m_session;

		public DataAccessor(ISession session)
		{
			m_session = session;
		}

		public DataTable GetDataTable(string setName, string commandName, WorkingSet ws)
		{
			using (SqliteConnection connection = Open())
			{
				DataTable table = new DataTable();
				table.Load(CreateCommand(connection, setName, commandName, ws).ExecuteReader());
				return table;
			}
		}

		public void ExecuteNonQueryCommand(string setName, string commandName, WorkingSet ws)
		{
			using (SqliteConnection connection = Open())
			{
				CreateCommand(connection, setName, commandName, ws).ExecuteNonQuery();
			}
		}

		// Inserts the table's Added rows with the command's "<command>.Insert" statement, in one
		// transaction, each column's value as the parameter @<column>.
		public void UpdateFromDataTable(string setName, string commandName, DataTable table, WorkingSet ws)
		{
			using (SqliteConnection connection = Open())
			using (SqliteTransaction transaction = connection.BeginTransaction())
			{
				SqliteCommand insert = CreateCommand(connection, setName, commandName + ".Insert", ws);
				foreach (DataRow row in table.Rows)
				{
					if (row.RowState != DataRowState.Added) continue;
					insert.Parameters.Clear();
					foreach (DataColumn column in table.Columns)
					{
						insert.Parameters.AddWithValue("@" + column.ColumnName, row[column]);
					}
					insert.ExecuteNonQuery();
				}
				transaction.Commit();
			}
		}

		private SqliteConnection Open()
		{
			SqliteConnection connection = new SqliteConnection(m_session.ConnectionString);
			connection.Open();
			return connection;
		}

		// Each working set value takes the place of its name in the command's text; a record
		// number range "_RNF_ = a,b" selects the rowids a to b.
		private static SqliteCommand CreateCommand(SqliteConnection connection, string setName, string commandName, WorkingSet ws)
		{
			string text = null;
			foreach (string line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, setName + ".txt")))
			{
				string[] parts = line.Split('=', 2);
				if (parts[0] == commandName) text = parts[1];
			}
			foreach (KeyValuePair<string, object> value in ws)
			{
				text = text.Replace(value.Key, Regex.Replace(value.Value.ToString(), @"_RNF_ = (\d+),(\d+)", "rowid BETWEEN $1 AND $2"));
			}
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = text;
			return command;
		}
	}
}
