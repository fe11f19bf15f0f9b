/*
 * Checks analytics, update checks and activation against local services. The tests read those
 * services' records through Session.Recorded and steer them through the settings string given to
 * Session, as KEY=value pairs such as UPDATE_VERSION or UPDATE_FAIL. Events keeps only one
 * install's analytics records, so tests that share the recordings do not see each other's events.
 * Updates finds the UpdateManager again on every use, so it stays valid after Restart reloads the
 * program on the same data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using SimpleJSON;
using Syrevex;
using Syrevex.Start;
using UnityEngine;
using Xunit;

// Analytics, the update check and the activation page, against the stand-in services.
public class ServiceTests
{
	/// <summary>
	/// The installer the update service hands out is taken from the test assembly's folder.
	/// </summary>
	static readonly string Installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe");

	// A version newer than the program's 1.0.0 that no other test asks for.
	static string NewVersion() { return "1." + new System.Random().Next(100, 100000) + ".0"; }

	static string Upgrade(string version, int seconds) {
		// Builds space-separated pairs. For example, Upgrade("1.500.0", 2) gives
		// "UPDATE_VERSION=1.500.0 UPDATE_INSTALLER=", then the installer path, then "
		// UPDATE_DOWNLOAD_SECONDS=2".
		return "UPDATE_VERSION=" + version + " UPDATE_INSTALLER=" + Installer + " UPDATE_DOWNLOAD_SECONDS=" + seconds;
	}

	// The events the analytics service recorded for one install.
	static List<string> Events(string guid) {
		// Parses each recorded line as JSON, keeps those whose GUID matches, and returns their
		// event names in recorded order.
		return Session.Recorded("analytics.jsonl").Select(l => JSON.Parse(l)).Where(n => n["GUID"].Value == guid).Select(n => n["event"].Value).ToList();
	}

	static UpdateManager Updates { get { return Session.Get<UpdateManager>("UpdateManager"); } }

	// The program started again on the same data folder, as a second run.
	static void Restart() {
		Player.Reset();
		Program.Load();
	}

	static void CheckFromHelpMenu(Session s) {
		// The checking interface is expected to be active as soon as the message is sent, before
		// any reply.
		s.Send("send UpdateManager OnHelpUpdateManagerDialog");
		Assert.True(Updates.CheckingInterface.activeInHierarchy);
	}

	[Fact]
	public void InstallGuidIsKeptAndInstallNewIsSentOnTheFirstRunOnly()
	{
		using (var s = new Session()) {
			s.ToScanner();
			string guid = File.ReadAllText(s.Pdp + "/system/SenseInstall.txt");
			// The install id is 36 characters of lowercase hex digits and hyphens.
			Assert.Matches("^[0-9a-f-]{36}$", guid);
			s.Until(() => Events(guid).Contains("Install:New"), what: "Install:New");
			// the event's request completes with the service's reply
			s.Until(() => Analytics.Instance.analytics.isDone, what: "the analytics reply");
			Assert.Contains("200", Analytics.Instance.analytics.RequestResponse);
			CheckFromHelpMenu(s);
			s.Until(() => Events(guid).Contains("UpdateManager:Check"), what: "UpdateManager:Check");

			Restart();
			s.ToScanner();
			CheckFromHelpMenu(s);
			// A second run keeps the same id and adds a second check event, but it never sends
			// Install:New again.
			s.Until(() => Events(guid).Count(e => e == "UpdateManager:Check") == 2, what: "the second run's event");
			Assert.Equal(guid, File.ReadAllText(s.Pdp + "/system/SenseInstall.txt"));
			Assert.Equal(1, Events(guid).Count(e => e == "Install:New"));
		}
	}

	[Fact]
	public void NewerVersionIsDownloadedWithProgressThenItsInstallerStartsAndTheProgramQuits()
	{
		string v = NewVersion();
		using (var s = new Session(settings: Upgrade(v, 2))) {
			s.ToScanner();
			CheckFromHelpMenu(s);
			s.Until(() => Updates.PromptInterface.activeInHierarchy, what: "the prompt");
			string prompt = s.Look("UpdateDialog");
			Assert.Contains("UILabel.text: 1.0.0", prompt);
			Assert.Contains("UILabel.text: " + v, prompt);
			string guid = Analytics.Instance.installGUID;

			s.Send("send UpdateManager OnUpdateManagerDownloadBuild");
			// The pattern accepts 1% to 99%, so the wait ends only while a download is under way.
			s.Until(() => Regex.IsMatch(Updates.downloadPercent.text, "^[1-9][0-9]?%$"), what: "the progress");
			Assert.Contains("DownloadInterface", s.Look("UpdateDialog"));
			s.Until(() => Player.HasQuit, what: "the quit");
			// The installer runs after the program quits, outside any frame, so the test spins for
			// up to 30000 ms.
			Assert.True(SpinWait.SpinUntil(() => Session.Recorded("installer.log").Any(l => l.Contains(s.Pdp)), 30000), "the installer ran");
			Assert.Contains(Session.Recorded("update.jsonl"), l => l.Contains("\"download\"") && l.Contains(v));
			Assert.True(SpinWait.SpinUntil(() => Events(guid).Contains("UpdateManager:Download"), 10000));
		}
	}

	[Fact]
	public void ManualCheckSaysLatestVersionWhenNoneIsNewer()
	{
		using (var s = new Session(settings: "UPDATE_VERSION=1.0.0")) {
			s.ToScanner();
			CheckFromHelpMenu(s);
			s.Until(() => Updates.LatestVersionInterface.activeInHierarchy, what: "latest version");
			Assert.DoesNotContain("PromptInterface", s.Look("UpdateDialog"));
		}
	}

	[Fact]
	public void WeeklyCheckPromptsAtStartUpAndIsSkippedWithinSevenDays()
	{
		string v = NewVersion();
		// With updateCheck on, the prompt appears at start with no help menu action.
		using (var s = new Session(settings: Upgrade(v, 0), updateCheck: true)) {
			s.Until(() => Updates != null && Updates.PromptInterface.activeInHierarchy, what: "the prompt");
			Assert.Contains("UILabel.text: " + v, s.Look("UpdateDialog"));
			Assert.False(s.Scan.GetUpdateManagerCheckComplete());
			s.Send("send UpdateManager OnCloseUpdateManagerDialog");
			s.ToScanner();
			// The check time is saved in Unix seconds and must lie within 120 seconds of now.
			long last = long.Parse(File.ReadAllText(s.Pdp + "/system/SenseUpdateCheck.txt"));
			Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - last, 0, 120);

			// Only the output written after this point, the second run's, is searched.
			int start = s.Output.Length;
			Restart();
			s.ToScanner();
			Assert.DoesNotContain("Run Auto Update Check", s.Output.Substring(start));
			// Single shows that both runs together made one request for this version.
			Assert.Single(Session.Recorded("update.jsonl"), l => l.Contains("/" + v + "/"));
		}
	}

	[Fact]
	public void CancelDuringTheDownloadStopsItAndIsReported()
	{
		using (var s = new Session(settings: Upgrade(NewVersion(), 6))) {
			s.ToScanner();
			CheckFromHelpMenu(s);
			s.Until(() => Updates.PromptInterface.activeInHierarchy, what: "the prompt");
			s.Send("send UpdateManager OnUpdateManagerDownloadBuild");
			// The test waits for progress above 0 so that the cancel interrupts a running
			// download.
			s.Until(() => Updates.download != null && Updates.download.ProgressPercentage > 0, what: "the progress");
			s.Send("send UpdateManager OnCloseUpdateManagerDownloadBuild");
			string guid = Analytics.Instance.installGUID;
			s.Until(() => Events(guid).Contains("UpdateManager:DownloadCanceled"), what: "UpdateManager:DownloadCanceled");
			s.Frames(30);
			Assert.False(Updates.UpdateDialog.activeSelf);
			// After a cancel there is no downloaded file in temp, and the installer has not run
			// for this data folder.
			Assert.False(File.Exists(s.Pdp + "/temp/UnitySense.exe"));
			Assert.DoesNotContain(Session.Recorded("installer.log"), l => l.Contains(s.Pdp));
		}
	}

	[Fact]
	public void ServiceErrorClosesTheDialogAndLeavesNoCancelForTheNextDownload()
	{
		string v = NewVersion();
		using (var s = new Session(settings: "UPDATE_FAIL=1 " + Upgrade(v, 0))) {
			s.ToScanner();
			CheckFromHelpMenu(s);
			s.Until(() => !Updates.UpdateDialog.activeSelf, what: "the dialog to close");
			Assert.Contains(Session.Recorded("update.jsonl"), l => l.Contains("update service failure"));
			Assert.True(s.Scan.GetUpdateManagerCheckComplete());

			// the service back with a newer version: the download goes through to the installer
			File.WriteAllText(Session.ServicesData + "/settings.env", Upgrade(v, 0).Replace(' ', '\n') + "\n");
			CheckFromHelpMenu(s);
			s.Until(() => Updates.PromptInterface.activeInHierarchy, what: "the prompt");
			s.Send("send UpdateManager OnUpdateManagerDownloadBuild");
			s.Until(() => Player.HasQuit, what: "the quit");
			Assert.True(SpinWait.SpinUntil(() => Session.Recorded("installer.log").Any(l => l.Contains(s.Pdp)), 30000), "the installer ran");
		}
	}

	[Fact]
	public void GetACodeOpensTheActivationPage()
	{
		using (var s = new Session(camera: "IVCAM15")) {
			// This camera name leads to the activation dialog at start.
			s.Until(() => Activation.Instance != null && Activation.Instance.ActivationDialog.activeSelf, what: "the activation dialog");
			var act = Activation.Instance;
			s.Send("send Activation LaunchActivationBrowser");
			// The page path ends with the serial number shown in the dialog. It is checked three
			// ways: in the OpenURL line, by fetching the page, and in the pages record.
			string path = "/v1/sense/activate.redirect/" + act.SerialNumberField.text;
			Assert.Contains("OpenURL http://api.activation.example" + path, s.Output);
			Assert.Contains("<html>", new WebClient().DownloadString("http://api.activation.example" + path));
			Assert.Contains(Session.Recorded("pages.jsonl"), l => l.Contains("\"path\": \"" + path + "\""));
		}
	}
}
