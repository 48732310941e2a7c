/*
 * File utilities, including storing a string as a zip archive with one entry named "text". Both
 * writing and reading pass through a sibling ".tmp" file.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace DallaRia.Common
{
    public static class FileHelper
    {
        public static void ForceDeleteFile(string path)
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}


		public static string GetDirectoryName(string fileName)
		{
			var fi = new FileInfo(fileName);

			return fi.DirectoryName;
		}


        public static void WriteAllTextZip(string path, string contents)
		{
			var fileInfo = new FileInfo(path);

			var tmp = path + ".tmp";

			File.WriteAllText(tmp, contents);

			// ZipArchiveMode.Create opens the file as new and fails if it already exists, so any
			// old archive is removed first.
			ForceDeleteFile(path);

			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				archive.CreateEntryFromFile(tmp, "text");
            }

			File.Delete(tmp);
		}


		public static string ReadAllTextZip(string path)
		{
			var tmp = path + ".tmp";

			using (var archive = ZipFile.Open(path, ZipArchiveMode.Read))
			{
				// ExtractToFile without overwrite fails if a .tmp file is still there from an
				// earlier run.
				archive.GetEntry("text")
						.ExtractToFile(tmp);
            }

			if (File.Exists(tmp))
			{
				string text = File.ReadAllText(tmp);

				File.Delete(tmp);

				return text;
			}

			return null;
		}


		public static string AppendToFileName(string fileName, string text)
		{
			int lastDot = fileName.LastIndexOf('.');

			if (lastDot < 0)
			{
				throw new ArgumentOutOfRangeException($"Invalid fileName: {fileName}");
			}

			// The text goes before the last dot, so "log.txt" with "_old" gives "log_old.txt".
			return string.Concat(fileName.Substring(0, lastDot), text, fileName.Substring(lastDot));
		}
	}//FileHelper
}//DallaRia
