// Stand-in for the framework's Sage.Configuration.PathRegistrar: resolves a settings path.
using System;

namespace Sage.Configuration
{
	public static class PathRegistrar
	{
		// Expands the %NAME% environment variables in the path.
		public static string ResolveUrl(string url)
		{
			return Environment.ExpandEnvironmentVariables(url);
		}
	}
}
