// Stand-in for the product installer that the update manager downloads and starts: records that it ran
// (a line of $SERVICES_DATA/installer.log; SERVICES_DATA defaults to /tmp/syrevex-services, as for the services).
using System;
using System.IO;
using System.Reflection;

namespace Installer
{
	static class Program
	{
		static int Main(string[] args)
		{
			string folder = Environment.GetEnvironmentVariable("SERVICES_DATA");
			if (string.IsNullOrEmpty(folder))
				folder = "/tmp/syrevex-services";
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, "installer.log"), DateTime.Now.ToString("s") + "\t" + Assembly.GetEntryAssembly().Location + "\t" + string.Join(" ", args) + "\n");
			return 0;
		}
	}
}
