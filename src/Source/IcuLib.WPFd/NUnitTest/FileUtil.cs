using System;
using System.IO;

namespace VELMENO.UnitTest {
	public static class FileUtil {
		/// <summary>Creates the folder, and its parents, when missing.</summary>
		public static void MakeDir(string dir) {
			Directory.CreateDirectory(dir);
		}

		/// <summary>The full path of the file in dir.</summary>
		public static string FullPath(string dir, string filename) {
			return Path.GetFullPath(Path.Combine(dir,filename));
		}
	}
}
