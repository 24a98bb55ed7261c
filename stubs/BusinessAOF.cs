// Stand-in for the framework's Sage.Business.AOF sessions: the factory's session is the SQLite
// database log.db in the folder that PVDATA names, created with the schema Log.sql when missing.
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Sage.AOF;

namespace Sage.Business.AOF
{
	public class TaskSession
	{
		public ISession MainSession { get; set; }
	}

	public static class SessionFactoryLoader
	{
		public static ISession GetSession()
		{
			string database = Path.Combine(Environment.GetEnvironmentVariable("PVDATA"), "log.db");
			bool exists = File.Exists(database);
			Session session = new Session("Data Source=" + database + ";Pooling=False");
			if (!exists)
			{
				using (SqliteConnection connection = new SqliteConnection(session.ConnectionString))
				{
					connection.Open();
					SqliteCommand command = connection.CreateCommand();
					command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.sql"));
					command.ExecuteNonQuery();
				}
			}
			return session;
		}

		private class Session : ISession
		{
			public Session(string connectionString)
			{
				ConnectionString = connectionString;
			}

			public string ConnectionString { get; }
		}
	}
}
