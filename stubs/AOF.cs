// Stand-in for the framework's Sage.AOF: the working set of named command values and the
// session interface.
using System.Collections.Generic;

namespace Sage.AOF
{
	public class WorkingSet : Dictionary<string, object>
	{
		public void SetValue(string name, object value)
		{
			this[name] = value;
		}
	}

	public interface ISession
	{
		// The connection string of the session's SQLite database.
		string ConnectionString { get; }
	}
}
