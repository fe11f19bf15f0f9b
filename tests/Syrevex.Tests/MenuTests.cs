/*
 * Drives the toolbar menus and the dialogs behind them by sending named handler messages, keys and
 * mouse events through a Session. Each result is checked in up to three places: the object tree
 * (through Look or Active), the SenseInfo.xml file in the session's data folder, and static
 * program state such as Localization or ADPFusion2. Most tests first move the program to the
 * scanner with ToScanner. The help center and intro video tests wait on a bare Session, because
 * those dialogs appear at start. Restart reloads the program on the same data folder, so a test
 * can check which choices survive a second start.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Syrevex;
using Syrevex.Start;
using UnityEngine;
using UnitySense;
using Xunit;

// The toolbar menus, settings, advanced settings, help menu, help center, intro video and language,
// driven as their buttons do; checked on screen (look), in SenseInfo.xml and in the program's state.
public class MenuTests
{
	/// <summary>
	/// Reads the whole file on every call, so a check made right after a Send sees what that
	/// handler wrote. The tests search the text for "&lt;Tag&gt;value&lt;" fragments rather than
	/// parsing the XML.
	/// </summary>
	static string Info(Session s) { return File.ReadAllText(s.Pdp + "/system/SenseInfo.xml"); }

	/// <summary>
	/// activeInHierarchy is false when any parent is inactive, so a child of a hidden menu counts
	/// as hidden. A name that Find cannot resolve also gives false instead of throwing.
	/// </summary>
	static bool Active(string name) { var go = Session.Find(name); return go != null && go.activeInHierarchy; }

	// The program started again on the same data folder, to the scanner.
	static void Restart(Session s) { Player.Reset(); Program.Load(); s.ToScanner(); }

	/// <summary>
	/// The &amp;&amp; stops before Get when the object is inactive. The cast to MovieTexture throws
	/// if the texture is of another type, so only a movie texture can count as playing.
	/// </summary>
	static bool Playing(string video) {
		return Active("IntroVideoDialog/" + video) && ((MovieTexture)Session.Get<UITexture>("IntroVideoDialog/" + video).mainTexture).isPlaying;
	}

	/// <summary>
	/// Opening one toolbar menu closes the one opened before it and swaps its button to the plain
	/// variant. Starting a scan closes any open menu and disables the toolbar until the scan is
	/// abandoned.
	/// </summary>
	[Fact]
	public void ToolbarMenusShowOneAtATimeCloseOnAnOutsideClickAndAreDisabledWhileScanning()
	{
		using (var s = new Session().ToScanner()) {
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			Assert.True(Active("settingsMenu") && Active("settingsButtonSelected"));
			s.Send("send ApplicationShellInterface OnShowHelpMenu");
			Assert.True(Active("helpMenu") && !Active("settingsMenu") && Active("settingsButton"));
			s.Send("send ApplicationShellInterface OnShowAccountMenu");
			Assert.True(Active("accountMenu") && !Active("helpMenu"));
			// The press and release at a point outside every menu are a frame apart, so they
			// arrive as separate events. The two frames after them let the outside-click handler
			// run before the menu is looked at.
			s.Send("mouse down 10 10");
			s.Frames(1);
			s.Send("mouse up 10 10");
			s.Frames(2);
			// Look marks a hidden object with "(inactive)", so this checks that the menu still
			// exists but is hidden.
			Assert.Contains("accountMenu (inactive)", s.Look("accountMenu"));

			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Send("send scanner StartScanSelected");
			s.Frames(2);
			Assert.True(!Active("settingsMenu") && Active("settingsButtonDisabled") && Active("helpButtonDisabled"));
			// Restarting with data loss ends the scan, and the normal toolbar buttons replace
			// their disabled variants.
			s.Send("send scanner OnLoseDataAndRestartScan");
			Assert.True(Active("settingsButton") && !Active("settingsButtonDisabled") && Active("accountButton"));
		}
	}

	/// <summary>
	/// Each click goes to the On or Off button of a toggle, and the settings file is expected to
	/// hold the new value straight away.
	/// </summary>
	[Fact]
	public void SettingsTogglesChangeTheProgramAndAreSavedForTheNextStart()
	{
		using (var s = new Session().ToScanner()) {
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Frames(1);
			// With the default camera the portrait toggle is present but hidden.
			Assert.Contains("portraitToggleObject (inactive)", s.Look("portraitToggleObject"));
			s.Send("send settingsMenu/targetRingToggle/ToggleOnButton OnClick");
			s.Send("send settingsMenu/objectRecognitionToggle/ToggleOnButton OnClick");
			s.Send("send settingsMenu/displayWireframeToggle/ToggleOffButton OnClick");
			s.Send("send settingsMenu/displayTextureToggle/ToggleOnButton OnClick");
			s.Frames(2);
			Assert.False(Active("scanner/targetRingImage"));
			Assert.True(Session.Get<WireframeRendering>("3DCamera").useWireframeRendering);
			var info = Info(s);
			// Each fragment ends with "<", so a value such as "Hide" cannot match the start of a
			// longer value.
			foreach (var saved in new[] { "<TargetRing>Hide<", "<ObjectRecognition>Hide<", "<DisplayStyle>2<", "<DisplayTextures>No<" })
				Assert.Contains(saved, info);

			// After the reload, each toggle is read back from SenseInfo. Three of them show their
			// Off button and the wireframe toggle shows its On button, matching the clicks above.
			Restart(s);
			Assert.True(Session.Get<WireframeRendering>("3DCamera").useWireframeRendering);
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Frames(1);
			foreach (var toggle in new[] { "targetRingToggle", "objectRecognitionToggle", "displayTextureToggle" })
				Assert.Contains("ToggleOffButton", s.Look("settingsMenu/" + toggle));
			Assert.Contains("ToggleOnButton", s.Look("settingsMenu/displayWireframeToggle"));
		}
	}

	// An F250 needs activation: only what comes before the gate (no code is entered).
	[Fact]
	public void PortraitToggleShowsTheSavedStateForAnF250()
	{
		// This camera name stops start-up at the activation gate, so the test waits for the
		// install to complete instead of calling ToScanner.
		using (var s = new Session("IVCAM15")) {
			s.Until(() => s.App != null && s.Scan.IsInstallComplete());
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Frames(2);
			Assert.Contains("ToggleOnButton", s.Look("portraitToggleObject/displayPortraitToggle"));
			Assert.True(ADPFusion2.GetPortrait());
			// A click on the On button turns portrait off both in ADPFusion2 and in the saved
			// file.
			s.Send("send displayPortraitToggle/ToggleOnButton OnClick");
			Assert.False(ADPFusion2.GetPortrait());
			Assert.Contains("<PortraitScannerOrientationF250>No<", Info(s));
		}
	}

	[Fact]
	public void AdvancedSettingsReachTheScannerAndSenseInfo()
	{
		using (var s = new Session().ToScanner()) {
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			// Opening advanced settings closes the settings menu behind it.
			s.Send("send settingsMenu OnAdvancedSettings");
			s.Frames(1);
			Assert.False(Active("settingsMenu"));
			Assert.Contains("UISlider.value: 0.666666", s.Look("resolutionSlider"));
			// "type" sets a slider's value directly. The saved numbers are not the slider
			// fractions themselves: 0.3 on the countdown slider is expected in the file as 3.
			s.Send("type resolutionSlider 1");
			s.Send("type objectSizeSlider 0");
			s.Send("type countDownSlider 0.3");
			foreach (var toggle in new[] { "trackAssistToggle/ToggleOffButton", "brightnessCorrectionToggle/ToggleOnButton",
				"advancedTrackingToggle/ToggleOffButton", "countdownToggle/ToggleOffButton", "imagePromptToggle/ToggleOnButton" })
				s.Send("send advancedSettingsDialog/" + toggle + " OnClick");
			Assert.True(ADPFusion2.GetTrackAssist() && !ADPFusion2.GetBrightnessCorrection() && ADPFusion2.GetColor());
			Assert.True(s.Scan.IsCountdownTimerEnabled() && !s.Scan.IsImagePromptEnabled());
			Assert.Equal(ADPFusion2.ObjectSize.ObjectSizeSmall, s.Scan.GetObjectSize());
			var info = Info(s);
			foreach (var saved in new[] { "<Resolution>3<", "<ObjectSize>0<", "<CountdownTimeR200>3<", "<ShowCountdownTimerR200>Yes<",
				"<TrackAssist>Yes<", "<BrightnessCorrection>No<", "<UseAdvancedTracking>Yes<", "<PromptForImageCapture>No<" })
				Assert.Contains(saved, info);

			// The duration is changed on the scan service directly and not through the slider.
			// Switching tabs must read it back, so the slider is expected to show 1.
			s.Scan.SetCountDownTimeDuration(10);
			s.Send("send advancedSettingsDialog OnSelectTab2");
			Assert.Contains("UISlider.value: 1", s.Look("countDownSlider"));
			s.Send("send advancedSettingsDialog OnSelextTab1");
			Assert.Contains("ToggleOnButton", s.Look("trackAssistToggle"));
		}
	}

	[Fact]
	public void HelpMenuOpensItsDialogsAndTheLocalisedPdfWhenThereIsOne()
	{
		// The localised guide is created by copying the plain one, and the finally block deletes
		// it even if a Send throws.
		string assets = Application.dataPath + "/StreamingAssets/", guide = assets + "Sense2_HF1_UserGuide_English.pdf";
		using (var s = new Session().ToScanner()) {
			File.Copy(assets + "Sense2_HF1_UserGuide.pdf", guide, true);
			try {
				s.Send("send ApplicationShellInterface OnShowHelpMenu");
				foreach (var pdf in new[] { "TrackAssist", "UserGuide", "ScanTipsGuide", "Acknowledgements" })
					s.Send("send helpMenu OnShow" + pdf);
			} finally { File.Delete(guide); }
			// Each help entry is checked through the OpenURL line it leaves in the session output.
			// The user guide resolves to the _English copy because it exists.
			foreach (var url in new[] { "Sense_TrackAssist.pdf", "Sense2_HF1_UserGuide_English.pdf",
				"elneTro_Sense_Best_Practices.pdf", "elneTro_Open_Source_Acknowledgements.pdf" })
				Assert.Contains("OpenURL " + assets + url, s.Output);
			// The help menu is reopened before each dialog because opening a dialog closes the
			// menu. All three dialogs are still open at the end.
			foreach (var dialog in new[] { "About", "LanguageSelector", "HelpCenter" }) {
				s.Send("send ApplicationShellInterface OnShowHelpMenu");
				s.Send("send helpMenu OnShow" + dialog);
				Assert.False(Active("helpMenu"));
			}
			Assert.True(Active("aboutDialog") && Active("languageSelectorDialog") && Active("helpCenterWindow"));
		}
	}

	[Fact]
	public void HelpCenterPagesKeyDontShowAgainAndTutorialVideo()
	{
		// No ToScanner here: the help center opens on its own at start, with its don't-show-again
		// toggle off.
		using (var s = new Session()) {
			s.Until(() => Active("helpCenterWindow"), what: "the help center");
			Assert.Contains("ToggleOffButton", s.Look("doNotShowAgainToggle"));
			s.Send("send helpCenterWindow OnShowScanningTips");
			// Next slide from scanning tips moves to the user interface page and hides the help
			// center itself.
			s.Send("send scanningTipsPage onNextSlide");
			Assert.True(Active("userInterfacePage") && !Active("scanningTipsPage") && !Active("helpCenterWindow"));
			s.Send("send userInterfacePage onPreviousSlide");
			s.Send("send scanningTipsPage onReturnToMainMenu");
			Assert.True(Active("helpCenterWindow"));

			// The default browser, as the registry names it: a stand-in that records its arguments.
			string browser = s.Dir + "/browser.exe", opened = s.Dir + "/opened.txt";
			// The script writes its arguments to opened.txt. The chmod makes it executable so the
			// shell can run it.
			File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" > " + opened + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
			// Mono reads its registry from this folder, so the keys below are written under the
			// session folder.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", s.Dir + "/registry");
			// The command line of the registered program is the script followed by %1, the address
			// to open. The UserChoice entry below makes that program the handler for .htm.
			using (var k = Registry.ClassesRoot.CreateSubKey(@"SenseTestBrowser\shell\open\command"))
				k.SetValue(null, "\"" + browser + "\" %1");
			const string choice = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.htm\UserChoice";
			using (var k = Registry.CurrentUser.CreateSubKey(choice))
				k.SetValue("ProgId", "SenseTestBrowser");
			try {
				s.Send("send helpCenterWindow OnShowTutorialVideo");
				// The wait has a limit of 10, and the finally block removes the UserChoice key and
				// clears the variable even if the wait fails.
				s.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, 10, "the browser");
			} finally {
				Registry.CurrentUser.DeleteSubKeyTree(choice);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
			}
			// echo ends its output with a newline, hence the "\n" in the expected text.
			Assert.Equal("http://www.youtube.com/embed/CbYBjXgOwik?rel=0&autoplay=1\n", File.ReadAllText(opened));

			// Clicking the Off button turns don't-show-again on, and it is saved straight away.
			s.Send("send doNotShowAgainToggle/ToggleOffButton OnClick");
			Assert.Contains("<ShowHelpCenter>No<", Info(s));
			s.Send("send helpCenterWindow OnShowUserInterfaceTutorial");
			s.Send("send userInterfacePage onClose");
			Assert.True(s.App.GetHelpCenterIsDone() && !Active("userInterfacePage"));
			// The h key reopens the help center even after it is marked done.
			s.Send("key h");
			s.Frames(2);
			Assert.True(Active("helpCenterWindow"));

			// After the reload, the saved choice lets the start-up gates finish without showing
			// the help center.
			Player.Reset();
			Program.Load();
			s.Until(() => s.App != null && s.App.GetHelpCenterIsDone(), what: "the gates");
			Assert.False(Active("helpCenterWindow"));
		}
	}

	[Fact]
	public void IntroVideoPlaysAtStartIsDismissedAndPlaysAgainFromTheHelpMenu()
	{
		using (var s = new Session()) {
			// At start the intro video plays and is not yet marked done.
			s.Until(() => Playing("introVideoR200"), what: "the intro video");
			Assert.False(s.App.GetIntroVideoIsDone());
			// Turning the startup toggle off and then clicking the background dismisses the
			// dialog, marks it done and saves the choice.
			s.Send("send IntroVideoDialog/videoStartupToggle/ToggleOnButton OnClick");
			s.Send("send IntroVideoDialog/BackgroundSprite OnClick");
			Assert.False(Active("IntroVideoDialog"));
			Assert.True(s.App.GetIntroVideoIsDone());
			Assert.Contains("<ShowIntroVideo>No<", Info(s));
			s.ToScanner();

			s.Send("send ApplicationShellInterface OnShowHelpMenu");
			// Playing the video from the help menu closes the menu. When the video reaches its end
			// the dialog closes by itself, with no click.
			s.Send("send ApplicationShellInterface OnPlayIntroVideo");
			s.Until(() => Playing("introVideoR200"), what: "the video again");
			Assert.True(Active("IntroVideoDialog") && !Active("helpMenu"));
			s.Until(() => !Active("IntroVideoDialog"), what: "the video's end");

			// The saved choice keeps the video from opening after the reload.
			Restart(s);
			Assert.False(Active("IntroVideoDialog"));
		}
	}

	[Fact]
	public void ChoosingALanguageChangesLabelsAndFontsAndIsSavedOnlyWhenChanged()
	{
		using (var s = new Session().ToScanner()) {
			s.Send("send ApplicationShellInterface OnShowHelpMenu");
			s.Send("send helpMenu OnShowLanguageSelector");
			string path = s.Pdp + "/system/SenseInfo.xml";
			// The file's write time is set to a fixed past time. Choosing the language already in
			// use must leave that time unchanged, which shows nothing was written.
			var old = new DateTime(2000, 1, 1);
			File.SetLastWriteTimeUtc(path, old);
			s.Send("type languageSelectorDialog English");
			Assert.Equal(old, File.GetLastWriteTimeUtc(path));

			// Choosing Japanese changes the language, the saved setting, the label texts and the
			// label font. The next assertions check each of these.
			s.Send("type languageSelectorDialog Japanese");
			Assert.Equal("Japanese", Localization.language);
			Assert.Contains("<Language>Japanese<", Info(s));
			Assert.Contains("スキャン", s.Look("MessageBar"));
			Assert.Equal("JapaneseFont", Session.Get<UILabel>("MessageBar/MessageLabel").ambigiousFont.name);
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Frames(1);
			Assert.Contains("ターゲットリング", s.Look("targetRingToggle"));

			// After the reload, the language and the translated labels are read back from
			// SenseInfo.
			Restart(s);
			Assert.Equal("Japanese", Localization.language);
			Assert.Contains("スキャン", s.Look("MessageBar"));
		}
	}
}
