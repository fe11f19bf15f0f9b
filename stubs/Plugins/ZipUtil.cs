// Stands in for the ZipUtil plugin: writes a zip holding the given files, each under its own file name.
using System.IO;
using System.IO.Compression;

public static class ZipUtil {
	public static void Zip(string zipFileName, params string[] files) {
		if (File.Exists(zipFileName)) File.Delete(zipFileName);
		using (ZipArchive zip = ZipFile.Open(zipFileName, ZipArchiveMode.Create)) {
			foreach (string file in files) zip.CreateEntryFromFile(file, Path.GetFileName(file));
		}
	}
}
