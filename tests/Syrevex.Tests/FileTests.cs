/*
 * Drives the program's file jobs through a Session as the buttons do, checking the gallery folder
 * G on disk. Sessions are built by chaining: WithPlate writes a 1 m plate into the gallery,
 * ToScanner starts the scanner, and Scanned runs a scan into the editor so there are unsaved
 * changes; OpenPlate then opens the plate from the gallery. The program's own dialogs are answered
 * with send commands, while native save dialogs are answered by AnswerSaveDialog, which must be
 * armed before the command that opens one. Quitting is checked in a separate process through
 * Child, since quitting ends that process, and its echoed commands show how far it got.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnitySense;
using Xunit;
using Forms = System.Windows.Forms;

// The file jobs: open, save, delete, export, screenshot, print, and leaving the editor with unsaved changes.
public class FileTests
{
	/// <summary>
	/// Set once when the class loads; Plate keeps Session.Cube's face lines, from its first "f "
	/// on, over its own eight corners, so Width reads 1 for it.
	/// </summary>
	static readonly string G = Session.Gallery;
	// A box 1 m wide and deep, 2 cm thin.
	static readonly string Plate = "v 0 0 0\nv 1 0 0\nv 1 .02 0\nv 0 .02 0\nv 0 0 1\nv 1 0 1\nv 1 .02 1\nv 0 .02 1\n" +
		Session.Cube.Substring(Session.Cube.IndexOf("f "));

	/// <summary>
	/// The state's class name, compared with strings such as "EditorState" and "ScannerState".
	/// </summary>
	static string State(Session s) { return s.App.currentState.GetType().Name; }

	static float Width(Session s) {
		// With no mesh the six floats stay zero and Width is 0; the cases read b[3] - b[0] as the
		// extent across, 1 for the plate and under 0.2 for the scanned cube.
		var b = new float[6];
		if (s.Scan.GetADPMesh() != null) s.Scan.GetADPMesh().GetBoundingBox(b);
		return b[3] - b[0];
	}

	static Session WithPlate(Session s) {
		// Creates the gallery before writing into it and returns the same session so the call
		// chains into ToScanner.
		Directory.CreateDirectory(G);
		File.WriteAllText(G + "/plate.obj", Plate);
		return s;
	}

	// The cube in front of the camera scanned from the scanner into the editor: a new mesh, not saved.
	static Session Scanned(Session s) {
		s.Send("send scanner StartScanSelected");
		s.Until(() => Session.Find("completeScanButton") != null, what: "the scan");
		s.Send("send scanner CompleteScanSelected");
		// Waits for the editor and for the new mesh to count as unsaved, so callers can expect the
		// lose-changes prompt.
		s.Until(() => State(s) == "EditorState" && s.Scan.IsFileDirty(), what: "the editor");
		return s;
	}

	static GameObject Tile(string file) {
		// FirstOrDefault gives null when no tile shows the file, which lets Until poll for a tile
		// and the delete case check one is gone.
		var label = Session.Find("galleryLayer").GetComponentsInChildren<FileLabel>().FirstOrDefault(l => l.GetFilename() == file);
		return label == null ? null : label.gameObject;
	}

	// The gallery open and the plate's tile pressed.
	static void OpenPlate(Session s) {
		s.Send("send ApplicationShellInterface OnOpenGalleryView");
		s.Until(() => Tile("plate.obj") != null, what: "the gallery");
		// With the plate as the only model, the one cloned label is its tile.
		s.Send("send mFileLabelTemplate(Clone) OnClick");
		s.Send("send galleryLayer OnOpen");
		s.Frames(1);
	}

	// Answers the next save dialog from inside its modal loop (a WinForms timer ticks on this thread):
	// the file type at index type, if given, and the name; Cancel when name is null.
	static void AnswerSaveDialog(string name, int type = -1) {
		// The timer ticks every 100 ms on this thread while the modal dialog's loop runs, and is
		// disposed on a tick that finds a form so it does not tick again; the first combo box
		// takes the type index, the second the name, then Accept or Cancel is clicked.
		var timer = new Forms.Timer { Interval = 100 };
		timer.Tick += (o, e) => {
			foreach (var f in Forms.Application.OpenForms.Cast<Forms.Form>().ToArray()) {
				timer.Dispose();
				var boxes = f.Controls.OfType<Forms.ComboBox>().ToList();
				if (type >= 0) boxes[0].SelectedIndex = type;
				if (name != null) boxes[1].Text = name;
				((Forms.Button)(name != null ? f.AcceptButton : f.CancelButton)).PerformClick();
			}
		};
		// Armed before the send that opens the dialog, as that send returns only once the dialog
		// is closed.
		timer.Start();
	}

	// The program as a child process (its quit ends the process): start-up, a scan, then commands.
	static string Child(string commands, string args = "") {
		// Standard input and output are redirected: the script is written whole, then input is
		// closed so the program reaches its end.
		var start = new ProcessStartInfo("mono", "Syrevex.exe " + args) {
			WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false,
			RedirectStandardInput = true, RedirectStandardOutput = true };
		start.EnvironmentVariables["MONO_IOMAP"] = "all";
		using (var p = Process.Start(start)) {
			// Start-up frames, the help window closed, a scan completed, frames for the editor,
			// then the case's commands, 60 frames and a final look; output echoes each command
			// after "> ", so a missing "> look MessageBar" shows the process ended first.
			p.StandardInput.Write("frames 300\nsend helpCenterWindow onCloseHelpCenter\nframes 2\nsend scanner StartScanSelected\n" +
				"frames 120\nsend scanner CompleteScanSelected\nframes 780\n" + commands + "frames 60\nlook MessageBar\n");
			p.StandardInput.Close();
			// Output is read to the end before waiting, so a full output pipe cannot keep the
			// child from exiting; it then has two minutes to end.
			string output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000));
			return output;
		}
	}

	[Fact]
	public void OpensAModelFromTheGalleryInTheScanner() {
		using (var s = WithPlate(new Session()).ToScanner()) {
			OpenPlate(s);
			// The plate opens from disk, so nothing is unsaved and the message bar asks for a
			// tool.
			s.Until(() => State(s) == "EditorState" && Width(s) == 1);
			Assert.False(s.Scan.IsFileDirty());
			Assert.Contains("Select a tool", s.Look("MessageBar"));
		}
	}

	[Fact]
	public void OpensFromTheEditorAfterSavingOverAnExistingModel() {
		using (var s = Scanned(WithPlate(new Session()).ToScanner())) {
			OpenPlate(s);
			// Yes to keep the scan leads to the save dialog; the name exists, so the overwrite
			// prompt follows, and Yes writes the scan, whose corner gives the vertex line (0.1,
			// 0.1, 0.1), plus its thumbnail.
			s.Send("send confirmLoseChangesDialogLayer/Window/YesButton OnClick");
			s.Frames(1);
			s.Send("type saveDialogLayer/Window/SaveFileInputField plate");
			s.Send("send saveDialogLayer/Window/SaveButton OnClick");
			s.Frames(1);
			s.Send("send confirmOverwriteDialogLayer/Window/YesButton OnClick");
			s.Until(() => !s.Scan.IsFileDirty());
			Assert.Contains("v 0.1 0.1 0.1", File.ReadAllText(G + "/plate.obj"));
			Assert.True(File.Exists(G + "/plate_thumbnail.png"));
			Assert.Equal("EditorState", State(s));
		}
	}

	[Fact]
	public void OpensFromTheEditorWithoutSaving() {
		using (var s = Scanned(WithPlate(new Session()).ToScanner())) {
			OpenPlate(s);
			s.Send("send confirmLoseChangesDialogLayer/Window/NoButton OnClick");
			s.Until(() => Width(s) == 1 && !s.Scan.IsFileDirty());
			// No loses the scan: the gallery holds only the plate's file, with no saved scan or
			// thumbnail.
			Assert.Equal(new[] { G + "/plate.obj" }, Directory.GetFiles(G));
		}
	}

	[Fact]
	public void CancellingTheOpenKeepsTheUnsavedScan() {
		using (var s = Scanned(WithPlate(new Session()).ToScanner())) {
			OpenPlate(s);
			// A click on the prompt's background cancels it: still the editor, still the unsaved
			// cube, and the gallery closed.
			s.Send("send confirmLoseChangesDialogLayer/BackgroundSprite OnClick");
			s.Frames(5);
			Assert.Equal("EditorState", State(s));
			Assert.True(s.Scan.IsFileDirty() && Width(s) < 0.2f);
			Assert.Null(Session.Find("galleryLayer"));
		}
	}

	[Fact]
	public void AnExistingNameAsksAgainAndCancelOpensWithoutSaving() {
		using (var s = Scanned(WithPlate(new Session()).ToScanner())) {
			OpenPlate(s);
			s.Send("send confirmLoseChangesDialogLayer/Window/YesButton OnClick");
			s.Frames(1);
			s.Send("type saveDialogLayer/Window/SaveFileInputField plate");
			s.Send("send saveDialogLayer/Window/SaveButton OnClick");
			s.Frames(1);
			// No at the overwrite prompt goes back to the save dialog; Cancel there opens the
			// plate without saving, so its file is unchanged.
			s.Send("send confirmOverwriteDialogLayer/Window/NoButton OnClick");
			s.Frames(1);
			Assert.NotNull(Session.Find("saveDialogLayer"));
			s.Send("send saveDialogLayer/Window/CancelButton OnClick");
			s.Until(() => Width(s) == 1 && !s.Scan.IsFileDirty());
			Assert.Equal(Plate, File.ReadAllText(G + "/plate.obj"));
		}
	}

	[Fact]
	public void SavesIntoTheGalleryAndAsksBeforeOverwriting() {
		using (var s = Scanned(new Session().ToScanner())) {
			s.Send("send meshEditor ShowSaveToolbar");
			s.Send("type saveInputBox cup");
			s.Send("send saveFileLayer OnSaveFile");
			s.Frames(1);
			Assert.True(File.Exists(G + "/cup.obj") && File.Exists(G + "/cup_thumbnail.png"));
			Assert.False(s.Scan.IsFileDirty());
			Assert.Contains("Sense\\cup.obj", s.Look("MessageBar"));

			// The file is replaced by the plate so the overwrite can be seen: saving under the
			// same name only asks, and the file stays the plate until the confirmation.
			File.WriteAllText(G + "/cup.obj", Plate);
			s.Send("send meshEditor ShowSaveToolbar");
			s.Send("send saveFileLayer OnSaveFile");
			Assert.NotNull(Session.Find("modelAlreadyExistDialog"));
			Assert.Equal(Plate, File.ReadAllText(G + "/cup.obj"));
			s.Send("send meshEditor OnOverwriteModelConfirm");
			Assert.Contains("v 0.1 0.1 0.1", File.ReadAllText(G + "/cup.obj"));
		}
	}

	[Fact]
	public void AnEmptySaveNameBecomesSenseScan() {
		using (var s = Scanned(new Session().ToScanner())) {
			// A type command with no text empties the box before the save toolbar opens.
			s.Send("type saveInputBox");
			s.Send("send meshEditor ShowSaveToolbar");
			s.Send("send saveFileLayer OnSaveFile");
			Assert.True(File.Exists(G + "/SenseScan.obj"));
		}
	}

	[Fact]
	public void SavesFromTheGallerysSaveMode() {
		using (var s = Scanned(new Session().ToScanner())) {
			s.Send("send ApplicationShellInterface OnShowSaveDialog");
			s.Send("type galleryLayer/ButtonBar/SaveControls/SaveFileInputField mug");
			s.Send("send galleryLayer OnSave");
			s.Frames(1);
			Assert.True(File.Exists(G + "/mug.obj") && File.Exists(G + "/mug_thumbnail.png"));
		}
	}

	[Fact]
	public void DeletesTheModelWhoseButtonWasPressed() {
		using (var s = new Session()) {
			Directory.CreateDirectory(G);
			var png = new Texture2D(1, 1).EncodeToPNG();
			foreach (var n in new[] { "a", "b" }) {
				// Each model gets an obj naming its mtl, an mtl naming its skin, the skin and a
				// thumbnail: four files.
				File.WriteAllText(G + "/" + n + ".obj", "mtllib " + n + ".mtl\nusemtl m\n" + Session.Cube);
				File.WriteAllText(G + "/" + n + ".mtl", "newmtl m\nmap_Kd " + n + "_skin.png\n");
				File.WriteAllBytes(G + "/" + n + "_skin.png", png);
				File.WriteAllBytes(G + "/" + n + "_thumbnail.png", png);
			}
			s.ToScanner();
			s.Send("send ApplicationShellInterface OnOpenGalleryView");
			s.Until(() => Tile("b.obj") != null);
			// a is selected but b's delete button is pressed; after the confirmation all four of
			// b's files are gone and a's remain, so deletion follows the pressed button.
			Tile("a.obj").SendMessage("OnClick");
			Tile("b.obj").SendMessage("OnDeleteSelected");
			Assert.NotNull(Session.Find("confirmDeleteDialogLayer"));
			s.Send("send ApplicationShellInterface OnDeleteModelConfirm");
			Assert.Equal(new[] { "a.mtl", "a.obj", "a_skin.png", "a_thumbnail.png" }, Directory.GetFiles(G).Select(Path.GetFileName).OrderBy(f => f));
			s.Frames(3);
			Assert.Null(Tile("b.obj"));
			Assert.NotNull(Tile("a.obj"));
		}
	}

	[Fact]
	public void CancellingADeleteKeepsTheModel() {
		using (var s = WithPlate(new Session()).ToScanner()) {
			s.Send("send ApplicationShellInterface OnOpenGalleryView");
			s.Until(() => Tile("plate.obj") != null);
			s.Send("send mFileLabelTemplate(Clone) OnDeleteSelected");
			s.Send("send ApplicationShellInterface OnDeleteCancel");
			Assert.Null(Session.Find("confirmDeleteDialogLayer"));
			Assert.True(File.Exists(G + "/plate.obj"));
		}
	}

	[Fact]
	public void ExportsToObjStlPlyAndWrl() {
		using (var s = Scanned(new Session().ToScanner())) {
			string[] kinds = { "obj", "stl", "ply", "wrl" };
			for (int i = 0; i < kinds.Length; i++) {
				// Armed afresh for every export; the type index follows the kinds array, 0 for obj
				// up to 3 for wrl.
				AnswerSaveDialog("model", i);
				s.Send("send meshEditor OnExportFileDialog");
				Assert.Contains("Sense/model." + kinds[i], s.Look("MessageBar"));
			}
			Assert.StartsWith("v 0 0 0", File.ReadAllText(G + "/model.obj"));
			// Binary STL: an 80-byte header and a 4-byte count (84), then 50 bytes per triangle;
			// the cube's 12 triangles make 684.
			Assert.Equal(84 + 12 * 50, new FileInfo(G + "/model.stl").Length);
			Assert.StartsWith("ply\n", File.ReadAllText(G + "/model.ply"));
			Assert.StartsWith("#VRML V2.0", File.ReadAllText(G + "/model.wrl"));
			// Exporting does not count as saving: the scan stays unsaved.
			Assert.True(s.Scan.IsFileDirty());
		}
	}

	[Fact]
	public void CancellingTheExportWritesNothing() {
		using (var s = Scanned(new Session().ToScanner())) {
			AnswerSaveDialog(null);
			s.Send("send meshEditor OnExportFileDialog");
			// The cancelled dialog sets EXPORT_FAILED and no file is written.
			Assert.Equal(MeshView.MessageStates.EXPORT_FAILED, Session.Get<MeshView>("meshEditor").currentMessageState);
			Assert.Empty(Directory.GetFiles(G));
		}
	}

	[Fact]
	public void SavesAScreenshotAsPng() {
		using (var s = Scanned(new Session().ToScanner())) {
			// The dialog gets a full path without extension; .png is added, and the file must
			// start with the PNG signature bytes.
			AnswerSaveDialog(G + "/shot");
			s.Send("send meshEditor OnScreenshot");
			s.Until(() => File.Exists(G + "/shot.png"));
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(G + "/shot.png").Take(4));
			// the interface stays hidden to the end of the frame that takes the capture, then comes back
			Assert.Null(Session.Find("TopToolbarPanel"));
			s.Frames(1);
			Assert.NotNull(Session.Find("TopToolbarPanel"));
		}
	}

	[Fact]
	public void PrintsThroughThePrintApplicationOrSaysThereIsNone() {
		using (var s = Scanned(new Session().ToScanner())) {
			s.Send("send meshEditor On3DPrint");
			// With no print application set, the no-printer dialog opens.
			Assert.NotNull(Session.Find("noPrinterFoundDialogLayer"));

			// The print application through a script: the test host's own launcher can't start an exe.
			File.WriteAllText(s.Dir + "/print.sh", "#!/bin/sh\nexec mono '" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintApp.exe") + "' \"$@\"\n");
			Process.Start("chmod", "+x " + s.Dir + "/print.sh").WaitForExit();
			// SetEnvironmentVariable changes this process's environment, so both values stay set
			// for cases that run later in the same process.
			Environment.SetEnvironmentVariable("SERVICES_DATA", Session.ServicesData);
			Environment.SetEnvironmentVariable("SYREVEX_PRINT_APP", s.Dir + "/print.sh");
			s.Send("send meshEditor On3DPrint");
			// Polls the print log for the temporary model's path, with its double slash as
			// written, then a tab and 184.
			s.Until(() => Session.Recorded("print.log").Any(l => l.Contains(s.Pdp + "/temp/cubify//model2print.obj\t184")), 30);
		}
	}

	[Fact]
	public void GoesBackToTheScannerWithUnsavedChanges() {
		using (var s = Scanned(new Session().ToScanner())) {
			// A background click cancels the prompt and keeps the editor; then Yes and a name save
			// kept.obj and go to the scanner.
			s.Send("send ApplicationShellInterface OnSelectScannerAvaiable");
			s.Frames(1);
			s.Send("send confirmLoseChangesDialogLayer/BackgroundSprite OnClick");
			s.Frames(2);
			Assert.Equal("EditorState", State(s));

			s.Send("send ApplicationShellInterface OnSelectScannerAvaiable");
			s.Frames(1);
			s.Send("send confirmLoseChangesDialogLayer/Window/YesButton OnClick");
			s.Frames(1);
			s.Send("type saveDialogLayer/Window/SaveFileInputField kept");
			s.Send("send saveDialogLayer/Window/SaveButton OnClick");
			s.Until(() => State(s) == "ScannerState" && Session.Find("scanner") != null);
			Assert.True(File.Exists(G + "/kept.obj"));

			// A new scan makes the model unsaved again; No goes to the scanner saving nothing, so
			// the gallery still holds only the two files from the save of kept.
			Scanned(s).Send("send ApplicationShellInterface OnSelectScannerAvaiable");
			s.Frames(1);
			s.Send("send confirmLoseChangesDialogLayer/Window/NoButton OnClick");
			s.Until(() => State(s) == "ScannerState");
			Assert.False(s.Scan.IsFileDirty());
			Assert.Equal(2, Directory.GetFiles(G).Length);
		}
	}

	[Fact]
	public void ClosingWithUnsavedChangesSavesOrLosesThemAndQuits() {
		using (var s = new Session()) {
			// Close, Yes to save, then a name: the save button's echo is there and the final look
			// is not, so the program quit after saving.
			string saved = Child("send ApplicationShellInterface OnCloseApplication\nframes 1\n" +
				"send confirmLoseChangesDialogLayer/Window/YesButton OnClick\nframes 1\n" +
				"type saveDialogLayer/Window/SaveFileInputField last\nsend saveDialogLayer/Window/SaveButton OnClick\n");
			Assert.Contains("> send saveDialogLayer/Window/SaveButton", saved);
			Assert.DoesNotContain("> look MessageBar", saved);
			Assert.True(File.Exists(G + "/last.obj"));

			// Deleted so the second run, answered No, can show it writes nothing; there the quit
			// command brings the same prompt.
			File.Delete(G + "/last.obj");
			string lost = Child("quit\nframes 1\nsend confirmLoseChangesDialogLayer/Window/NoButton OnClick\n");
			Assert.Contains("> send confirmLoseChangesDialogLayer/Window/NoButton", lost);
			Assert.DoesNotContain("> look MessageBar", lost);
			Assert.False(File.Exists(G + "/last.obj"));
		}
	}

	[Fact]
	public void FreeformFinishSavesInMillimetresAndQuits() {
		using (var s = new Session()) {
			// With an output path given, finishing writes that file in millimetres, the cube's
			// corner at 0.1 m becoming 100, and the program quits.
			string output = Child("send meshEditor OnShowShareWindow\n", "--output=" + s.Dir + "/x.obj");
			Assert.DoesNotContain("> look MessageBar", output);
			Assert.Contains("v 100 100 100", File.ReadAllText(s.Dir + "/x.obj"));
		}
	}

	[Fact]
	public void ASmallEditKeepsTheView() {
		using (var s = WithPlate(new Session()).ToScanner()) {
			OpenPlate(s);
			s.Until(() => Width(s) == 1);
			var camera = s.Scan.GetOrbitCamera().GetComponent<Camera>();
			float size = camera.orthographicSize;
			// Surfacing narrows the 1 m plate, yet the orbit camera keeps its orthographic size.
			s.Send("send meshEditor OnSurfaceMesh");
			s.Until(() => Width(s) < 0.99f);
			Assert.Equal(size, camera.orthographicSize);
		}
	}

	[Fact]
	public void TheModelViewDrawsTheIgnoreRaycastLayer() {
		// Bits for layers 0, 1, 2 and 4, a mask of 23; layer 2 is Unity's built-in Ignore Raycast
		// layer.
		using (var s = new Session().ToScanner())
			Assert.Equal(1 << 0 | 1 << 1 | 1 << 2 | 1 << 4, s.Scan.GetOrbitCamera().GetComponent<Camera>().cullingMask);
	}
}
