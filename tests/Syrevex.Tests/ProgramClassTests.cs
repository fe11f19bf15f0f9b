using System;
using System.IO;
using Syrevex;
using UnityEngine;
using Xunit;

public class ProgramClassTests
{
	[Fact]
	public void SettingsWrittenBySettersAreReadBackByANewADPServiceWin()
	{
		string pdp = Path.Combine(Path.GetTempPath(), "syrevex-test-" + Guid.NewGuid().ToString("N"));
		try {
			using (var s = new Session(pdp: pdp)) {
				s.Until(() => s.App != null && s.Scan != null && s.Scan.IsInstallComplete());
				s.Scan.ScanTrackAssistEnable();
				s.Scan.SetObjectSize(ADPFusion2.ObjectSize.ObjectSizeLarge);
				s.Scan.sketchfabInfo.modelInfo.model_Name = "Vase";
				s.Scan.UpdateSIniFile();
			}
			using (var s = new Session(pdp: pdp)) {
				s.Until(() => s.App != null && s.Scan != null && s.Scan.IsInstallComplete());
				Assert.True(s.Scan.IsTrackAssistEnabled());
				Assert.Equal(ADPFusion2.ObjectSize.ObjectSizeLarge, s.Scan.GetObjectSize());
				Assert.Equal("Vase", s.Scan.sketchfabInfo.modelInfo.model_Name);
			}
		} finally {
			Directory.Delete(pdp, true);
		}
	}

	[Fact]
	public void AMeshLoadedAndSavedRoundTrips()
	{
		using (var s = new Session()) {
			s.Until(() => s.App != null && s.Scan != null && s.Scan.IsInstallComplete());
			File.WriteAllText(Session.Gallery + "/box.obj", Session.Cube);
			s.Scan.LoadMesh("box.obj");
			Mesh loaded = s.Scan.GetUnityMesh().GetComponent<MeshFilter>().mesh;
			s.Scan.SaveMesh(Session.Gallery + "/copy.obj", 1);
			s.Scan.LoadMesh("copy.obj");
			Mesh again = s.Scan.GetUnityMesh().GetComponent<MeshFilter>().mesh;
			Assert.Equal(8, loaded.vertices.Length);
			Assert.Equal(loaded.vertices.Length, again.vertices.Length);
			Assert.True((loaded.bounds.min - again.bounds.min).magnitude < 1e-4f && (loaded.bounds.max - again.bounds.max).magnitude < 1e-4f);
		}
	}
}
