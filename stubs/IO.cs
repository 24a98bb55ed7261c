// Stand-in for the framework's Sage.IO.PathUtils: the path and folder helpers LogMover calls.
using System.IO;

namespace Sage.IO
{
	public static class PathUtils
	{
		public static void AddTrailingSeparator(ref string path)
		{
			if (!Path.EndsInDirectorySeparator(path)) path += Path.DirectorySeparatorChar;
		}

		// Copies the whole tree under source into destination, creating the folders it needs.
		public static void CopyDirectory(string source, string destination, bool overwrite)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in Directory.GetFiles(source))
			{
				File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyDirectory(folder, Path.Combine(destination, Path.GetFileName(folder)), overwrite);
			}
		}
	}
}
