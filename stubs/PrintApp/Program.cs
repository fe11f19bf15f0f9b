// Stand-in for the print application: records the file it was given (path and size, a line of
// $SERVICES_DATA/print.log, or of print.log next to itself when SERVICES_DATA is unset).
using System;
using System.IO;

namespace PrintApp
{
	static class Program
	{
		static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : "";
			string size = File.Exists(file) ? new FileInfo(file).Length.ToString() : "missing";
			string folder = Environment.GetEnvironmentVariable("SERVICES_DATA");
			if (string.IsNullOrEmpty(folder))
				folder = AppDomain.CurrentDomain.BaseDirectory;
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, "print.log"), DateTime.Now.ToString("s") + "\t" + file + "\t" + size + "\n");
			return 0;
		}
	}
}
