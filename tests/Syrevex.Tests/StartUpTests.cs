using System.IO;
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
		}
	}
}
