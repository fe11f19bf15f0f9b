/*
 * Builds an open box as OBJ text, feeds it to the program as the scanned object and drives the
 * editor's tools through Session commands and mouse drags, checking the shown mesh's triangle
 * count, bounds and colours. Editor writes the file into the session directory, scans it into the
 * editor and asserts its 160 triangles, so every case starts from the same model. Drag and Slide
 * give each mouse event its own frame. UndoRedo then uses ADPUndo to show an applied edit is one
 * undo step, and cases that close a tool without applying expect the model back with nothing to
 * undo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Syrevex;
using UnityEngine;
using Xunit;

// The editing jobs on an open box scanned into the editor, driven as the buttons and the mouse do. On a
// 1920x1080 screen the box (x 0..0.1 across, z 0..0.1 up, depth y) shows at x 703..1217, y 283..797.
public class EditTests
{
	// An open box 10 cm wide with no top, each side split 4x4: 89 vertices, 160 triangles; grey from 0.3 at
	// the bottom to 0.7 at the rim.
	static string Tray() {
		var obj = new StringBuilder();
		var ids = new Dictionary<int, int>();
		// Returns the 1-based OBJ index of grid point (x, y, z), each 0..4 in steps of 2.5 cm,
		// writing its vertex line on first use; the key x*100+y*10+z is unique because every
		// coordinate is below 10, e.g. (4, 0, 2) gives 402, so corners shared by two sides are
		// written once.
		Func<int, int, int, int> v = (x, y, z) => {
			int i;
			if (!ids.TryGetValue(x * 100 + y * 10 + z, out i)) {
				ids[x * 100 + y * 10 + z] = i = ids.Count + 1;
				// Invariant culture prints a decimal point; the grey goes to r, g and b alike, 0.3
				// at z = 0 up to 0.7 at z = 4.
				obj.AppendFormat(CultureInfo.InvariantCulture, "v {0} {1} {2} {3} {3} {3}\n", x * 0.025f, y * 0.025f, z * 0.025f, 0.3f + 0.1f * z);
			}
			return i;
		};
		// Each side is an origin (first three numbers), an axis stepped by a (next three) and one
		// stepped by b (last three); the planes are z = 0, y = 0, y = 4, x = 0 and x = 4, none at
		// z = 4, so the top stays open.
		var sides = new[] { new[] { 0, 0, 0, 0, 1, 0, 1, 0, 0 }, new[] { 0, 0, 0, 1, 0, 0, 0, 0, 1 }, new[] { 0, 4, 0, 0, 0, 1, 1, 0, 0 },
			new[] { 0, 0, 0, 0, 0, 1, 0, 1, 0 }, new[] { 4, 0, 0, 0, 1, 0, 0, 0, 1 } };
		foreach (var f in sides)
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++) {
					var q = new int[4];
					for (int k = 0; k < 4; k++) {
						// Corners k = 0..3 are (i, j), (i+1, j), (i+1, j+1), (i, j+1), going round
						// the quad.
						int a = i + (k == 1 || k == 2 ? 1 : 0), b = j + (k >= 2 ? 1 : 0);
						q[k] = v(f[0] + f[3] * a + f[6] * b, f[1] + f[4] * a + f[7] * b, f[2] + f[5] * a + f[8] * b);
					}
					// Two triangles per quad sharing the diagonal q0-q2: 5 sides × 16 quads × 2 =
					// 160.
					obj.AppendFormat("f {0} {1} {2}\nf {0} {2} {3}\n", q[0], q[1], q[2], q[3]);
				}
		return obj.ToString();
	}

	// The program from its start, with the box scanned and shown in the editor.
	static Session Editor() {
		var s = new Session();
		File.WriteAllText(s.Dir + "/cube.obj", Tray());
		s.ToScanner();
		s.Send("send scanner StartScanSelected");
		s.Until(() => Session.Find("completeScanButton") != null, what: "the scan");
		s.Frames(30);
		s.Send("send scanner CompleteScanSelected");
		s.Until(() => Session.Find("editMenuLayer") != null && s.Scan.GetADPMesh() != null, what: "the editor");
		Assert.Equal(160, Tris(s));
		return s;
	}

	static Mesh Shown(Session s) { return s.Scan.GetUnityMesh().GetComponent<MeshFilter>().mesh; }
	static int Tris(Session s) { return Shown(s).triangles.Length / 3; }
	/// <summary>
	/// The mean red of all vertex colours; the box is grey, so red stands for all three channels.
	/// </summary>
	static float Red(Session s) { return Shown(s).colors.Average(c => c.r); }
	static bool Active(string name) { return Session.Find(name) != null; }

	// Press at one point, move through the others, release at the last.
	static void Drag(Session s, params int[] xy) {
		// Pairs of screen coordinates: (1280, 360, 1300, 591) presses at the first point, moves
		// once to the second and releases there; with only one pair there is no move. The frame
		// before each event and the two after the release let the program handle them apart.
		s.Send("mouse down " + xy[0] + " " + xy[1]);
		for (int i = 2; i < xy.Length; i += 2) {
			s.Frames(1);
			s.Send("mouse move " + xy[i] + " " + xy[i + 1]);
		}
		s.Frames(1);
		s.Send("mouse up " + xy[xy.Length - 2] + " " + xy[xy.Length - 1]);
		s.Frames(2);
	}

	// The edit, the first, is one step: undo brings back `before` triangles, redo `after`; the toolbar
	// shows after the edit.
	static void UndoRedo(Session s, int before, int after) {
		// After one undo nothing is left, which shows the edit was stored as a single step.
		Assert.True(Active("undoRedoToolbar") && !Active("applyToolbar"));
		s.Send("send meshEditor OnUndo");
		Assert.Equal(before, Tris(s));
		Assert.False(ADPUndo.CanUndo());
		s.Send("send meshEditor OnRedo");
		Assert.Equal(after, Tris(s));
	}

	[Fact]
	public void CropKeepsWhatTheDraggedRectangleHolds() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnCropMesh");
			s.Frames(2);
			Assert.Contains("Drag a rectangle", s.Look("MessageBar"));
			// From outside the box's lower right to the screen centre (960, 540), the middle of
			// the box; the kept part up to x and z of 0.05 is 8 quads of the bottom, 8 of the x =
			// 0 side and 4 of each y side: 24 quads, 48 triangles.
			Drag(s, 1440, 810, 1200, 700, 960, 540);
			s.Send("send meshEditor OnApply");
			s.Frames(2);
			Assert.Equal(48, Tris(s));
			Assert.Equal(0.05f, Shown(s).bounds.max.x, 4);
			Assert.Equal(0.05f, Shown(s).bounds.max.z, 4);
			UndoRedo(s, 160, 48);
			s.Send("send meshEditor OnShowSaveDialog");
			s.Send("type saveModelName cropped");
			// The file is saved after the redo, so it holds the cropped model, one f line per
			// triangle.
			s.Send("send meshEditor OnSelectSaveFile");
			s.Frames(2);
			Assert.Equal(48, File.ReadAllLines(Session.Gallery + "/cropped.obj").Count(l => l.StartsWith("f ")));
		}
	}

	[Fact]
	public void TrimCutsAlongTheDrawnLine() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnTrimMesh");
			s.Frames(2);
			// the line's end handle, then its start handle, to a level line at z = 0.06
			Drag(s, 1280, 360, 1300, 591);
			Drag(s, 640, 360, 600, 591);
			s.Send("send meshEditor OnApply");
			s.Frames(2);
			Assert.Equal(144, Tris(s));
			Assert.Equal(0.06f, Shown(s).bounds.max.z, 3);
			UndoRedo(s, 160, 144);
		}
	}

	[Fact]
	public void EraseRemovesWhatTheStrokesCoverInOneStep() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnEraseMesh");
			s.Frames(2);
			// The stroke across the middle removes triangles at once, before Apply; the second
			// stroke takes 16 more and Apply leaves the count as it is.
			Drag(s, 720, 540, 960, 540, 1200, 540);
			Assert.Equal(96, Tris(s));
			Drag(s, 720, 380, 1200, 380);
			Assert.Equal(80, Tris(s));
			s.Send("send meshEditor OnApply");
			s.Frames(2);
			Assert.Equal(80, Tris(s));
			// One undo goes straight back to 160, so both strokes are one step.
			UndoRedo(s, 160, 80);
		}
	}

	[Fact]
	public void FillClosesThePaintedHole() {
		using (var s = Editor()) {
			// The repair tools are opened before fill, solidify or surface is chosen.
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnFillMesh");
			s.Frames(2);
			// The rim has 16 edges, four per side; 16 new triangles and one new vertex (89 to 90)
			// are what closing a 16-edge loop round one added point gives.
			Drag(s, 720, 797, 1200, 797);
			s.Send("send meshEditor OnApply");
			s.Frames(2);
			Assert.Equal(176, Tris(s));
			Assert.Equal(90, Shown(s).vertices.Length);
			UndoRedo(s, 160, 176);
		}
	}

	[Fact]
	public void SolidifyClosesTheBox() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnSolidifyMesh");
			s.Frames(1);
			// One frame after the request the wait panel shows its message; two frames more and
			// the result is in place.
			Assert.Contains("Solidifying", s.Look("modalWaitPanel"));
			s.Frames(2);
			Assert.False(Active("modalWaitPanel"));
			Assert.Equal(176, Tris(s));
			UndoRedo(s, 160, 176);
		}
	}

	[Fact]
	public void SurfaceSmoothsTheCorners() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnSurfaceMesh");
			s.Frames(3);
			Assert.Equal(160, Tris(s));
			// Smoothing moves the surface past the box's x = 0 face and keeps the triangle count.
			Assert.True(Shown(s).bounds.min.x < -0.001f);
			UndoRedo(s, 160, 160);
			s.Send("send meshEditor OnUndo");
			// Assert.Equal goes through Equals, which in Vector3 compares each component exactly,
			// so undo must restore the bounds to zero itself, not merely near it.
			Assert.Equal(Vector3.zero, Shown(s).bounds.min);
		}
	}

	// A slider moved, then the mouse released, as a drag on it does.
	static void Slide(Session s, string slider, float value) {
		// Invariant culture gives a decimal point whatever the machine's culture; the press and
		// release at (300, 300) end the change.
		s.Send("send colorControlsLayer Set" + slider + "Slider " + value.ToString(CultureInfo.InvariantCulture));
		s.Send("mouse down 300 300");
		s.Frames(1);
		s.Send("mouse up 300 300");
		s.Frames(2);
	}

	[Fact]
	public void ColourBrightnessAndContrastAreApplied() {
		using (var s = Editor()) {
			float grey = Red(s);
			s.Send("send meshEditor OnColorMesh");
			s.Frames(2);
			Slide(s, "Brightness", 0.75f);
			// Both brightness cases fit an offset of the slider value minus 0.5: 0.75 adds 0.25
			// here, and 0.1 takes off more than 0.3 in the cancel case.
			Assert.Equal(grey + 0.25f, Red(s), 3);
			Slide(s, "Contrast", 0.75f);
			float adjusted = Red(s);
			// Contrast at 0.75 must bring the mean down by at least 0.01 from the brightened
			// value.
			Assert.True(adjusted < grey + 0.24f);
			s.Send("send meshEditor OnApply");
			s.Frames(2);
			Assert.False(Active("colorControlsLayer"));
			Assert.Equal(adjusted, Red(s), 4);
			Assert.True(Active("undoRedoToolbar"));
			s.Send("send meshEditor OnUndo");
			Assert.Equal(grey, Red(s), 4);
			s.Send("send meshEditor OnRedo");
			Assert.Equal(adjusted, Red(s), 4);
		}
	}

	[Fact]
	public void ColourCancelledRestoresTheColours() {
		using (var s = Editor()) {
			float grey = Red(s);
			s.Send("send meshEditor OnColorMesh");
			s.Frames(2);
			Slide(s, "Brightness", 0.1f);
			Assert.True(Red(s) < grey - 0.3f);
			s.Send("send meshEditor OnColorMeshUnselect");
			// Closing without Apply puts the grey back and stores no undo step.
			Assert.Equal(grey, Red(s), 4);
			Assert.False(ADPUndo.CanUndo());
		}
	}

	[Fact]
	public void UndoWithNothingLeftToUndoIsOffAndChangesNothing() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnSolidifyMesh");
			s.Frames(3);
			s.Send("send meshEditor OnUndo");
			s.Frames(1);
			// After the one undo the undo button is off and redo on; a further undo changes
			// nothing.
			Assert.False(Session.Get<UIButton>("undoButton").isEnabled);
			Assert.True(Session.Get<UIButton>("redoButton").isEnabled);
			s.Send("send meshEditor OnUndo");
			Assert.Equal(160, Tris(s));
			s.Send("send meshEditor OnRedo");
			Assert.Equal(176, Tris(s));
		}
	}

	[Fact]
	public void ClosingEraseWithoutApplyRevertsItsStrokes() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnEraseMesh");
			s.Frames(2);
			Drag(s, 720, 540, 1200, 540);
			Assert.Equal(96, Tris(s));
			s.Send("send meshEditor OnEraseMeshUnselect");
			// Closing erase without Apply brings back what the stroke removed and leaves nothing
			// to undo.
			Assert.Equal(160, Tris(s));
			Assert.False(ADPUndo.CanUndo());
		}
	}

	[Fact]
	public void ClosingCropWithoutApplyLeavesTheModel() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnCropMesh");
			s.Frames(2);
			Drag(s, 1440, 810, 960, 540);
			s.Send("send meshEditor OnCropMeshUnselect");
			s.Frames(2);
			// The rectangle goes with the tool: no Apply bar and the model unchanged.
			Assert.False(Active("applyToolbar"));
			Assert.Equal(160, Tris(s));
			Assert.False(ADPUndo.CanUndo());
		}
	}

	// The stroke's fill runs in the frame after its release: closing then is refused and the tool stays.
	[Fact]
	public void ClosingFillWhileItWorksKeepsTheTool() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnFillMesh");
			s.Frames(2);
			s.Send("mouse down 720 797");
			s.Frames(1);
			s.Send("mouse move 1200 797");
			s.Frames(1);
			s.Send("mouse up 1200 797");
			// Only one frame after the release, so the unselect comes while the fill is still due,
			// and is refused.
			s.Frames(1);
			s.Send("send meshEditor OnFillMeshUnselect");
			s.Frames(2);
			Assert.True(Active("fillButtonPressed") && Active("applyToolbar"));
			// The fill still happens: tool and Apply bar stay, and the count reaches 176.
			Assert.Equal(176, Tris(s));
			// A second unselect, with the fill done, closes the tool and drops the unapplied fill,
			// back to 160.
			s.Send("send meshEditor OnFillMeshUnselect");
			Assert.False(Active("fillButtonPressed"));
			Assert.Equal(160, Tris(s));
		}
	}

	[Fact]
	public void UndoComesBackWhenFinishIsClosed() {
		using (var s = Editor()) {
			s.Send("send meshEditor OnRepairMesh");
			s.Send("send meshEditor OnSolidifyMesh");
			s.Frames(3);
			s.Send("send meshEditor OnShowShareWindow");
			// The share window hides the undo bar, and closing it brings the bar back.
			Assert.False(Active("undoRedoToolbar"));
			s.Send("send meshEditor OnUnselectShareWindow");
			Assert.True(Active("undoRedoToolbar"));
		}
	}
}
