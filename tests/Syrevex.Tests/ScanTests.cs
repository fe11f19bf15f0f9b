/*
 * Drives the scanner view, found under "scanner", and the scan service with keys, handler messages
 * and the ADP_CAMERA and ADP_CAMERA_STATE environment variables. The tests change those variables
 * while the program runs to remove, restore or alter the camera. Checks read the view's buttons
 * and panels, ADPFusion2 statics and SenseInfo.xml. Message checks go through Localization keys,
 * so they hold in any language. Each wait uses Until with a label naming what it waits for.
 */
using System;
using System.IO;
using Syrevex;
using UnityEngine;
using UnitySense;
using Xunit;

// The scan jobs of ScannerView and Fusion2Service, driven as the scanner's buttons and keys drive them.
public class ScanTests
{
	static ScannerView View { get { return Session.Get<ScannerView>("scanner"); } }
	/// <summary>
	/// A button counts as shown only when it is active and its UIButton is enabled. An active but
	/// disabled button gives false.
	/// </summary>
	static bool Shown(GameObject button) { return button.activeSelf && button.GetComponent<UIButton>().enabled; }
	/// <summary>
	/// The key is turned into the current language's text before the search.
	/// </summary>
	static bool Says(Session s, string obj, string key) { return s.Look(obj).Contains(Localization.Get(key)); }
	static void Key(Session s, string key) { s.Send("key " + key); s.Frames(2); }

	// The help message box is out (maximised) with this message in it.
	static bool HelpShows(ScannerView v, GameObject msg) { return msg.activeSelf && v.scanMessageFrame.topAnchor.absolute == 24; }
	static bool HelpHidden(ScannerView v) { return v.scanMessageFrame.topAnchor.absolute == 164; }

	[Fact]
	public void ConnectMapsTheCameraAndPushesTheSavedSettings()
	{
		using (var s = new Session("IVCAM")) {
			// The settings are written before ToScanner, so the camera connection reads them and
			// pushes them to ADPFusion2.
			var info = new SenseInfo();
			info.settingsInfo.portraitF200 = info.settingsInfo.trackAssist = info.settingsInfo.advancedTracking = true;
			info.settingsInfo.brightnessCorrection = false;
			info.WriteXML(s.Pdp + "/system/SenseInfo.xml");
			s.ToScanner();
			Assert.Equal("F200", s.Scan.GetProductName());
			Assert.True(ADPFusion2.GetPortrait() && ADPFusion2.GetTrackAssist() && ADPFusion2.GetColor());
			Assert.False(ADPFusion2.GetBrightnessCorrection());
			Assert.True(Shown(View.startScanButton) && View.scanSettingsButton.GetComponent<UIButton>().enabled);
		}
	}

	[Fact]
	public void UnpluggingShowsError1AndPluggingBackReconnects()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			Key(s, "Space");
			// An empty camera variable takes the camera away in the middle of a scan. Error_1 must
			// follow, with the start and settings buttons disabled and no pause button.
			Environment.SetEnvironmentVariable("ADP_CAMERA", "");
			s.Until(() => Says(s, "MessageBar", "Error_1"), what: "Error_1");
			Assert.False(v.startScanButton.GetComponent<UIButton>().enabled || v.scanSettingsButton.GetComponent<UIButton>().enabled);
			Assert.False(v.pauseScanButton.activeSelf);
			Environment.SetEnvironmentVariable("ADP_CAMERA", "DS4");
			s.Until(() => Shown(v.startScanButton), what: "the reconnection");
			Assert.True(s.Scan.HasScanner() && Says(s, "MessageBar", "Tip_4"));
		}
	}

	[Fact]
	public void NoCameraAtTheStartThenPluggedIn()
	{
		// The session starts with no camera, so the scanner opens on Error_1 until the variable
		// names one.
		using (var s = new Session("").ToScanner()) {
			var v = View;
			Assert.True(Says(s, "MessageBar", "Error_1"));
			Assert.False(v.startScanButton.GetComponent<UIButton>().enabled);
			Environment.SetEnvironmentVariable("ADP_CAMERA", "DS4");
			s.Until(() => Shown(v.startScanButton), what: "the connection");
			Assert.Equal("R200", s.Scan.GetProductName());
		}
	}

	[Fact]
	public void ChoosingTheTargetSavesIt()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			string xml = s.Pdp + "/system/SenseInfo.xml";
			// Each target choice is written to the file at once: object as 0, full head as 1, full
			// body as 2. Only the chosen button stays active.
			s.Send("send scanner OnFullHeadObjectSelected");
			Assert.Contains("<Target>1</Target>", File.ReadAllText(xml));
			Assert.True(v.fullHeadObjectSelectedButton.activeSelf && !v.objectSelectedButton.activeSelf);
			s.Send("send scanner OnFullBodyObjectSelected");
			Assert.Contains("<Target>2</Target>", File.ReadAllText(xml));
			Assert.True(v.fullBodyObjectSelectedButton.activeSelf && !v.fullHeadObjectSelectedButton.activeSelf);
			s.Send("send scanner OnObjectSelected");
			Assert.Contains("<Target>0</Target>", File.ReadAllText(xml));
			Assert.Equal(ADPFusion2.Target.TargetObject, s.Scan.GetTarget());
		}
	}

	[Fact]
	public void ScanPauseResumeRestartFinishToTheEditor()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			// Space alternates between pausing and resuming, and the pause or resume button shows
			// which state is current.
			Key(s, "Space");
			Assert.True(v.pauseScanButton.activeSelf && ADPFusion2.IsScanning());
			Key(s, "Space");
			Assert.True(v.resumeScanButton.activeSelf && !ADPFusion2.IsScanning());
			Key(s, "Space");
			Assert.True(v.pauseScanButton.activeSelf && ADPFusion2.IsScanning());
			// Restart asks first. Losing the data returns to the start button without scanning.
			s.Send("send scanner RestartScanSelected");
			Assert.True(v.loseScanDataDialog.activeSelf);
			s.Send("send scanner OnLoseDataAndRestartScan");
			Assert.True(Shown(v.startScanButton) && !v.loseScanDataDialog.activeSelf && !ADPFusion2.IsScanning());
			s.Send("send scanner StartScanSelected");
			s.Frames(1);
			// Return finishes the scan. The four model-creation messages must appear in order
			// before the editor takes over.
			Key(s, "Return");
			// The lambda captures the loop variable itself. This works because each Until is done
			// polling before step is incremented.
			for (int step = 1; step <= 4; step++)
				s.Until(() => Says(s, "modalWaitPanel", "CreateModel_Step" + step), what: "step " + step);
			s.Until(() => !s.App.IsScanModeActive(), what: "the editor");
			Assert.False(v.gameObject.activeSelf || v.modalWaitPanel.activeSelf);
			var mesh = s.Scan.GetUnityMesh().GetComponent<MeshFilter>().sharedMesh;
			// The finished mesh has 8 vertices with bounds from 0 to 0.1 on every axis.
			Assert.Equal(8, mesh.vertices.Length);
			Assert.Equal(new Vector3(0, 0, 0), mesh.bounds.min);
			Assert.Equal(new Vector3(0.1f, 0.1f, 0.1f), mesh.bounds.max);
		}
	}

	[Fact]
	public void TheCountdownRunsBeforeTheScanWhenItIsOn()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			s.Send("send ApplicationShellInterface OnShowSettingsMenu");
			s.Send("send settingsMenu OnAdvancedSettings");
			// With the countdown on, the scan starts only after the count reaches 1 and its label
			// hides. Until then nothing scans and no pause button shows.
			s.Send("send advancedSettingsDialog OnCountdownEnable");
			s.Send("send scanner StartScanSelected");
			s.Frames(1);
			Assert.Equal("5", v.countOne.GetComponent<UILabel>().text);
			s.Until(() => v.countOne.GetComponent<UILabel>().text == "1", what: "the count");
			Assert.False(ADPFusion2.IsScanning() || v.pauseScanButton.activeSelf);
			s.Until(() => !v.countOne.activeSelf, what: "the countdown's end");
			Assert.True(ADPFusion2.IsScanning() && v.pauseScanButton.activeSelf);
		}
	}

	[Fact]
	public void RestartKeepingTheDataFinishesTheScan()
	{
		using (var s = new Session().ToScanner()) {
			Key(s, "Space");
			s.Send("send scanner RestartScanSelected");
			// Keeping the data goes straight to model creation, ending in the same 8-vertex mesh.
			s.Send("send scanner OnDoNotLoseScanData");
			Assert.True(Says(s, "modalWaitPanel", "CreateModel_Step1"));
			s.Until(() => !s.App.IsScanModeActive(), what: "the editor");
			Assert.Equal(8, s.Scan.GetUnityMesh().GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		}
	}

	[Fact]
	public void AScanWithoutAMeshGoesBackWithError3()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			// An empty cube.obj in the session folder leaves the scan without a mesh. The program
			// shows Error_3 and stays in scan mode with the start button back.
			File.WriteAllText(s.Dir + "/cube.obj", "");
			Key(s, "Space");
			Key(s, "Return");
			s.Until(() => Says(s, "MessageBar", "Error_3"), what: "Error_3");
			s.Frames(2);
			Assert.True(v.gameObject.activeSelf && Shown(v.startScanButton) && !v.modalWaitPanel.activeSelf);
			Assert.True(s.App.IsScanModeActive());
		}
	}

	[Fact]
	public void ScanHelpFollowsTheCameraState()
	{
		using (var s = new Session().ToScanner()) {
			var v = View;
			Key(s, "Space");
			// Each state is set, its message is waited for, and then the state is set back to
			// tracking until the help hides. That way every state starts from hidden help.
			foreach (var state in new[] { "lost", "holdstill", "toofast" }) {
				var msg = state == "lost" ? v.ScanHelpLostTrackingMsg : state == "holdstill" ? v.ScanHelpHoldStillMsg : v.ScanHelpMovingTooFastMsg;
				Environment.SetEnvironmentVariable("ADP_CAMERA_STATE", state);
				s.Until(() => HelpShows(v, msg), what: state);
				Environment.SetEnvironmentVariable("ADP_CAMERA_STATE", "tracking");
				s.Until(() => HelpHidden(v), what: "the end of " + state);
			}
		}
	}
}
