using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syrevex.Start;
using UnityEngine;
using UnitySense;
using Xunit;

// The program, started in this process as its start joins it (Program.Load), with its own data folder,
// camera settings and service settings; typed commands drive it, frames run without pacing.
public sealed class Session : IDisposable
{
	public static readonly string Docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
	public static readonly string Gallery = Docs + "/Example Vendor/Sense";
	public static readonly string ServicesData = Environment.GetEnvironmentVariable("SERVICES_DATA") ?? "/tmp/syrevex-services";
	public readonly string Dir, Pdp;
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	// settings: the stand-in services' settings for this test, `NAME=value` words. Unless updateCheck,
	// the weekly update check ran a moment ago, so the start-up doesn't call the update service.
	// pdp: a persistent data folder to reuse (the caller deletes it).
	public Session(string camera = "DS4", string settings = "", bool updateCheck = false, string pdp = null)
	{
		Dir = Path.Combine(Path.GetTempPath(), "syrevex-test-" + Guid.NewGuid().ToString("N"));
		Pdp = pdp ?? Dir + "/pdp";
		Directory.CreateDirectory(Dir);
		Directory.CreateDirectory(Pdp + "/system");
		if (!updateCheck)
			File.WriteAllText(Pdp + "/system/SenseUpdateCheck.txt", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
		File.WriteAllText(Dir + "/cube.obj", Cube);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Pdp);
		Environment.SetEnvironmentVariable("ADP_CAMERA", camera);
		Environment.SetEnvironmentVariable("ADP_CAMERA_OBJ", Dir + "/cube.obj");
		Environment.SetEnvironmentVariable("ADP_CAMERA_STATE", null);
		Environment.SetEnvironmentVariable("SYREVEX_PRINT_APP", null);
		if (Directory.Exists(Gallery))
			Directory.Delete(Gallery, true);
		Directory.CreateDirectory(ServicesData);
		File.WriteAllText(ServicesData + "/settings.env", settings.Replace(' ', '\n') + "\n");
		Console.SetOut(new Tee(console, output));
		Player.Reset();
		Program.Load();
	}

	// An eight-vertex box 10 cm wide, the object in front of the camera stand-in.
	public const string Cube = "v 0 0 0\nv 0.1 0 0\nv 0.1 0.1 0\nv 0 0.1 0\nv 0 0 0.1\nv 0.1 0 0.1\nv 0.1 0.1 0.1\nv 0 0.1 0.1\n" +
		"f 1 3 2\nf 1 4 3\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\nf 2 3 7\nf 2 7 6\nf 3 4 8\nf 3 8 7\nf 4 1 5\nf 4 5 8\n";

	public string Output { get { return output.ToString(); } }

	// One typed command, as on the program's standard input.
	public void Send(string line) { Player.Command(line); }

	// Frames until done() holds; fails the test after `seconds` of real time.
	public void Until(Func<bool> done, float seconds = 60, string what = null)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done()) {
			Assert.True(clock.Elapsed.TotalSeconds < seconds && !Player.HasQuit, "timed out waiting for " + (what ?? "the program"));
			Player.Frames(1);
			if (clock.ElapsedMilliseconds > 2000) System.Threading.Thread.Sleep(1);
		}
	}

	public void Frames(int n) { Player.Frames(n); }

	// What `look` prints for an object: its state and the texts of it and its active children.
	public string Look(string obj)
	{
		int start = output.GetStringBuilder().Length;
		Player.Command("look " + obj);
		return output.ToString().Substring(start);
	}

	public static GameObject Find(string name) { return GameObject.Find(name); }
	public static T Get<T>(string name) where T : Component { var go = Find(name); return go == null ? null : go.GetComponent<T>(); }
	public ApplicationView App { get { return Get<ApplicationView>("ApplicationShellInterface"); } }
	public ScanApplication Scan { get { return App.GetScanApplication(); } }

	// Through the splash screen and the start-up gates to the scanner with its preview shown.
	public Session ToScanner()
	{
		Until(() => App != null && Scan != null && Scan.IsInstallComplete(), what: "the install");
		Until(() => App.GetIntroVideoIsDone() && Scan.GetActivationCheck() && Scan.GetUpdateManagerCheckComplete(), what: "the gates");
		Until(() => App.GetHelpCenterIsDone() || Find("helpCenterWindow") != null, what: "the help center");
		if (!App.GetHelpCenterIsDone())
			Send("send helpCenterWindow onCloseHelpCenter");
		Frames(2);
		return this;
	}

	// The lines a service recorded in one of its .jsonl files.
	public static List<string> Recorded(string file)
	{
		string path = ServicesData + "/" + file;
		return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
	}

	public void Dispose()
	{
		Player.Reset();
		Console.SetOut(console);
		try { Directory.Delete(Dir, true); } catch (IOException) { }
	}

	sealed class Tee : TextWriter
	{
		readonly TextWriter a, b;
		public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
		public override System.Text.Encoding Encoding { get { return a.Encoding; } }
		public override void Write(char value) { lock (b) { a.Write(value); b.Write(value); } }
		public override void Write(string value) { lock (b) { a.Write(value); b.Write(value); } }
		public override void WriteLine(string value) { lock (b) { a.WriteLine(value); b.WriteLine(value); } }
	}
}
