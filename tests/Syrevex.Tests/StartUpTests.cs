/*
 * Starts the program through Session and checks what the start-up sets up: the gates to the
 * scanner, the activation stop, the command-line flags, window and close actions, DPI scaling,
 * debug labels and the play-mode checks. Private ParseCommandLine is reached by reflection, and
 * the window state is read through user32's IsIconic. Closing ends the whole process, so that test
 * starts a separate mono child and scripts it through standard input. UNITY_DPI and
 * SYREVEX_PLAYMODE_TESTS are process-wide, so the tests that set them clear them in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using UnitySense;
using Xunit;

public class StartUpTests
{
	[Fact]
	public void StartsThroughTheSplashAndTheGatesToTheScanner()
	{
		using (var s = new Session()) {
			s.ToScanner();
			Assert.Contains("Point the camera", s.Look("MessageBar"));
			Assert.True(File.Exists(s.Pdp + "/system/SenseInfo.xml"));
			// in a view wider than the camera image, the preview keeps the image's aspect: its pixels are drawn square
			foreach (var w in new[] { "3DView", "TopToolBar", "MessageBar" }) Session.Get<UIWidget>(w).width = 3200;
			Session.Get<UIWidget>("3DView").height = 1800;
			Session.Find("TopToolBar").transform.localPosition = new Vector3(0, 850, 0);
			Session.Find("MessageBar").transform.localPosition = new Vector3(0, -850, 0);
			Session.Get<Syrevex.ScanRenderer2>("ScannerBackgroundFrame").ForceScanImageRectUpdate();
			s.Frames(2);
			Vector3 preview = Session.Find("ScannerBackgroundFrame").transform.localScale;
			Assert.InRange(Math.Abs(preview.x / preview.y), 0.99, 1.01);
		}
	}

	// A camera that needs activation stops at the dialog; an empty code is refused. No code is entered.
	[Fact]
	public void ACameraThatNeedsActivationShowsTheDialogAndKeepsThePreviewHidden()
	{
		using (var s = new Session("IVCAM15")) {
			s.Until(() => Session.Find("ActivationDialog") != null && s.App.GetIntroVideoIsDone(), what: "the activation dialog");
			// Thirty extra frames give the preview a chance to show, which it must not.
			s.Frames(30);
			Assert.Contains("ScannerBackgroundFrame (inactive)", s.Look("ScannerBackgroundFrame"));
			Assert.DoesNotContain("ActivationError", s.Look("Activation"));
			// No code has been typed, so the check is refused, the error shows and the activation
			// flag stays false.
			s.Send("send Activation CheckActivation");
			s.Frames(2);
			Assert.Contains("ActivationError", s.Look("Activation"));
			Assert.False(s.Scan.GetActivationCheck());
			Assert.Contains("ScannerBackgroundFrame (inactive)", s.Look("ScannerBackgroundFrame"));
		}
	}

	// The arguments as Start hands them on (the test host's own arguments can't be set).
	static void ParseCommandLine(ApplicationView app, params string[] args)
	{
		// The args array is wrapped in an object[] so it goes to the method as its one string[]
		// parameter; Invoke wraps any exception it throws in a TargetInvocationException.
		typeof(ApplicationView).GetMethod("ParseCommandLine", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { args });
	}

	[Fact]
	public void OutputAndOnceSetFreeformModeItsPathAndRunOnce()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			ParseCommandLine(s.App, "--once", "--output=/tmp/out.obj");
			Assert.True(s.App.IsRunningInFreeformMode());
			Assert.Equal("/tmp/out.obj", s.App.GetCommandArgFilePath());
			Assert.True(s.App.IsFreeformRunOnceSet());
		}
	}

	[Fact]
	public void TheOutputAliasSetsFreeformMode()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			// The slash-prefixed, capitalised alias sets freeform mode and the path but not
			// run-once.
			ParseCommandLine(s.App, "/Output=/tmp/out.obj");
			Assert.True(s.App.IsRunningInFreeformMode());
			Assert.Equal("/tmp/out.obj", s.App.GetCommandArgFilePath());
			Assert.False(s.App.IsFreeformRunOnceSet());
		}
	}

	// --output= is required: without it the parse fails and --once takes no effect either.
	[Fact]
	public void OnceWithoutOutputIsRefused()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			ParseCommandLine(s.App, "--once");
			Assert.False(s.App.IsFreeformRunOnceSet());
			Assert.False(s.App.IsRunningInFreeformMode());
		}
	}

	[DllImport("user32.dll")]
	static extern bool IsIconic(IntPtr window);

	[Fact]
	public void MinimiseMinimisesTheWindow()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			s.Frames(2);
			// No frame runs between the command and the check, so the window must be minimised by
			// the time the command returns.
			Assert.False(IsIconic(new Syrevex.WindowUtils().GetAppWindowHandle()));
			s.Send("send ApplicationShellInterface OnMinimizeApplication");
			Assert.True(IsIconic(new Syrevex.WindowUtils().GetAppWindowHandle()));
		}
	}

	// Close ends the process at once, so it runs as a child; the second send covers a slow start.
	[Fact]
	public void CloseWithNoUnsavedChangesEndsTheProgram()
	{
		// The child gets its own data folder with a fresh update-check time, as Session writes, so
		// start-up does not call the update service; it is deleted in finally.
		string pdp = Path.Combine(Path.GetTempPath(), "syrevex-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(pdp + "/system");
		File.WriteAllText(pdp + "/system/SenseUpdateCheck.txt", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
		var start = new ProcessStartInfo("mono", "Syrevex.exe") {
			WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false,
			RedirectStandardInput = true, RedirectStandardOutput = true
		};
		// Mono's path mapping, so paths are matched whatever their case and separators.
		start.EnvironmentVariables["MONO_IOMAP"] = "all";
		start.EnvironmentVariables["ADP_CAMERA"] = "DS4";
		start.EnvironmentVariables["UNITY_PERSISTENT_DATA_PATH"] = pdp;
		try {
			using (var p = Process.Start(start)) {
				// If a close ends the program, "> look MessageBar" is never echoed; the second
				// close covers a first one sent before start-up had finished.
				p.StandardInput.Write("frames 150\nsend ApplicationShellInterface OnCloseApplication\nframes 150\n" +
					"send ApplicationShellInterface OnCloseApplication\nframes 30\nlook MessageBar\nquit\n");
				p.StandardInput.Close();
				// Standard output is read to the end before waiting for exit, so a full pipe
				// cannot block the child.
				string output = p.StandardOutput.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				Assert.Contains("> send ApplicationShellInterface OnCloseApplication", output);
				Assert.DoesNotContain("> look MessageBar", output);
				Assert.NotEqual(0, p.ExitCode);
			}
		} finally {
			Directory.Delete(pdp, true);
		}
	}

	[Fact]
	public void TheTrackAssistIndicatorFollowsTheSettingAndTheCamera()
	{
		using (var s = new Session().ToScanner()) {
			Assert.Contains("trackAssistIndicator (inactive)", s.Look("trackAssistIndicator"));
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Send("send settingsMenu OnAdvancedSettings");
			s.Frames(2);
			s.Send("send advancedSettingsDialog/trackAssistToggle/ToggleOffButton OnClick");
			s.Frames(2);
			// With track assist switched off in advanced settings, the indicator shows its
			// inactive sprite; a lost camera state switches it to the active one.
			Assert.Contains("trackAssistIndicatorInactive", s.Look("trackAssistIndicator"));
			Environment.SetEnvironmentVariable("ADP_CAMERA_STATE", "lost");
			s.Frames(2);
			string lost = s.Look("trackAssistIndicator");
			Assert.Contains("trackAssistIndicatorActive", lost);
			Assert.DoesNotContain("trackAssistIndicatorInactive", lost);
			s.Send("send advancedSettingsDialog/trackAssistToggle/ToggleOnButton OnClick");
			s.Frames(2);
			// Switching track assist back on hides the indicator again.
			Assert.Contains("trackAssistIndicator (inactive)", s.Look("trackAssistIndicator"));
		}
	}

	// 1080 pixels at 192 dpi over the 160 dpi base; a screen that reports no dpi is not scaled.
	[Fact]
	public void TheUIRootsHeightFollowsTheScreensDpi()
	{
		Environment.SetEnvironmentVariable("UNITY_DPI", "192");
		try {
			using (var s = new Session()) {
				s.Until(() => s.App != null);
				s.Frames(2);
				// 1080 × 160 / 192 = 900.
				Assert.Equal(900, Session.Get<UIRoot>("UI Root").manualHeight);
			}
			Environment.SetEnvironmentVariable("UNITY_DPI", "0");
			using (var s = new Session()) {
				s.Until(() => s.App != null);
				s.Frames(2);
				// A dpi of 0 leaves the base height of 1080.
				Assert.Equal(1080, Session.Get<UIRoot>("UI Root").manualHeight);
			}
		} finally {
			Environment.SetEnvironmentVariable("UNITY_DPI", null);
		}
	}

	[Fact]
	public void TheDKeyShowsAndHidesTheDisplayInfo()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			s.Frames(2);
			s.Send("key d");
			s.Frames(3);
			// 96 is the DPI reported when UNITY_DPI is not set.
			Assert.Contains("DPI = 96", s.Look("displayLabel"));
			s.Send("key d");
			s.Frames(3);
			Assert.DoesNotContain("DPI", s.Look("displayLabel"));
		}
	}

	[Fact]
	public void TheFrameTimeIsShown()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null);
			s.Frames(100);
			// 1000 ms / 30 frames = 33.3 ms.
			Assert.Contains("GUI.Label: 33.3 ms (30 fps)", s.Look("UI Root"));
		}
	}

	// The intro video's background closes it and shows the preview again.
	[Fact]
	public void ADialogsBackgroundDismissesIt()
	{
		using (var s = new Session().ToScanner()) {
			s.Send("send ApplicationShellInterface OnPlayIntroVideo");
			s.Frames(2);
			Assert.Contains("IntroVideoDialog (active)", s.Look("IntroVideoDialog"));
			s.Send("send IntroVideoDialog/BackgroundSprite OnClick");
			s.Frames(2);
			Assert.Contains("IntroVideoDialog (inactive)", s.Look("IntroVideoDialog"));
			Assert.Contains("ScannerBackgroundFrame (active)", s.Look("ScannerBackgroundFrame"));
		}
	}

	// Each check, put in the scene by the setting, presses its button 5 s after the scene starts.
	[Fact]
	public void ThePlayModeChecksPressTheScanAndGalleryButtons()
	{
		try {
			Environment.SetEnvironmentVariable("SYREVEX_PLAYMODE_TESTS", "scan");
			using (var s = new Session()) {
				s.Until(() => Session.Find("PlayModeTests") != null);
				float start = Time.time;
				s.Until(() => Session.Find("pauseScanButton") != null, what: "the scan");
				// Timed from when the check object appears; up to 0.2 s past the 5 s press is
				// accepted.
				Assert.InRange(Time.time - start, 5f, 5.2f);
			}
			Environment.SetEnvironmentVariable("SYREVEX_PLAYMODE_TESTS", "gallery");
			using (var s = new Session()) {
				s.Until(() => Session.Find("PlayModeTests") != null);
				float start = Time.time;
				s.Until(() => Session.Find("galleryLayer") != null, what: "the gallery");
				Assert.InRange(Time.time - start, 5f, 5.2f);
			}
		} finally {
			Environment.SetEnvironmentVariable("SYREVEX_PLAYMODE_TESTS", null);
		}
	}
}
